/*
 * Bundles what an export needs (target file, format, data source and number culture) and can infer
 * the format from a file extension.
 */
using System.Globalization;
using System.IO;
using calnera.ImageAbstraction;
using ExcelExport.Exporter;

namespace ExcelExport;

public class ExportSettings
{
    /// <summary>
    /// The culture used for exports where number formatting and tokenization is locale dependent (text, CSV)
    /// </summary>
    public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
    public IDataSource DataSource { get; set; }
    public string Filename { get; set; }
    public ExportFormatTypes Format { get; set; }

    public static ExportFormatTypes GetFormatFromFilename( string filename )
    {
        // Matching ignores case, so "DATA.CSV" maps to CSV; a missing extension, or any other one
        // such as ".txt" or ".dat", falls back to TextTab.
        var ext = Path.GetExtension( filename );
        if(string.IsNullOrEmpty( ext ))
            return ExportFormatTypes.TextTab;
        if(ext.Equals( CSVExporter.Extension, System.StringComparison.OrdinalIgnoreCase ))
            return ExportFormatTypes.CSV;
        if(ext.Equals( ExcelXmlExporter.Extension, System.StringComparison.OrdinalIgnoreCase ))
            return ExportFormatTypes.ExcelXml;
        return ExportFormatTypes.TextTab;
    }
}
