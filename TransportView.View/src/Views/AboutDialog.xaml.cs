/*
 * Shows the assembly version in a label and closes with a positive dialog result when its button
 * is clicked.
 */
namespace TransportView.View.Views
{
  using System.Windows;
  
  using ProjectBase.Util;

  using DevExpress.Xpf.Core;

  /// <summary>Логика взаимодействия для AboutDialog.xaml</summary>
  public partial class AboutDialog : DXWindow
  {
    /// <summary>Конструктор по умолчанию.</summary>
    public AboutDialog()
    {
      InitializeComponent();
      // The label is filled once, after InitializeComponent has created it.
      lblVersion.Content = "Версия: " + AssemblyAttributes.AssemblyVersion;
    }

    private void    Button_Click (object sender,
                                  RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }
  }
}
