/*
 * Window for editing the VAT rates held by the shared EntitiesManager, which is also its
 * DataContext for the grid bindings. The smallest rate under ValueAddedTax's own ordering is the
 * base rate: it is shown in a label and hidden from the grid by the row filter. Any change to the
 * model's rate collection, or any cell edit, makes updateSummary rebuild the text table of rate
 * periods. Grid events give new rows today's date, reject duplicate or too-early start dates, run
 * annotation validation on the new-item row, and the delete command removes selected rates after
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using ProjectBase.Util;
using ProjectBase.Util.DataAnnotation;    // required for Validator member.
using TransportView.Core.Domain;
using TransportView.View.Controllers;
using TransportView.View.Utils;

namespace TransportView.View.Views
{
    /// <summary>
    /// Логика взаимодействия для VatConfigDlg.xaml
    /// </summary>
    public partial class VatConfigDlg : DXWindow
    {
        /// <summary>
        /// Shared model owned outside the dialog; every handler below reads and changes its Vats
        /// directly.
        /// </summary>
        readonly EntitiesManager _model;

		public VatConfigDlg(EntitiesManager model)
		{
            InitializeComponent();

            this._model = model;

            DataContext = _model;

            // Min() compares ValueAddedTax items by their own ordering, so this is the same item
            // that gridVats_CustomRowFilter hides.
            lblBaseVat.Content = string.Format("{0:F0}%", _model.Vats.Min().Value);
            NotifyCollectionChangedEventHandler vatsChanged = (e, p) => {
                updateSummary();
            };
            _model.Vats.PersistentEntitiesObservableCollection.CollectionChanged += vatsChanged;
            // The model outlives the dialog, so the handler is removed when the dialog closes.
            Closed += (e, p) => _model.Vats.PersistentEntitiesObservableCollection.CollectionChanged -= vatsChanged;

            // Edits made in existing rows do not raise CollectionChanged, so the summary also has
            // to be refreshed on each cell change.
            tableViewVats.CellValueChanged += (e, p) => {
                updateSummary();
            };

            // создание первоначального представления.
            updateSummary();
        }

        void updateSummary()
        {
            // Entries whose BeginDate is in year 1, as an unset DateTime is, are left out of the
            // summary.
            var vatList = _model.Vats.Where(tax => tax.BeginDate.Year != 1).ToList();
            vatList.Sort();

            var lines = new List<string>();

            switch (vatList.Count)
            {
                // An empty list is thrown on, not rendered, so a model without a dated rate fails
                // here, including during construction.
                case 0: throw new FormatException("Отсутствует базовое значение НДС.");
                case 1: {
                    var vat = vatList.Single();
                    lines.Add(string.Format("Ставка НДС: {0:F0}%", vat.Value));
                    break;
                }
                case 2: {
                    var pvat = vatList.First();
                    var vat  = vatList.Last();
                    // Both lines use the later entry's date as the boundary: before it the earlier
                    // rate applies, from it the later one.
                    lines.Add(string.Format("До {0:dd.MM.yyyy}: {1:F0}%", vat.BeginDate, pvat.Value));
                    lines.Add(string.Format("С {0:dd.MM.yyyy}: {1:F0}%", vat.BeginDate, vat.Value));
                    break;
                }
                default: {
                    var pvat = vatList[0];
                    var vat  = vatList[1];
                    // For three sorted entries A, B and C, this gives "До B.date: A.value", the
                    // loop gives "С B.date по C.date: B.value" and the final line gives "С C.date:
                    // C.value".
                    lines.Add(string.Format("До {0:dd.MM.yyyy}: {1:F0}%", vat.BeginDate,  pvat.Value));
                    var ls = new List<string>();
                    foreach (var cvat in vatList.Skip(1)) {
                        // Each step records the interval from the previous entry's date to the
                        // current one at the previous rate, then advances pvat.
                        ls.Add(string.Format("С {0:dd.MM.yyyy} по {1:dd.MM.yyyy}: {2:F0}%", pvat.BeginDate, cvat.BeginDate, pvat.Value));
                        pvat = cvat;
                    }
                    // The first interval (A to B) is dropped because the "До" line above already
                    // covers that period.
                    lines.AddRange(ls.Skip(1));
                    var lastVat = vatList.Last();
                    lines.Add(string.Format("С {0:dd.MM.yyyy}: {1:F0}%", lastVat.BeginDate, lastVat.Value));
                    break;
                }
            }

            // Очистка таблицы и заполнении её новой информацией.
            summaryGeneralTable.RowGroups.Clear();
            // Создание новой группы с новыми данными.
            var summaryRowGroup = new System.Windows.Documents.TableRowGroup();
            // One single-cell row is built per summary line inside one new row group, replacing
            // everything cleared above.
            foreach (var line in lines) {
                // Создаём строки с данными, содержащими инфрмацию об установленных НДС.
                var tableRow = new System.Windows.Documents.TableRow();
                tableRow.Cells.Add(new System.Windows.Documents.TableCell(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(line))));
                // Добавляем строку в группу.
                summaryRowGroup.Rows.Add(tableRow);
            }
            // Добавление группы в таблицу.
            summaryGeneralTable.RowGroups.Add(summaryRowGroup);
        }

        private void tableViewVats_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // Only the date part is kept, so a new rate starts at midnight of the current day.
            gridVats.SetCellValue(e.RowHandle, "BeginDate", DateTime.Now.Date);
        }

        private void tableViewVats_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            if (e.Row == null) {
                return;
            }

            var newVat = (ValueAddedTax)e.Row;

            // The row being validated is already in Vats, so a count of 2 means one other rate
            // shares this start date.
            var insertionCounter = _model.Vats.Count(tax => tax.BeginDate == newVat.BeginDate);
            if (insertionCounter == 2) {    /* 2 because validation event occurs for the item being edited also. */
                e.IsValid = false;
                e.ErrorContent = "Выбранная дата уже занята.";
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                return;
            }

            var minDate = new DateTime(1900, 1, 1);
            // The bound itself is rejected too, since the comparison is less than or equal.
            if (newVat.BeginDate <= minDate) {
                e.IsValid = false;
                e.ErrorContent = "Запрещено устанавливать дату меньше чем 01.01.1900.";
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                return;
            }

            // The checks below apply only to the new-item row. Existing rows stop after the date
            // checks.
            if (e.RowHandle != DevExpress.Xpf.Grid.GridControl.NewItemRowHandle) {
                // NewItemRow validation is performed only.
                return;
            }
            
            var errors = Validator.GetErrors(e.Row).ToList();
            if (errors.Count > 0) {
                e.IsValid = false;
                // Each validation message becomes its own line prefixed with " - ".
                e.ErrorContent = string.Join(Environment.NewLine, errors.Select(ei => " - " + ei.ErrorMessage));
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
            }
        }

        private void tableViewVats_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            // NoAction stops the grid from adding its own exception handling. The invalid row
            // keeps the ErrorContent set in ValidateRow.
            e.ExceptionMode = ExceptionMode.NoAction;
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A row still being added is discarded first, so closing does not try to commit an
            // unfinished new rate.
            tableViewVats.CancelAddNewRow();
            Close();
        }

        /// <summary>
        /// Фильтр строк грида, скрывающти строку с базовой ставкой НДС.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridVats_CustomRowFilter(object sender, RowFilterEventArgs e)
        {
            // Index of the base rate in the model list, recomputed for each row so it stays
            // correct after inserts and deletions; it is compared with the row's list-source
            // index.
            var baseVatIndex = _model.Vats.IndexOf(_model.Vats.Min());
            if (baseVatIndex == e.ListSourceRowIndex) {
                e.Visible = false;
                e.Handled = true;   // required to terminate event handling.
            }
        }

        #region Операции с единицами ставок НДС.

        /// <summary>
        /// Метод, определяющий возможность выполнения команды по
        /// удалению выбранных элементов.
        /// Команда доступна для выполнения, если имеются выбранные элементы.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdDelete_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The view field may still be null if the command is queried before the XAML is
            // loaded.
            e.CanExecute = tableViewVats != null
                && tableViewVats.SelectedRows.Count > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Удаление выбранных уточнений НДС.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdDelete_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var res = DXMessageBox.Show(this, "Удалить выбранные уточнения НДС?", AssemblyAttributes.AssemblyTitle,
            System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

            if (res == System.Windows.MessageBoxResult.No) {
                return;
            }

            // The selection is copied with ToList first, because removing items changes
            // SelectedRows while it is being enumerated.
            foreach (ValueAddedTax sItem in tableViewVats.SelectedRows.OfType<ValueAddedTax>().ToList()) {
                _model.Vats.Remove(sItem);
            }

            e.Handled = true;
        }
        #endregion
    }
}
