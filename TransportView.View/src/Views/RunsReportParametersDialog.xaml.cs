namespace TransportView.View.Views
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using System.Windows;

  using log4net;

  using static ProjectBase.Util.Logger;

  using DevExpress.Xpf.Core;

  using TransportView.Core.Domain;
  using TransportView.Core.BusinessLogic;
  using TransportView.View.Controllers;
  using TransportView.View.Reports;
  using TransportView.View.Utils;
  using TransportView.View.ViewModels;

  /// <summary>Логика взаимодействия для RunsReportParametersDialog.xaml</summary>
  public partial class RunsReportParametersDialog : DXWindow
  {
    private readonly    EntitiesManager _model;

    /// <summary>Создает экземпляр класса.</summary>
    /// <param name="model">Модель с данными для отчета.</param>
    public  RunsReportParametersDialog (EntitiesManager model)
    {
      // A model without runs is rejected before any control is created; every caller must supply
      // at least one run.
      if (model.Runs.Count == 0)
      {
        throw new FormatException("Модель не содержит ниодного рейса.");
      }

      InitializeComponent();

      _model = model;
      this.DataContext = _model;

      DateTime dateNow = DateTime.Now;
      dtpDateBegin.SelectedDate = dateNow.AddMonths(-1);
      dtpDateEnd.SelectedDate = dateNow;

      // Each combo box starts on its first item so that switching a filter to a single value
      // always has a selection; First() throws if that collection is empty.
      cmbOneDriver.SelectedItem = _model.Drivers.First();
      cmbOneTruck.SelectedItem = _model.Trucks.First();
      cmbOneDestination.SelectedItem = _model.RunPoints.First();
      cmbOneStatus.SelectedItem = _model.RunStatuses.First();
    }

    private void    buttonOk_Click (object sender,
                                    RoutedEventArgs e)
    {
      try
      {
        var reportRuns = new XtraReportRuns();

        // Дата начала и дата конца задают период между двумя
        // датами, варьируемый с точностью до дня. Выборка
        // рейсов производится с точностью до секунды, из-за чего необходимо,
        // во-первых, установить время на dtpDateBegin в начало дня (в 0 час),
        // во-вторых, установить время на dtpDateEnd в конец дня (23:59:59). Это гарантирует, что выборка
        // начнется из начала дня, указанного в dtpDateBegin, и включит при нем
        // все рейсы, время которых не превысит дату, указанную в dtpDateEnd
        DateTime dateBegin = dtpDateBegin.SelectedDate.Value.Date;
        DateTime dateEnd = dtpDateEnd.SelectedDate.Value.Date
                           .AddHours(23).AddMinutes(59).AddSeconds(59);

        // Отбор рейсов для формирования отчета произвожу относительно
        // того, по какой дате они должны быть отобраны
        IEnumerable<Run> runs = (rbxRaceDate.IsChecked == true) ?
          _model.Runs.Where(r => r.Date >= dateBegin & r.Date <= dateEnd) :
          _model.Runs.Where(r => r.RegistrationDate >= dateBegin & r.RegistrationDate <= dateEnd).ToList();

        if (rbxOneDriver.IsChecked == true)
        {
          var opt = (Driver)cmbOneDriver.SelectedItem;
          runs = runs.Where(r => r.Driver.Equals(opt));

          // The chosen driver, truck and destination go to the report header, while a status
          // filter only narrows the rows.
          reportRuns.Driver = opt;
        }

        if (rbxOneTruck.IsChecked == true)
        {
          var opt = (Truck)cmbOneTruck.SelectedItem;
          runs = runs.Where(r => r.Truck.Equals(opt));

          reportRuns.Truck = opt;
        }

        if (rbxOneDestination.IsChecked == true)
        {
          var opt = (RunPoint)cmbOneDestination.SelectedItem;
          runs = runs.Where(r => r.Destination.Equals(opt));

          reportRuns.Destination = opt;
        }

        if (rbxOneStatus.IsChecked == true)
        {
          var opt = (RunStatus)cmbOneStatus.SelectedItem;
          runs = runs.Where(r => r.Status.Equals(opt));
        }

        // If neither sort item is selected, runs keep their source order; the XAML preselects the
        // first item.
        if (cbxSortOrder.SelectedItem == cbiOrderByRunDate)
        {
          // Enumerable.OrderBy is stable, so runs end up ordered by date, and runs sharing a date
          // stay in license-plate order.
          runs = runs.OrderBy(r => r.Truck.LicensePlate).OrderBy(r => r.Date);
        }
        else
        if (cbxSortOrder.SelectedItem == cbiOrderByRunRegistrationDate)
        {
          runs = runs.OrderBy(r => r.Truck.LicensePlate).OrderBy(r => r.RegistrationDate);
        }

        // "Материализовываем" рейсы
        var runsList = runs.ToList();

        // Если производился отбор с точностью до дня, диапазон дат отчета равняется указанному диапазону.
        // В противном же случае на титульном листе отчета отображаются дата первого и последнего рейса, 
        // вошедших в отчет 
        if (rbxRaceDate.IsChecked == true || runsList.Count == 0)
        {
          reportRuns.DateBegin = dateBegin;
          reportRuns.DateEnd = dateEnd;
        }
        else
        {
          // When filtering by registration date, the title shows the span of run dates instead;
          // runsList is non-empty here, so Min and Max cannot throw.
          reportRuns.DateBegin = runsList.Min(r => r.Date);
          reportRuns.DateEnd = runsList.Max(r => r.Date);
        }

        // Totals use the same filtered list as the report rows below.
        var rsc = new RunsSumTotalComputer(runsList, _model.Vats);
        reportRuns.SumOfTotalsWithoutVat = rsc.GetTotalWithoutVat();
        reportRuns.SumOfTotalVats = rsc.GetTotalVats();
        reportRuns.SumOfTotalsWithVat = rsc.GetTotalWithVat();

        // Each row gets its VAT from the same Vats collection used for the totals.
        var vat = new VatParameter(_model.Vats);
        var reportRunsSource = new ReportRunsCollection();
        reportRunsSource.AddRange(runsList.Select(r => new ReportRun(r, vat)).ToList());

        // Устанавливаем источник данных для отчета
        reportRuns.DataSource = reportRunsSource;

        // Если список рейсов пуст, отображем только титульную страницу
        if (reportRunsSource.Count == 0)
        {
          reportRuns.HideBody();
        }

        // Запуск окна предварительного просмотра
        var theWindow = new DocumentPreviewDialog(new DocumentPreviewViewModel(reportRuns){DocumentTitle = "Отчет по рейсам"});
        theWindow.Owner = this;
        // ShowDialog blocks until the preview is closed, so this dialog reports success only
        // afterwards.
        theWindow.ShowDialog();

        this.DialogResult = true;
        this.Close();
      }
      // Логирование возможных проблем при формировании отчета
      catch (Exception ex)
      {
        // The failure is logged, and the "DelegateAppender" shows it to the user in a message
        // box; the dialog stays open.
        Log.Error(ex.FormatExceptionMessage(), ex);
      }
    }

    private void    buttonCancel_Click (object sender,
                                        RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    #region Диапазоны дат
    // В зависимости от того, за какой период необходимо сформировать
    // отчет, на форме производится автоматическая установка
    // начальной и конечной дат диапазона

    private void    tblkWeekRange_MouseLeftButtonUp (object sender,
                                                  System.Windows.Input.MouseButtonEventArgs e)
    {
      // The time of day taken from Now does not matter, because buttonOk_Click truncates both ends
      // to whole days.
      dtpDateBegin.SelectedDate = DateTime.Now.AddDays(-7);
      dtpDateEnd.SelectedDate = DateTime.Now;
    }

    private void    tblk2WeekRange_MouseLeftButtonUp (object sender,
                                                      System.Windows.Input.MouseButtonEventArgs e)
    {
      dtpDateBegin.SelectedDate = DateTime.Now.AddDays(-14);
      dtpDateEnd.SelectedDate = DateTime.Now;
    }

    private void    tblkMonthRange_MouseLeftButtonUp (object sender,
                                                      System.Windows.Input.MouseButtonEventArgs e)
    {
      dtpDateBegin.SelectedDate = DateTime.Now.AddMonths(-1);
      dtpDateEnd.SelectedDate = DateTime.Now;
    }

    private void    tblkYearRange_MouseLeftButtonUp (object sender,
                                                     System.Windows.Input.MouseButtonEventArgs e)
    {
      dtpDateBegin.SelectedDate = DateTime.Now.AddYears(-1);
      dtpDateEnd.SelectedDate = DateTime.Now;
    }

    private void    tblkAllTimeRange_MouseLeftButtonUp (object sender,
                                                        System.Windows.Input.MouseButtonEventArgs e)
    {
      DateTime start;
      // The earliest date follows the selected date kind, matching the field buttonOk_Click
      // filters on; the one-month fallback applies to an empty run list.
      if (rbxRaceDate.IsChecked == true)
      {
        start = (_model.Runs.Count > 0) ?
          _model.Runs.Min(r => r.Date) :
          DateTime.Now.AddMonths(-1);
      }
      else
      {
        start = (_model.Runs.Count > 0) ?
          _model.Runs.Min(r => r.RegistrationDate) :
          DateTime.Now.AddMonths(-1);
      }

      dtpDateBegin.SelectedDate = start;
      dtpDateEnd.SelectedDate = DateTime.Now;
    }
    #endregion
  }
}
