/*
 * Builds the landscape runs report in code from three bands. The title band holds the caption, the
 * period, the filter line and the column captions. The detail band prints one ReportRun per data
 * row, and the footer band holds the sums. Callers set the filter and sum properties after
 * construction, and the BeforePrint handlers copy them into the controls when the document is
 * built. Each table is a single row of eleven cells in the same column order, so the captions,
 * runs and totals line up.
 */
namespace TransportView.View.Reports
{
  using System;
  using System.Drawing;
  using System.Linq;

  using DevExpress.XtraReports.UI;

  using TransportView.Core.Domain;

  /// <summary>
  /// The runs report, built in code: a title part with the period and the chosen filters, one row
  /// per ReportRun of the DataSource, and the three totals at the end.
  /// </summary>
  public class XtraReportRuns : XtraReport
  {
    /// <summary>
    /// Every label and table gets this width, so the eleven columns of the three tables line up.
    /// </summary>
    private const float PageWidth = 900f;

    /// <summary>
    /// A height of 130 fits the caption at 0, the period at 40, the filters at 65 and the captions
    /// table at 105 with its height of 25.
    /// </summary>
    private readonly ReportHeaderBand _title = new ReportHeaderBand { HeightF = 130f };
    private readonly DetailBand _detail = new DetailBand { HeightF = 25f };
    private readonly ReportFooterBand _totals = new ReportFooterBand { HeightF = 25f };
    private readonly XRLabel _period = label(40f, 11f);
    private readonly XRLabel _filters = label(65f, 10f);
    private readonly XRTable _captions = table(105f, "Дата", "Водитель", "Машина", "Откуда", "Куда", "Груз", "Вес, т",
                                                "Цена за т", "Без НДС", "НДС", "С НДС");
    /// <summary>
    /// Eleven null texts give eleven empty cells, which fillRun overwrites for each row.
    /// </summary>
    private readonly XRTable _run = table(0f, new string[11]);
    /// <summary>
    /// Only cells 8 to 10, the last three columns, receive the sums.
    /// </summary>
    private readonly XRTable _sums = table(0f, "Итого:", "", "", "", "", "", "", "", "", "", "");

    public XtraReportRuns ()
    {
      Landscape = true;
      Margins = new System.Drawing.Printing.Margins(100, 100, 100, 100);

      var caption = label(0f, 16f);
      caption.Text = "Отчет по рейсам";
      _title.Controls.AddRange(new XRControl[] { caption, _period, _filters, _captions });
      _detail.Controls.Add(_run);
      _totals.Controls.Add(_sums);
      Bands.AddRange(new Band[] { _title, _detail, _totals });

      // The filters are set after construction, so the texts are filled when the document is built.
      BeforePrint += (sender, e) => fillTitleAndSums();
      // The current data row is cast to ReportRun, so the DataSource must hold ReportRun items.
      _detail.BeforePrint += (sender, e) => fillRun((ReportRun)GetCurrentRow());
    }

    public Driver Driver { get; set; }
    public Truck Truck { get; set; }
    public RunPoint Destination { get; set; }
    public DateTime DateBegin { get; set; }
    public DateTime DateEnd { get; set; }
    /// <summary>
    /// The caller supplies the three sums; the report prints them as given and does not add up the
    /// rows.
    /// </summary>
    public float SumOfTotalsWithoutVat { get; set; }
    public float SumOfTotalVats { get; set; }
    public float SumOfTotalsWithVat { get; set; }

    /// <summary>Leaves only the title part, for a report that no run matches.</summary>
    public void HideBody ()
    {
      // Hiding the captions table as well leaves only the caption, the period and the filter line.
      _captions.Visible = false;
      _detail.Visible = false;
      _totals.Visible = false;
    }

    private void fillTitleAndSums ()
    {
      _period.Text = string.Format("за период с {0:dd.MM.yyyy} по {1:dd.MM.yyyy}", DateBegin, DateEnd);
      // Filters that were not chosen are null and are dropped, so a truck alone gives only its
      // part and no filter gives an empty line.
      _filters.Text = string.Join("; ", new[]
        {
          Driver == null ? null : "Водитель: " + Driver.FullName,
          Truck == null ? null : "Машина: " + Truck.LicensePlate,
          Destination == null ? null : "Пункт назначения: " + Destination.Name
        }.Where(s => s != null));
      var cells = _sums.Rows[0].Cells;
      // F2 prints two decimals in the current culture.
      cells[8].Text = SumOfTotalsWithoutVat.ToString("F2");
      cells[9].Text = SumOfTotalVats.ToString("F2");
      cells[10].Text = SumOfTotalsWithVat.ToString("F2");
    }

    private void fillRun (ReportRun reportRun)
    {
      var run = reportRun.Run;
      // The order must match the captions table. The weight keeps up to three decimals, so 10
      // prints as 10 and 2.5 as 2.5.
      var texts = new[]
        {
          run.Date.ToString("dd.MM.yyyy"), run.Driver.ShortName, run.Truck.LicensePlate, run.Departure.Name,
          run.Destination.Name, run.LoadDescription, run.LoadTotalWeight.ToString("0.###"), run.CostPerTon.ToString("F2"),
          reportRun.TotalWithoutVat.ToString("F2"), reportRun.TotalVat.ToString("F2"), reportRun.TotalWithVat.ToString("F2")
        };
      for (var i = 0; i < texts.Length; i++)
      {
        _run.Rows[0].Cells[i].Text = texts[i];
      }
    }

    private static XRLabel label (float top, float fontSize)
    {
      return new XRLabel
        {
          LocationF = new PointF(0f, top),
          SizeF = new SizeF(PageWidth, 25f),
          Font = new Font("Tahoma", fontSize)
        };
    }

    private static XRTable table (float top, params string[] texts)
    {
      var row = new XRTableRow();
      // A null text becomes an empty cell.
      row.Cells.AddRange(texts.Select(t => new XRTableCell { Text = t ?? "" }).ToArray());
      var table = new XRTable
        {
          LocationF = new PointF(0f, top),
          SizeF = new SizeF(PageWidth, 25f),
          Font = new Font("Tahoma", 8f),
          Borders = DevExpress.XtraPrinting.BorderSide.All
        };
      table.Rows.Add(row);
      return table;
    }
  }
}
