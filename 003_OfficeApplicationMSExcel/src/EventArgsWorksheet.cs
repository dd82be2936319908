/*
 * Event data naming a workbook and one or more of its worksheets, with a ToString that lists them
 * for display. The single-name constructor wraps the name in a new list. The list constructor
 * keeps the caller's list, so later changes to that list show through WorksheetsNames.
 */
namespace OfficeApplication.MSExcel
{
    using System;
    using System.Collections.Generic;

    public class EventArgsWorksheet : EventArgs
    {
        public string WorkbookName { get; private set; }

        public List<string> WorksheetsNames { get; private set; }

        public EventArgsWorksheet(string workbookName, string worksheetName)
        {
// Empty names are rejected as well as null ones, and both cases are reported as
// ArgumentNullException.
if (string.IsNullOrEmpty(workbookName))
            {
                throw new ArgumentNullException("workbookName");
            }

            if (string.IsNullOrEmpty(worksheetName))
            {
                throw new ArgumentNullException("worksheetName");
            }

            this.WorkbookName = workbookName;
            this.WorksheetsNames = new List<string> { worksheetName };
        }

        public EventArgsWorksheet(string workbookName, List<string> worksheetsNames)
        {
            if (string.IsNullOrEmpty(workbookName))
            {
                throw new ArgumentNullException("workbookName");
            }

            // The list itself may be empty, and its items are not checked.
            if (worksheetsNames == null)
            {
                throw new ArgumentNullException("worksheetsNames");
            }

            this.WorkbookName = workbookName;
            this.WorksheetsNames = worksheetsNames;
        }

        public override string ToString()
        {
            var worksheets = ListWorksheets();

            return this.WorkbookName + ": " + worksheets;
        }

        /// <summary>
        /// Brackets each name and separates them with commas: ["A","B"] gives "[A], [B]". An empty
        /// list gives an empty string, so ToString then ends in ": ".
        /// </summary>
        private string ListWorksheets()
        {
            var result = string.Empty;

            var listLength = this.WorksheetsNames.Count;

            for (int i = 0; i < listLength; i++)
            {
                result += "[" + this.WorksheetsNames[i] + "]";
                if (i < listLength -1)
                {
                    result += ", ";
                }
            }

            return result;
        }
    }
}
