namespace TransportView.View
{
  using System;
  using System.Windows;

  using DevExpress.Xpf.Core;

  using ProjectBase.NHibernate;
  using ProjectBase.Util;

  using TransportView.Core.Data;
  using TransportView.View.Utils;

  /// <summary>The start: logging, the database and the session, then MainWindow (StartupUri).</summary>
  public partial class App : Application
  {
    protected override void OnStartup (StartupEventArgs e)
    {
      log4net.Config.XmlConfigurator.Configure();
      try
      {
        if (DatabaseUpdater.IsUpdateRequired())
        {
          DatabaseUpdater.UpdateDatabase();
        }
        NHibernateSessionManager.Init();
      }
      catch (Exception ex)
      {
        // MainWindow, which shows the logged errors, is not open yet.
        Logger.Log.Fatal(ex.FormatExceptionMessage(), ex);
        DXMessageBox.Show(ex.FormatExceptionMessage(), AssemblyAttributes.AssemblyTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
        StartupUri = null;
        Shutdown();
      }
      base.OnStartup(e);
    }
  }
}
