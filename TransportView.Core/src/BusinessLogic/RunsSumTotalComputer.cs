/*
 * Totals a set of runs: each run's cost per ton times its load weight is summed before tax, and
 * VAT on that whole sum is taken at the rate in force on the latest run's date.
 */
using System.Collections.Generic;
using System.Linq;
using TransportView.Core.Domain;

namespace TransportView.Core.BusinessLogic
{
	public class RunsSumTotalComputer
	{
		private readonly IEnumerable<Run> _runs;
		private readonly IEnumerable<ValueAddedTax> _vats;

		public RunsSumTotalComputer(IEnumerable<Run> runs, IEnumerable<ValueAddedTax> vats)
		{
			_runs = runs;
			_vats = vats;
		}

		public float GetTotalWithoutVat()
		{
			// The VAT rate looked up for each run does not change this pre-tax product, so 10 per
			// ton times 3 tons adds 30.
			return _runs.Sum(r => new SumTotalComputer(new VatParameter(_vats).GetVatForDate(r.Date)).GetTotalWithoutVat(r.CostPerTon, r.LoadTotalWeight));
		}

		public float GetTotalVats()
		{
			// With no runs this returns 0 without any rate lookup, as does GetTotalWithVat.
			var run = _runs.OrderByDescending(r => r.Date).FirstOrDefault();
			return run == null ? 0 : new SumTotalComputer(new VatParameter(_vats).GetVatForDate(run.Date)).GetTotalVat(GetTotalWithoutVat());
		}

		public float GetTotalWithVat()
		{
			var run = _runs.OrderByDescending(r => r.Date).FirstOrDefault();
			return run == null ? 0 : new SumTotalComputer(new VatParameter(_vats).GetVatForDate(run.Date)).GetTotalWithVat(GetTotalWithoutVat());
		}
	}
}
