/*
 * Picks the Excel export logic for a requested format: XiView and X2 get the spreadsheet wrapper
 * and model, and Custom also gets the chosen column keys and unit settings.
 */
using OfficeApplication.MSExcel;
using System;
using System.Collections.Generic;

using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain.ExcelConnection
{
    internal static class SpreadsheetFactory
    {
        public static IExcelExportLogic Create(
            ExcelExportFormat excelExportFormat,
            SpreadsheetWrapper spreadsheetWrapper,
            SpreadsheetModel spreadsheetModel,
            IEnumerable<string> columnsToExportKeys,
            UnitsExcelExport unitsExcelExport)
        {
            switch (excelExportFormat)
            {
                case ExcelExportFormat.XiView:
                {
                    return new XiViewExportLogic(spreadsheetWrapper, spreadsheetModel);
                }
                case ExcelExportFormat.X2:
                {
                    return new X2ViewExportLogic(spreadsheetWrapper, spreadsheetModel);
                }
                case ExcelExportFormat.Custom:
                {
                    return new CustomExportLogic(spreadsheetWrapper, spreadsheetModel, columnsToExportKeys, unitsExcelExport);
                }
            }
            // Any format value without a case, including new members added to ExcelExportFormat
            // later, ends here with an ArgumentException and no logic object is created.
            throw new ArgumentException(String.Format("Excel export format {0} is not suported", excelExportFormat));
        }
    }
}
