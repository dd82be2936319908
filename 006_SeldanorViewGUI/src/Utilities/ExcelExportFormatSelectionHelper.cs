using System;
using System.ComponentModel;
using System.Linq;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.GUI.Properties;

namespace Seldanor.View.GUI.Utilities
{
    /// <summary>
    /// Selection of the Excel export format (X2, XiView or Custom) of one session's spreadsheet
    /// controller, for check marks and radio buttons. The selection can be saved and restored, so
    /// a dialog that is cancelled leaves it as it was.
    /// </summary>
    public sealed class ExcelExportFormatSelectionHelper : INotifyPropertyChanged
    {
        private readonly ISpreadsheetController spreadsheetController;
        private readonly Action customFormatSelected;
        private ExcelExportFormat? savedExportFormat;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without a spreadsheet controller the one of the instrument's session is used. Without
        /// customFormatSelected, choosing Custom applies the stored custom columns; with it, the
        /// action decides (the main window opens the custom format dialog).
        /// </summary>
        public ExcelExportFormatSelectionHelper(ISpreadsheetController spreadsheetController, Action customFormatSelected, IInstrumentController instrumentController)
        {
            this.spreadsheetController = spreadsheetController ?? instrumentController?.SessionController?.SpreadsheetController;
            this.customFormatSelected = customFormatSelected;
        }

        public bool IsX2Format
        {
            get => spreadsheetController?.ExportFormat == ExcelExportFormat.X2;
            set => SelectExportFormat(value, ExcelExportFormat.X2);
        }

        public bool IsXiViewFormat
        {
            get => spreadsheetController?.ExportFormat == ExcelExportFormat.XiView;
            set => SelectExportFormat(value, ExcelExportFormat.XiView);
        }

        public bool IsCustomFormat
        {
            get => spreadsheetController?.ExportFormat == ExcelExportFormat.Custom;
            set
            {
                if (value && customFormatSelected != null)
                {
                    customFormatSelected();
                    NotifyAll();
                    return;
                }

                SelectExportFormat(value, ExcelExportFormat.Custom);
            }
        }

        public void SaveExcelExportFormatSelectedState()
        {
            savedExportFormat = spreadsheetController?.ExportFormat;
        }

        public void RestoreExcelExportFormatSelectedState()
        {
            if (savedExportFormat.HasValue)
            {
                SelectExportFormat(true, savedExportFormat.Value);
            }
        }

        /// <summary>
        /// Sets the Custom format with the columns, labels and units the custom format dialog
        /// stored in the settings.
        /// </summary>
        public static void ApplyCustomExportFormat(ISpreadsheetController spreadsheetController)
        {
            spreadsheetController.ExportFormat = ExcelExportFormat.Custom;
            spreadsheetController.ColumnsToExportKeys = Settings.Default.ColumnsToExport.Split(';').Where(it => it.Length > 0).ToList();
            spreadsheetController.UnitsExcelExport = (UnitsExcelExport)Settings.Default.UnitsExcelExport;
        }

        /// <summary>
        /// Unchecking is not a choice: the check mark of the selected format is put back.
        /// </summary>
        private void SelectExportFormat(bool selected, ExcelExportFormat exportFormat)
        {
            if (selected && spreadsheetController != null)
            {
                if (exportFormat == ExcelExportFormat.Custom)
                {
                    ApplyCustomExportFormat(spreadsheetController);
                }
                else
                {
                    spreadsheetController.ExportFormat = exportFormat;
                }
            }

            NotifyAll();
        }

        public void NotifyAll()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsX2Format)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsXiViewFormat)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCustomFormat)));
        }
    }
}
