/*
 * Hosts a document preview bound to a view model and adds a save action. When the toolbar item
 * named saveButton is clicked, it asks for a target file and passes the path to the view model's
 * export.
 */
namespace TransportView.View.Views
{
  using System.Windows;
  
  using DevExpress.Xpf.Bars;
  using DevExpress.Xpf.Core;
  using Microsoft.Win32;
  using TransportView.View.ViewModels;

  /// <summary>Логика взаимодействия для DocumentPreviewDialog.xaml</summary>
  public partial class DocumentPreviewDialog : DXWindow
  {
    private readonly    DocumentPreviewViewModel  _documentPreviewViewModel;

    public  DocumentPreviewDialog (DocumentPreviewViewModel documentPreviewViewModel)
    {
      InitializeComponent();

      _documentPreviewViewModel = documentPreviewViewModel;
      this.DataContext = _documentPreviewViewModel;

      // Every bar item click comes through this handler. Only the save item is acted on, and other
      // items fall through the switch.
      theDocumentPreview.BarManager.ItemClick += BarManager_ItemClick;
    }

    private void    BarManager_ItemClick (object sender,
                                          ItemClickEventArgs e)
    {
      switch (e.Item.Name)
      {
        case "saveButton":
          {
            var dialog = new SaveFileDialog();
            dialog.Filter = "Размеченный текстовый документ (*.rtf)|*.rtf|" +
                            "PDF (*.pdf)|*.pdf|" +
                            "Документ Excel 97-2003 (*.xls)|*.xls|" +
                            "Документ Excel (*.xlsx)|*.xlsx|" +
                            "Веб-страница (*.html)|*.html|" +
                            "Текстовый документ (*.txt)|*.txt";
            dialog.DefaultExt = "xlsx";
            
            // ShowDialog returns a nullable bool, so comparing with true skips the export on
            // cancel or close.
            if (dialog.ShowDialog(this) == true)
            {
              _documentPreviewViewModel.ExportToFile(dialog.FileName);
            }

            break;
          }
      }
    }
  }
}
