using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.Utilities;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// Exports the measurements of one session to Excel through the session's spreadsheet
    /// controller, and shows what the controller reports about its exports.
    /// </summary>
    public sealed class ExcelViewModel : ViewModelBase, IDisposable
    {
        public ISpreadsheetController SpreadsheetController { get; }

        public ExcelViewModel(ISpreadsheetController spreadsheetController)
        {
            SpreadsheetController = spreadsheetController;

            SpreadsheetController.ErrorOccurred += SpreadsheetControllerOnErrorOccurred;
            SpreadsheetController.LocalErrorOccurred += ShowMessage;
            SpreadsheetController.UnmergeErrorOccurred += ShowMessage;
            SpreadsheetController.ProtectedViewErrorOccurred += ShowMessage;
            SpreadsheetController.NoExportColumnsSelected += SpreadsheetControllerOnNoExportColumnsSelected;
            SpreadsheetController.ExportWarning += SpreadsheetControllerOnExportWarning;
            SpreadsheetController.ExportCancelled += SpreadsheetControllerOnExportCancelled;

            // Connects the session to Excel; until then Connected stays false and nothing exports.
            SpreadsheetController.Refresh();
        }

        /// <summary>
        /// Exports the completed ones of the given measurements from the selected cell on. When
        /// the cells there hold data, the user chooses between overwriting them and the next empty
        /// rows.
        /// </summary>
        public void ExportMeasurements(IEnumerable<IMeasurement> measurements)
        {
            var completedMeasurements = OnlyCompletedMeasurements.GetOnlyCompletedMeasurements(measurements).ToList();
            if (completedMeasurements.Count == 0 || SpreadsheetController.Busy)
            {
                return;
            }

            try
            {
                // Picks up an Excel that was closed and started again since the last export.
                SpreadsheetController.Refresh(true);
                if (!SpreadsheetController.SetExportData(completedMeasurements))
                {
                    return;
                }

                if (!SpreadsheetController.IsExportAreaEmpty())
                {
                    var result = DialogManager.ShowCustomMessageBox(
                        "The cells to export to already hold data.",
                        MessageBoxButtons.YesNoCancel,
                        new[] { "Overwrite", "Next empty rows", "Cancel" });
                    if (result == CustomDialogResult.Cancel)
                    {
                        return;
                    }

                    if (result == CustomDialogResult.No)
                    {
                        SpreadsheetController.FindEmptyExportArea();
                        // The rows are laid out again from the empty cell found.
                        SpreadsheetController.SetExportData(completedMeasurements);
                    }
                }

                SpreadsheetController.InitiateExcelExport(true);
            }
            catch (Exception exception)
            {
                RsVLogger.Log(exception.Message, exception);
                ShowMessage(exception.Message);
            }
        }

        /// <summary>
        /// Exports the waveform data and charts of the measurement to sheets of their own; failures
        /// come back through ErrorOccurred.
        /// </summary>
        public void ExportWaveformChart(IMeasurement measurement)
        {
            SpreadsheetController.Refresh(true);
            SpreadsheetController.ExportX2GraphToSpreadsheet(measurement);
        }

        private void SpreadsheetControllerOnErrorOccurred(Exception exception, string message)
        {
            ShowMessage(exception?.Message ?? message);
        }

        private void SpreadsheetControllerOnNoExportColumnsSelected()
        {
            ShowMessage("No columns are chosen for the custom export format.");
        }

        /// <summary>
        /// The warning text says that automatic export is switched off, so it is switched off here.
        /// </summary>
        private void SpreadsheetControllerOnExportWarning(IMeasurement measurement, string message)
        {
            SpreadsheetController.AutoSend = false;
            SpreadsheetController.AutoSendLive = false;
            ShowMessage(message);
        }

        private void SpreadsheetControllerOnExportCancelled(IMeasurement measurement, string cell, string sheet, string book)
        {
            ShowMessage(string.Format("Measurement {0} was not exported: cell {1} of sheet {2} in {3} already holds data.", measurement?.Number, cell, sheet, book));
        }

        /// <summary>
        /// The controller reports automatic exports from the instrument's thread, so the message is
        /// shown on the UI thread.
        /// </summary>
        private static void ShowMessage(string message)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => ShowMessage(message)));
                return;
            }

            DialogManager.ShowCustomMessageBox(message, MessageBoxButtons.OK);
        }

        public void Dispose()
        {
            SpreadsheetController.ErrorOccurred -= SpreadsheetControllerOnErrorOccurred;
            SpreadsheetController.LocalErrorOccurred -= ShowMessage;
            SpreadsheetController.UnmergeErrorOccurred -= ShowMessage;
            SpreadsheetController.ProtectedViewErrorOccurred -= ShowMessage;
            SpreadsheetController.NoExportColumnsSelected -= SpreadsheetControllerOnNoExportColumnsSelected;
            SpreadsheetController.ExportWarning -= SpreadsheetControllerOnExportWarning;
            SpreadsheetController.ExportCancelled -= SpreadsheetControllerOnExportCancelled;
        }
    }
}
