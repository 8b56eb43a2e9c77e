namespace ExcelExport
{
    /// <summary>
    /// Output file format of an export.
    /// </summary>
    public enum ExportFormatTypes
    {
        /// <summary>
        /// The order sets the numeric values; stored or cast values would change if entries were
        /// reordered.
        /// </summary>
        ExcelXml,
        CSV,
        TextTab
    }
}
