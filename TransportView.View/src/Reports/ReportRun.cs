/*
 * Wraps a Run with totals computed from its VAT rate, and gives a list type that tells data
 * binding to show ReportRun's properties as columns. The rate is fixed when the object is built.
 * The totals are worked out again on every read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using TransportView.Core.BusinessLogic;
using TransportView.Core.Domain;

namespace TransportView.View.Reports
{
	public class ReportRun
	{
		#region Fields

		private readonly SumTotalComputer _totalComputer;

		#endregion

		#region Constructors

		public ReportRun(Run run, VatParameter vat)
		{
			Run = run;
			// The VAT rate is looked up once, for the run's date when the object is built.
			_totalComputer = new SumTotalComputer(vat.GetVatForDate(run.Date));
		}
		#endregion

		#region Properties

		public Run Run { get; private set; }

		public float TotalWithoutVat
		{
			get { return (float) Math.Round(_totalComputer.GetTotalWithoutVat(Run.CostPerTon, Run.LoadTotalWeight), 2); }
		}

		public float TotalVat
		{
			// VAT and the total with VAT both start from the net total after it has been rounded
			// to two decimals.
			get { return (float) Math.Round(_totalComputer.GetTotalVat(TotalWithoutVat), 2); }
		}

		public float TotalWithVat
		{
			get { return (float) Math.Round(_totalComputer.GetTotalWithVat(TotalWithoutVat), 2); }
		}

		#endregion
	}

	public class ReportRunsCollection : ArrayList, ITypedList
	{
		PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			// For nested binding, the type of the last accessor decides the columns. Otherwise
			// ReportRun's properties are used.
			if ((listAccessors != null) && (listAccessors.Length > 0))
			{
				PropertyDescriptor property = listAccessors[listAccessors.Length - 1];
				return TypeDescriptor.GetProperties(property.PropertyType);
			}
			return TypeDescriptor.GetProperties(typeof (ReportRun));
		}

		string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
		{
			return "ReportRuns";
		}
	}
}
