/*
 * Describes the choices the export dialog offers. It lists three ExcelExport formats, each with a
 * short name, a long name and a file extension, and the well and field aggregation levels with
 * their display names.
 */
using ExcelExport;

using Windows = calnera.analysisui.Resources.ResourceStrings; 


namespace calnera.analysisui.aggregation
{
    public class ExportFormatDescriptor(ExportFormatTypes exportFormat, string name, string description, string extension)
    {
        public ExportFormatTypes ExportFormat { get; } = exportFormat;
        public string Name { get; } = name;
        public string Description { get; } = description;
        public string FileExtension { get; } = extension;
        /// <summary>
        /// For example "*.csv"; FileExtension itself has no dot, which
        /// TargetFileInfo_PropertyChanged adds when it matches extensions.
        /// </summary>
        public string FileExtensionDescription { get; } = "*." + extension;

        public static List<ExportFormatDescriptor> GetExcelExportFormats()
        {
            // Each call returns a new list, and its order is the order in which the formats are
            // offered.
            return
            [
                new ExportFormatDescriptor(ExportFormatTypes.ExcelXml, Windows.AggregationWindowExportDialog_FormatShort_Excel, Windows.AggregationWindowExportDialog_FormatLong_Excel, "xlsx"),
                new ExportFormatDescriptor(ExportFormatTypes.CSV, Windows.AggregationWindowExportDialog_FormatShort_CSV, Windows.AggregationWindowExportDialog_FormatLong_CSV, "csv"),
                new ExportFormatDescriptor(ExportFormatTypes.TextTab, Windows.AggregationWindowExportDialog_FormatShort_Txt, Windows.AggregationWindowExportDialog_FormatLong_Txt, "txt")
            ];
        }
    }

    public record WellPlateLevelDescriptor(WellPlateLevel Level, string Name)
    {
        /// <summary>
        /// Each access creates a new instance, but record equality compares Level and Name, so
        /// instances with the same values match.
        /// </summary>
        public static WellPlateLevelDescriptor Well => new (WellPlateLevel.Well, Windows.AggregationWindow_WellPlateLevel_Well);
        public static WellPlateLevelDescriptor Field => new (WellPlateLevel.Field, Windows.AggregationWindow_WellPlateLevel_Field);
    }
}
