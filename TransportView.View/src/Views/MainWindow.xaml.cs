/*
 * Main window of a transport editor. It builds an EntitiesManager over the NHibernate repository
 * and makes it the DataContext, then turns docking-panel clicks, menu items and routed commands
 * into changes to the model's collections. currentView maps the selected document tab to its grid
 * view, and the Delete and run-status commands use it to decide what to act on. Deleting drivers,
 * run points, trucks or clients first asks whether to remove the runs that depend on them. Closing
 * with unsaved changes asks whether to save. Focusing a run shows its cost and VAT breakdown in a
 * details panel.
 */
namespace TransportView.View.Views {
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Docking;
    using DevExpress.Xpf.Grid;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TransportView.Core.BusinessLogic;
    using TransportView.Core.Data;
    using TransportView.Core.Domain;
    using TransportView.View.Controllers;
    using TransportView.View.Utils;
    using ProjectBase.Util;
    using ProjectBase.Util.DataAnnotation;
    using System.Globalization;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : DXWindow {
        /// <summary>
        /// Model shared by every handler and bound from XAML through DataContext. It is assigned
        /// only in the constructor; if creating it throws, it stays null while shutdown is
        /// requested.
        /// </summary>
        private readonly EntitiesManager _model;

        /// <summary>
        /// Status set by the last run-status command. The "Empty" parameter reapplies it. It is
        /// null until that command first runs.
        /// </summary>
        private RunStatus _lastSetRunStatus;

        public MainWindow() {
            SplashScreen splashScreen = new SplashScreen("Images/Splash.png");
            // Show(false) keeps the splash open until the explicit Close at the end of the
            // constructor, which fades it out over 1.5 seconds.
            splashScreen.Show(false);
            InitializeComponent();
            
            try {
                // If no appender is registered under this name, or it has another type, this line
                // or the next throws; the catch then logs a fatal error and shuts the application
                // down.
                DelegateAppender delegateAppender = (DelegateAppender)Logger.GetAppender("DelegateAppender");
                delegateAppender.OnAppend += delegateAppender_OnAppend;

                DataContext = _model = new EntitiesManager(NHibernateRepositoryFactory.Instance);
            }
            catch (Exception ex) {
                Logger.Log.Fatal(ex.FormatExceptionMessage(), ex);
                // Shutdown only requests the exit; the constructor still goes on to close the
                // splash.
                Application.Current.Shutdown();
            }
            
            splashScreen.Close(TimeSpan.FromSeconds(1.5));
        }

        /// <summary>
        /// Each entry routed to the delegate appender is shown as a modal error box with the
        /// assembly title as caption, so entries logged by the handlers below can appear to the
        /// user this way.
        /// </summary>
        private void delegateAppender_OnAppend(object sender, LogAppendedEventArgs e) {
            DXMessageBox.Show(e.AppendedData, AssemblyAttributes.AssemblyTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        // doc panel selection
        private void stackPanelRuns_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Each sidebar entry reopens and activates its own document panel, even if the user
            // had closed it.
            restoreAndSelectDomainObjectPanel(pnlRuns);
        }

        private void stackPanelDrivers_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            restoreAndSelectDomainObjectPanel(pnlDrivers);
        }

        private void stackPanelTrucks_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            restoreAndSelectDomainObjectPanel(pnlTrucks);
        }

