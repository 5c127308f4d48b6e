using System;
using System.Collections.Generic;
using System.Linq;
using TransportView.Core.Domain;

namespace TransportView.Core.BusinessLogic
{
	public class VatParameter
	{
		private readonly IEnumerable<ValueAddedTax> _vats;

		public VatParameter(IEnumerable<ValueAddedTax> vats)
		{
			_vats = vats;
			CurrentVat = vats.Max().Value;
		}

		public float CurrentVat { get; private set; }

		public float GetVatForDate(DateTime date)
		{
			// A rate applies from its BeginDate on, so a run dated exactly on the begin date gets
			// the new rate.
			var appropriate = _vats.Where(tax => tax.BeginDate <= date);
			// Max relies on ValueAddedTax ordering; no earlier rate leaves vat null and reading
			// Value throws.
			var vat = appropriate.Max();
			return vat.Value;
		}
	}
}
