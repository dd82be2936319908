/*
 * Builds X2-format spreadsheet rows by handing each measurement to a shared X2FormatRowLogic,
 * together with the panel layout of the measurement's detector and the base class's comment-cell
 * list. The base class calls GetRowValues for each row.
 */
using OfficeApplication.MSExcel;
using Seldanor.View.Domain.Extensions;
using Seldanor.View.Domain.Session;
using Seldanor.View.Language;
using System;
using System.Collections.Generic;

namespace Seldanor.View.Domain.ExcelConnection
{
    internal sealed class X2ViewExportLogic : ExcelExportLogic
    {
        private readonly X2FormatRowLogic x2FormatRowLogic;

        public X2ViewExportLogic(SpreadsheetWrapper spreadsheetWrapper, SpreadsheetModel spreadsheetModel)
            : base(spreadsheetWrapper, spreadsheetModel)
        {
            this.x2FormatRowLogic = new X2FormatRowLogic();
        }

        protected override List<ICellDataFormat> GetRowValues(IMeasurement aMeasurement, ExcelCell atCell)
        {
            if (aMeasurement == null)
            {
                throw new ArgumentException("measurement");
            }
            if (atCell == null)
            {
                throw new ArgumentException("cell");
            }

            // The layout is looked up per detector key, so each measurement needs a layout
            // registered for its detector; without one the export stops with a localized error.
            var panelLayout = this.GetPanelLayout(aMeasurement.DetectorKey);

            if (panelLayout == null)
            {
                throw new ApplicationException(Strings.ExcelExport_NoPanelLayout);
            }

            // CommentCells is passed so the row logic can record which cells hold comments for the
            // base class.
            return this.x2FormatRowLogic.GetRowValues(aMeasurement, atCell, panelLayout, this.CommentCells);
        }
    }
}
