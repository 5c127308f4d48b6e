/*
 * Unit tests of domain rules that need no database. They cover rounding and VAT in ReportRun and
 * RunsSumTotalComputer, rate lookup by date, and the ordering, equality and edit transactions of
 * ValueAddedTax. They also cover driver names, validation messages and the log appender. The
 * shared vats list holds the later rate 20 and the earlier rate 18, latest first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using log4net;
using log4net.Config;
using ProjectBase.Util;
using TransportView.Core.BusinessLogic;
using TransportView.Core.Domain;
using TransportView.View.Reports;
using Xunit;
using Validator = ProjectBase.Util.DataAnnotation.Validator;

namespace Tests
{
	public class DomainTests
	{
		/// <summary>
		/// The rate is 20 from this day on and 18 the day before.
		/// </summary>
		private static readonly DateTime RateChange = new DateTime(2019, 1, 1);

		private static List<ValueAddedTax> vats()
		{
			return new List<ValueAddedTax>
			{
				new ValueAddedTax { BeginDate = RateChange, Value = 20 },
				new ValueAddedTax { BeginDate = new DateTime(1900, 1, 1), Value = 18 }
			};
		}

		[Fact]
		public void ReportRun_RoundsNet_ThenVatAndGrossOnTheRoundedNet()
		{
			// 1234.567 × 2 = 2469.134 rounds to 2469.13. VAT of 20% on that is 493.826, which
			// rounds to 493.83, and the gross 2962.96 is the rounded net plus the VAT.
			var run = new Run { Date = RateChange, CostPerTon = 1234.567f, LoadTotalWeight = 2 };
			var reportRun = new ReportRun(run, new VatParameter(vats()));
			Assert.Equal(2469.13, reportRun.TotalWithoutVat, 2);
			Assert.Equal(493.83, reportRun.TotalVat, 2);
			Assert.Equal(2962.96, reportRun.TotalWithVat, 2);
		}

		[Fact]
		public void RunsSumTotalComputer_SumsNets_AndTaxesTheSumAtTheLatestRunsRate()
		{
			// The nets 1000 and 500 sum to 1500. The sum is taxed at 20%, the later run's rate,
			// giving 300 rather than 180 + 100 = 280.
			var runs = new[]
			{
				new Run { Date = RateChange.AddDays(-1), CostPerTon = 100, LoadTotalWeight = 10 },
				new Run { Date = RateChange, CostPerTon = 50, LoadTotalWeight = 10 }
			};
			var computer = new RunsSumTotalComputer(runs, vats());
			Assert.Equal(1500, computer.GetTotalWithoutVat(), 2);
			Assert.Equal(300, computer.GetTotalVats(), 2);
			Assert.Equal(1800, computer.GetTotalWithVat(), 2);
			// With no runs the VAT is 0, not an error.
			Assert.Equal(0, new RunsSumTotalComputer(new Run[0], vats()).GetTotalVats());
		}

		[Fact]
		public void VatParameter_AppliesARateFromItsBeginDateOn()
		{
			var vat = new VatParameter(vats());
			// A rate applies from its begin day, that day included.
			Assert.Equal(20, vat.GetVatForDate(RateChange));
			Assert.Equal(18, vat.GetVatForDate(RateChange.AddDays(-1)));
			Assert.Equal(20, vat.CurrentVat);
		}

		[Fact]
		public void ValueAddedTax_OrdersByDate_EqualWithinACent_CancelEditRestores()
		{
			var list = vats();
			list.Add(new ValueAddedTax { BeginDate = new DateTime(2004, 1, 1), Value = 18 });
			// Min uses CompareTo, which orders by begin date and not by value.
			Assert.Equal(new DateTime(1900, 1, 1), list.Min().BeginDate);
			list.Sort();
			Assert.Equal(new[] { 1900, 2004, 2019 }, list.Select(v => v.BeginDate.Year));

			var rate = new ValueAddedTax { BeginDate = RateChange, Value = 20 };
			// Values of 20 and 20.005 count as equal but 20.02 does not, so equality tolerates
			// less than a cent.
			Assert.True(rate.Equals(new ValueAddedTax { BeginDate = RateChange, Value = 20.005f }));
			Assert.False(rate.Equals(new ValueAddedTax { BeginDate = RateChange, Value = 20.02f }));
			Assert.Equal(0, rate.CompareTo(new ValueAddedTax { BeginDate = RateChange, Value = 20.005f }));
			// The HashSet finds it, so GetHashCode agrees for values that are equal within the
			// tolerance.
			Assert.Contains(new ValueAddedTax { BeginDate = RateChange, Value = 20.005f }, new HashSet<ValueAddedTax> { rate });

			rate.BeginEdit();
			rate.Value = 25;
			rate.BeginDate = RateChange.AddDays(1);
			// CancelEdit restores both fields set since BeginEdit.
			rate.CancelEdit();
			Assert.Equal(20, rate.Value);
			Assert.Equal(RateChange, rate.BeginDate);
		}

		[Fact]
		public void ValueAddedTax_EndEdit_RaisesPropertyChangedForWhatTheEditChanged()
		{
			var rate = new ValueAddedTax { BeginDate = RateChange, Value = 20 };
			var changed = new List<string>();
			rate.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			rate.BeginEdit();
			rate.Value = 22;
			// No PropertyChanged is raised inside an edit; EndEdit raises one per changed
			// property, here only Value.
			Assert.Empty(changed);
			rate.EndEdit();
			Assert.Equal(new[] { "Value" }, changed);
		}

		[Fact]
		public void Driver_ShortAndFullName_WithAndWithoutPatronymic()
		{
			var driver = new Driver { LastName = "Иванов", FirstName = "Пётр", Patronymic = "Сергеевич" };
			// The short name is the last name plus initials; without a patronymic only the first
			// initial remains.
			Assert.Equal("Иванов П.С.", driver.ShortName);
			Assert.Equal("Иванов Пётр Сергеевич", driver.FullName);
			driver.Patronymic = null;
			Assert.Equal("Иванов П.", driver.ShortName);
			Assert.Equal("Иванов Пётр", driver.FullName);
		}

		[Fact]
		public void RequiredName_SetEmpty_ThrowsWithItsMessage()
		{
			// Setting an empty required value throws at once, from the setter.
			var exception = Assert.Throws<ValidationException>(() => new Truck { Make = "" });
			Assert.Equal("Поле 'Марка' обязательно для заполнения.", exception.Message);
		}

		[Fact]
		public void Validator_GetErrors_ListsTheMessagesTheGridsShow()
		{
			Assert.Equal(new[] { "Поле 'Фамилия' обязательно для заполнения." },
				Validator.GetErrors(typeof(Driver), "LastName", "").Select(e => e.ErrorMessage));
			// Patronymic has no required rule, so an empty value gives no error.
			Assert.Empty(Validator.GetErrors(typeof(Driver), "Patronymic", ""));

			var messages = Validator.GetErrors(new Run()).Select(e => e.ErrorMessage).ToList();
			// A blank Run fails exactly seven required fields, with one message each.
			Assert.Equal(7, messages.Count);
			foreach (var field in new[] { "Наименование груза", "Пункт отправления", "Пункт назначения", "Клиент", "Водитель", "Машина", "Статус" })
				Assert.Contains("Поле '" + field + "' обязательно для заполнения.", messages);
		}

		[Fact]
		public void LoggedError_ReachesTheConfiguredDelegateAppender()
		{
			// Loads the log4net configuration, which must define an appender named
			// DelegateAppender.
			XmlConfigurator.Configure(LogManager.GetRepository(typeof(Logger).Assembly));
			var appended = new List<string>();
			((DelegateAppender)Logger.GetAppender("DelegateAppender")).OnAppend += (s, e) => appended.Add(e.AppendedData);
			Logger.Log.Error("Сбой сохранения.");
			Logger.Log.Info("not shown");
			// Only the error arrives, rendered by the configured layout as the level and then the
			// message; the configuration filters Info out.
			Assert.Equal(new[] { "ERROR Сбой сохранения." }, appended);
		}
	}
}
