/*
 * Wraps a DevExpress XtraReport so a WPF view can preview it and save it to disk. The constructor
 * stores the report, builds an XtraReportPreviewModel over it, generates the report's pages, and
 * sets whole-page zoom with the parameters panel hidden. ExportToFile chooses the export routine
 * from the file name's extension and passes DocumentTitle as the title or sheet name where the
 * format has one. Report and PreviewModel can only be set inside the class, and every property
 * setter raises PropertyChanged so bindings refresh.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Printing;
using System;
using System.ComponentModel;
using System.IO;
using ProjectBase.Util;

namespace TransportView.View.ViewModels
{
	public class DocumentPreviewViewModel : INotifyPropertyChanged
	{
        private XtraReport _report = null;
        public XtraReport Report
        {
            get
            {
                return _report;
            }
            private set
            {
                _report = value;
                onPropertyChanged("Report");
            }
        }

        private XtraReportPreviewModel _previewModel = null;
        public XtraReportPreviewModel PreviewModel
        {
            get
            {
                return _previewModel;
            }
            private set
            {
                _previewModel = value;
                onPropertyChanged("PreviewModel");
            }
        }

        private String _documentTitle = null;
        public String DocumentTitle
        {
            get
            {
                return _documentTitle;
            }
            set
            {
                _documentTitle = value;
                onPropertyChanged("DocumentTitle");
            }
        }

        /// <summary>
        /// Order matters here: Report must be assigned before the preview model is built from it,
        /// and the document is created before the zoom and panel settings are applied.
        /// </summary>
        public DocumentPreviewViewModel(XtraReport report)
        {
            Report = report;
            PreviewModel = new XtraReportPreviewModel(Report);
            PreviewModel.Report.CreateDocument(true);
            PreviewModel.ZoomMode = new ZoomFitModeItem(ZoomFitMode.WholePage);
            PreviewModel.AutoShowParametersPanel = false;
        }

        public void ExportToFile(String filename)
        {
            // Matching ignores case, so "Report.PDF" yields ".pdf"; a name with no extension
            // yields "" and falls to the default branch.
            string ext    = (Path.GetExtension(filename) ?? "").ToLower();
            switch (ext)
            {
            case ".rtf":
                RtfExportOptions rtfExportOptions = new RtfExportOptions();
                Report.ExportToRtf(filename, rtfExportOptions);
                break;
            case ".pdf":
                PdfExportOptions pdfOptions = new PdfExportOptions();
                pdfOptions.DocumentOptions.Application = AssemblyAttributes.AssemblyTitle;
                    // For PDF only, a null DocumentTitle leaves the option's own title untouched;
                    // the XLS, XLSX and HTML branches assign DocumentTitle even when it is null.
                    if (DocumentTitle != null) {
                    pdfOptions.DocumentOptions.Title = DocumentTitle;
                    }
                Report.ExportToPdf(filename, pdfOptions);
                break;
            case ".xls":
                XlsExportOptions xlsExportOptions = new XlsExportOptions();
                xlsExportOptions.SheetName = DocumentTitle;
                Report.ExportToXls(filename, xlsExportOptions);
                break;
            case ".xlsx":
                XlsxExportOptions xlsxExportOptions = new XlsxExportOptions();
                xlsxExportOptions.SheetName = DocumentTitle;
                Report.ExportToXlsx(filename, xlsxExportOptions);
                break;
            case ".html":
                HtmlExportOptions htmlExportOptions = new HtmlExportOptions();
                htmlExportOptions.Title = DocumentTitle;
                // Images are written into the HTML file itself, so the export is a single file.
                htmlExportOptions.EmbedImagesInHTML = true;
                Report.ExportToHtml(filename, htmlExportOptions);
                break;
            case ".txt":
                TextExportOptions textExportOptions = new TextExportOptions();
                Report.ExportToText(filename, textExportOptions);
                break;
            default:
                    // Any other extension, such as ".htm" or ".docx", throws FormatException
                    // carrying the extension.
                    throw new FormatException(String.Format("Выбранный формат (*{0}) не поддерживается.", ext));
            }
        }
        #region Property change handling

        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged with the given name, and does nothing when no handler is
		/// attached.
		/// </summary>
		private void onPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