        private void stackPanelClients_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            restoreAndSelectDomainObjectPanel(pnlClients);
        }

        private void stackPanelRunPoints_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            restoreAndSelectDomainObjectPanel(pnlRunPoints);
        }

        // right panel
        private void restoreAndSelectDomainObjectPanel(BaseLayoutItem panel) {
            // The panel is restored before its index is looked up, so a closed panel is put back
            // into place first and the tab switch can find it in docsGroup.
            restorePanel(panel);
            docsGroup.SelectedTabIndex = docsGroup.Items.IndexOf(panel);
        }

        private void restorePanel(BaseLayoutItem panel) {
            theDockManager.DockController.Restore(panel);
            // Besides the dock-controller restore, the panel is made visible, because a hidden
            // panel would otherwise stay invisible.
            panel.Visibility = Visibility.Visible;
        }

        // main menu
        private void itemExit_ItemClick(object sender, ItemClickEventArgs e) {
            this.Close();
        }

        // saving bindings
        private void cmdSave_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            try {
                // This runs on every command requery. If IsModified throws, CanExecute keeps its
                // default of false, so Save stays disabled and the error is only logged.
                e.CanExecute = _model.IsModified();
            }
            catch (Exception ex) {
                Logger.Log.Error(ex.FormatExceptionMessage(), ex);
            }
        }

        private void cmdSave_Executed(object sender, ExecutedRoutedEventArgs e) {
            try {
                //HACK: close add new row editor, because changes remain active while UI-object is visible
                tableViewRuns.CancelAddNewRow();
                tableViewRunPoints.CancelAddNewRow();
                tableViewTrucks.CancelAddNewRow();
                tableViewClients.CancelAddNewRow();
                // A failed save is only logged. The model then stays modified, so Save stays
                // enabled and closing will prompt again.
                _model.Save();
            }
            catch (Exception ex) {
                Logger.Log.Error(ex.FormatExceptionMessage(), ex);
            }
        }

        private void cmdDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Delete is enabled for any grid view of the current tab, card or table, as long as at
            // least one row is selected.
            var gridView = currentView() as GridViewBase;
            e.CanExecute = gridView != null && gridView.SelectedRows.Any();
        }

        private void cmdDelete_Executed(object sender, ExecutedRoutedEventArgs e) {
            try {
                DataViewBase view = currentView();
                if (view == null) return;

                // Each branch snapshots the selection with ToList, finds the runs that reference
                // the selected entities, and removes those runs only after the user confirms. It
                // then removes the entities themselves. If the user declines, nothing is removed.
                if (view == cardViewDrivers) {
                    List<Driver> removeList = cardViewDrivers.SelectedRows.OfType<Driver>().ToList();
                    List<Run> referencedRuns = _model.Runs.Where(r => removeList.Contains(r.Driver)).ToList();

                    if (!removeRunsWithUserRequest(referencedRuns)) return;

                    foreach (Driver d in removeList) {
                        _model.Drivers.Remove(d);
                    }
                }
                else if (view == tableViewRuns) {
                    // Runs have no dependents, so they are removed without a prompt. ToList copies
                    // the selection so that removing rows does not change the sequence being
                    // iterated.
                    foreach (Run r in tableViewRuns.SelectedRows.OfType<Run>().ToList()) {
                        _model.Runs.Remove(r);
                    }
                }
                else if (view == tableViewRunPoints) {
                    List<RunPoint> removeList = tableViewRunPoints.SelectedRows.OfType<RunPoint>().ToList();
                    // A run point counts as referenced when it is either the departure or the
                    // destination of a run.
                    List<Run> referencedRuns = _model.Runs.Where(r => removeList.Contains(r.Departure) || removeList.Contains(r.Destination)).ToList();

                    if (!removeRunsWithUserRequest(referencedRuns)) return;

                    foreach (RunPoint r in removeList) {
                        _model.RunPoints.Remove(r);
                    }
                }
                else if (view == tableViewTrucks) {
                    List<Truck> removeList = tableViewTrucks.SelectedRows.OfType<Truck>().ToList();
                    List<Run> referencedRuns = _model.Runs.Where(r => removeList.Contains(r.Truck)).ToList();

                    if (!removeRunsWithUserRequest(referencedRuns)) return;

                    foreach (Truck t in removeList) {
                        _model.Trucks.Remove(t);
                    }
                }
                else if (view == tableViewClients) {
                    List<Client> removeList = tableViewClients.SelectedRows.OfType<Client>().ToList();
                    List<Run> referencedRuns = _model.Runs.Where(r => removeList.Contains(r.Client)).ToList();

                    if (!removeRunsWithUserRequest(referencedRuns)) return;

                    foreach (Client c in removeList) {
                        _model.Clients.Remove(c);
                    }
                }
            }
            catch (Exception ex) {
                Logger.Log.Error(ex.FormatExceptionMessage(), ex);
            }
        }

        // Set run statuses
        private void cmdRunStatuses_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            DataViewBase view = currentView();
            bool isRunsView = view == tableViewRuns;
            // Enabled only on the runs tab with at least one Run selected. Handled stops the query
            // from routing further.
            e.CanExecute = isRunsView && tableViewRuns.SelectedRows.OfType<Run>().Any();
            e.Handled = true;
            // As a side effect of each requery, the status button and menu are shown only while
            // the runs tab is active.
            itemRunStatuses.IsVisible = isRunsView;
            menuRunStatuses.IsVisible = isRunsView;
        }

        private void cmdRunStatuses_Executed(object sender, ExecutedRoutedEventArgs e) {
            RunStatus newStatus;
            // Any other parameter, including null, reaches the default case. It throws
            // InvalidOperationException out of this handler, which has no catch.
            switch ((string)e.Parameter) {
                case "New":
                    // Single throws unless exactly one status in the model has this Id.
                    newStatus = _model.RunStatuses.Single(rs => rs.Id == (int)RunStatuses.New);
                    // The button's glyph follows the chosen status, so the icon shows which status
                    // "Empty" will reapply.
                    itemRunStatuses.Glyph = itemRunStatusNew.Glyph;
                    break;
                case "Handled":
                    newStatus = _model.RunStatuses.Single(rs => rs.Id == (int)RunStatuses.Handled);
                    itemRunStatuses.Glyph = itemRunStatusHandled.Glyph;
                    break;
                case "Empty":
                    // The first "Empty" use, before any status was chosen, falls back to Handled.
                    if (_lastSetRunStatus == null) {
                        _lastSetRunStatus = _model.RunStatuses.Single(rs => rs.Id == (int)RunStatuses.Handled);
                    }
                    newStatus = _lastSetRunStatus;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // Every selected run gets the same status instance taken from the model's status list,
            // and it is remembered for later "Empty" calls.
            foreach (Run r in tableViewRuns.SelectedRows.OfType<Run>()) {
                r.Status = newStatus;
            }
            _lastSetRunStatus = newStatus;
        }

        private bool removeRunsWithUserRequest(List<Run> runsRemoveList) {
            // An empty list needs no confirmation, so the method returns true and the caller
            // continues. Otherwise the prompt lists the dependent runs sorted by date, one per
            // line.
            if (runsRemoveList.Count > 0) {
                MessageBoxResult answer = DXMessageBox.Show( this 
                    , String.Format("Следующие рейсы зависят от удаляемых данных и будут удалены:\r\n\r\n{0}\r\n\r\nПродолжить?", String.Join("\r\n", runsRemoveList.OrderBy(r => r.Date).Select(r => r.ToString()).ToArray()))
                    , AssemblyAttributes.AssemblyTitle
                    , MessageBoxButton.YesNo
                    , MessageBoxImage.Question);
                // With only Yes and No offered, any answer other than No goes on to remove the
                // runs.
                if (answer == MessageBoxResult.No) return false;

                foreach(Run r in runsRemoveList) {
                    // Dependent runs leave the model before the caller removes the entities they
                    // point to.
                    _model.Runs.Remove(r);
                }
            }
            
            return true;
        }

        private DataViewBase currentView() {
            // The tab is matched by the panel's Name. Any other selected panel, or none, yields
            // null, which disables Delete and the status commands.
            BaseLayoutItem c = docsGroup.SelectedItem;
            if (c != null) {
                switch (c.Name) {
                    case "pnlDrivers": return cardViewDrivers;
                    case "pnlClients": return tableViewClients;
                    case "pnlRuns": return tableViewRuns;
                    case "pnlRunPoints": return tableViewRunPoints;
                    case "pnlTrucks": return tableViewTrucks;
                }
            }

            return null;
        }

        // Adding driver
        private void btnAddDriver_Click(object sender, RoutedEventArgs e) {
            try {
                String lastName = tbxNewDriverLastName.Text;
                String firstName = tbxNewDriverFirstName.Text;
                String patronymic = tbxNewDriverPatronymic.Text;
                // Each raw text is checked against the validation rules of the matching Driver
                // property before a Driver is created. Errors from all three fields are collected
                // into one list.
                List<ErrorInfo> errors  = Validator.GetErrors(typeof(Driver), "LastName", lastName)
                    .Concat(Validator.GetErrors(typeof(Driver), "FirstName", firstName))
                    .Concat(Validator.GetErrors(typeof(Driver), "Patronymic", patronymic)).ToList();
                
                // The label is reset on every click, so errors from an earlier attempt disappear
                // once input is valid.
                lblNewDriverError.Visibility = Visibility.Collapsed;
                lblNewDriverError.Content = "";
                if (errors.Count > 0) {
                    lblNewDriverError.Visibility = Visibility.Visible;
                    // Errors are shown one per line with a " - " prefix, and nothing is added.
                    lblNewDriverError.Content = string.Join(Environment.NewLine, errors.Select(ei => " - " + ei.ErrorMessage));
                    return;                            
                }
                
                Driver driver = new Driver {
                    LastName = lastName,
                    FirstName = firstName,
                    Patronymic = patronymic
                };

                _model.Drivers.Add(driver);

                // The inputs are cleared only after the driver was added, so invalid input stays
                // in place for correction.
                tbxNewDriverLastName.Text = "";
                tbxNewDriverFirstName.Text = "";
                tbxNewDriverPatronymic.Text = "";
            }
            catch (Exception ex) {
                Logger.Log.Error(ex.FormatExceptionMessage(), ex);
            }
        }
        
        // shutdown handler
        private void DXWindow_Closing(object sender, CancelEventArgs e) {
            try {
                // Save.CanExecute runs cmdSave_CanExecute, so the prompt appears only when the
                // model reports changes. Any answer other than Yes or No cancels closing, and so
                // does a save that fails: cmdSave_Executed only logs its error, and the model
                // stays modified.
                if (ApplicationCommands.Save.CanExecute(null, this)) {
                    var answer = DXMessageBox.Show(
                        this,
                        "Данные были модифицированы с момента последнего сохранения. \r\n\r\nСохранить изменения?",
                        AssemblyAttributes.AssemblyTitle,
                        MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Question);
                    switch (answer) {
                        case MessageBoxResult.No:
                            break;
                        case MessageBoxResult.Yes:
                            ApplicationCommands.Save.Execute(null, this);
                            e.Cancel = _model.IsModified();
                            break;
                        default:
                            e.Cancel = true;
                            break;
                    }
                }
            }
            catch (Exception ex) {
                // If showing the prompt or saving throws, closing goes ahead unless e.Cancel was
                // already set.
                Logger.Log.Error(ex.FormatExceptionMessage(), ex);
            }
        }

        // Editor validation handlers
        private void tableViewEntities_InitNewRow(object sender, InitNewRowEventArgs e) {
            // Defaults for a new-item row. A truck starts with Load 0. A run starts with today's
            // date, at midnight, as Date and RegistrationDate, a LoadTotalWeight of 0, and the New
            // status from the model.
            if (sender == tableViewTrucks) {
                gridTrucks.SetCellValue(e.RowHandle, "Load", 0);
            }
            else if (sender == tableViewRuns) {
                gridRuns.SetCellValue(e.RowHandle, "Date", DateTime.Now.Date);
                gridRuns.SetCellValue(e.RowHandle, "RegistrationDate", DateTime.Now.Date);
                gridRuns.SetCellValue(e.RowHandle, "LoadTotalWeight", 0);
                gridRuns.SetCellValue(e.RowHandle, "Status", _model.RunStatuses.Single(rs => rs.Id == (int)RunStatuses.New));
            }
        }

        private void tableViewEntities_ValidateRow(object sender, GridRowValidationEventArgs e) {
            // A null row cannot be checked, so it is accepted.
            if (e.Row == null) return;

            // Only the new-item row is validated here; edits to existing rows pass through this
            // handler unchecked.
            if (e.RowHandle != GridControl.NewItemRowHandle) return;

            // The whole entity is validated by its property rules. Any error marks the row invalid
            // and shows all messages joined with line breaks.
            var errors = Validator.GetErrors(e.Row).ToList();
            if (errors.Count > 0) {
                e.IsValid = false;
                e.ErrorContent = string.Join(Environment.NewLine, errors.Select(ei => " - " + ei.ErrorMessage));
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;                                     
            }
        }

        private void tableViewEntities_InvalidRowException(object sender, InvalidRowExceptionEventArgs e) {
            // For the new-item row, NoAction turns off the grid's own reaction to the invalid row,
            // leaving the error content from ValidateRow as the only feedback.
            if (e.RowHandle == GridControl.NewItemRowHandle) {
                e.ExceptionMode = ExceptionMode.NoAction;
            }
        }
        
        // Report
        private void itemRunsReport_ItemClick(object sender, ItemClickEventArgs e) {
            try {
                // With no runs the report dialog is not opened, and an information box explains
                // why.
                if (_model.Runs.Count == 0) {
                    DXMessageBox.Show(this, "Для построения отчета требуется создать как минимум один рейс.", 
                        AssemblyAttributes.AssemblyTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                var reportDlg = new RunsReportParametersDialog(_model) {
                    Owner = this
                };
                reportDlg.ShowDialog();
            }
            catch (Exception ex) {
                Logger.Log.Error(ex.FormatExceptionMessage(), ex);
            }
        }
        
        // VAT
        private void itemAboutDlg_ItemClick(object sender, ItemClickEventArgs e) {
            AboutDialog dlg = new AboutDialog {
                Owner = this
            };
            dlg.ShowDialog();
        }

        private void itemVaxConfigDlg_ItemClick(object sender, ItemClickEventArgs e) {
            try {
                // The VAT dialog gets the shared model, so the rates it edits are the ones the run
                // details panel reads.
                var dlg = new VatConfigDlg(_model) {
                    Owner = this
                };
                dlg.ShowDialog();
            }
            catch (Exception ex) {
                Logger.Log.Error(ex.FormatExceptionMessage(), ex);
            }
        }

        // Run detail view
        private void tableViewRuns_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e) {
            var newRunRow = e.NewRow as Run;
            // When focus moves to something other than a Run, such as no row at all, the details
            // panel is hidden rather than left showing stale figures.
            if (newRunRow == null) {
                pnlDomainObjectDetails.Visibility = Visibility.Collapsed;
                return;
            }
            
            restorePanel(pnlDomainObjectDetails);

            var ruCulture = CultureInfo.GetCultureInfo("ru-RU");
            // The VAT rate depends on the run's date and comes from the model's VAT records. The
            // label below prints it rounded to a whole number followed by "%".
            float vatRate = new VatParameter(_model.Vats).GetVatForDate(newRunRow.Date);
            SumTotalComputer stc = new SumTotalComputer(vatRate);

            // The net total comes from cost per ton and weight; the VAT amount and the gross total
            // are both derived from that net value.
            float totalWithoutVat = stc.GetTotalWithoutVat(newRunRow.CostPerTon, newRunRow.LoadTotalWeight);
            float totalVat = stc.GetTotalVat(totalWithoutVat);
            float totalWithVat = stc.GetTotalWithVat(totalWithoutVat);

            // Under the current culture, cost gets two decimals and weight up to three with
            // trailing zeros dropped. For example, a weight of 12.5 shows as "12.5т.", while the
            // money totals use ru-RU currency format.
            tbkRunCostPerTon.Text = String.Format("{0:F2}р./т.", newRunRow.CostPerTon);
            tbkRunLoadTotalWeight.Text = String.Format("{0:0.###}т.", newRunRow.LoadTotalWeight);
            tbkRunTotalWithoutVat.Text = totalWithoutVat.ToString("C", ruCulture);
            tbkRunTotalVatLbl.Text = String.Format("Сумма НДС ({0:F0}%):", vatRate);
            tbkRunTotalVat.Text = totalVat.ToString("C", ruCulture);
            tbkRunTotalWithVat.Text = totalWithVat.ToString("C", ruCulture);
        }

        /// <summary>
        /// Only a change to the Destination column of a Run is handled; every other cell edit
        /// returns at once.
        /// </summary>
        private void tableViewRuns_CellValueChanged(object sender, CellValueChangedEventArgs e) {
            var r = e.Row as Run;
            if (r == null) return;
            if (e.Column != gridColRunsDestination) return;

            var old = e.OldValue as RunPoint;
            // With no previous destination, the old default counts as 0.
            float oldDefaultCostPerTon = old == null ? 0f : old.DefaultCostPerTon;

            if (r.Destination != null) {
                // The cost is replaced only if it is 0 or still equals the old destination's
                // default, so a hand-entered cost survives. Example: old default 300, cost 300,
                // new default 450 gives 450; cost 320 stays 320. The comparison is exact float
                // equality.
                if (r.CostPerTon == 0 || r.CostPerTon == oldDefaultCostPerTon) {
                    r.CostPerTon = r.Destination.DefaultCostPerTon;
                }
            }
        }
    }
}
