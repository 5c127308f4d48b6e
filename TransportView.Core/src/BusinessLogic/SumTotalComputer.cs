/*
 * Pure arithmetic around a VAT percentage fixed at construction: cost times count gives the
 * pre-tax total, and at 20 percent a total of 150 has VAT 30 and a gross of 180.
 */
namespace TransportView.Core.BusinessLogic
{
	public class SumTotalComputer
	{
		private readonly float _currentVat;

		public SumTotalComputer(float currentVat)
		{
			_currentVat = currentVat;
		}

		public float GetTotalWithoutVat(float costPerItem, float itemsCount)
		{
			return costPerItem * itemsCount;
		}

		public float GetTotalVat(float totalWithoutVat)
		{
			return totalWithoutVat * _currentVat / 100;
		}

		public float GetTotalWithVat(float totalWithoutVat)
		{
			return totalWithoutVat + GetTotalVat(totalWithoutVat);
		}
	}
}
