namespace Seldanor.View.Domain.ExcelConnection
{
    /// <summary>
    /// Specifies if the units should be written to the export column header and if so were to the data columns.
    /// </summary>
    public enum UnitsExcelExport
    {
        /// <summary>
        /// NoSelected marks that no choice has been made yet, which is separate from choosing
        /// NoUnits.
        /// </summary>
        NoSelected,
        NoUnits,
        UnitsInColumns,
        // The names the GUI uses for the same choices.
        InColumns = UnitsInColumns,
        NoRelevant = NoSelected,
    }
}
