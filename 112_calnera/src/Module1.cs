using calnera.browser;
using calnera.support;
internal unsafe partial class Module1
{
    /// <summary>
    /// Formats a value and unit into a single string using the specified format.
    /// </summary>
    /// <param name="value">The numeric value to format.</param>
    /// <param name="type">The format type.</param>
    /// <param name="decimal">Number of decimal places.</param>
    /// <returns>The formatted string.</returns>
    internal static string FormatValue(double value, ValueFormat.EFormatType type, int @decimal)
    {
        // formattedValue starts null and is filled through the ref argument, so it must not be
        // read before FormatValueAndUnit runs.
        FormatedValue formattedValue = null;
        FormatValueAndUnit(ref formattedValue, value, type, @decimal);
        // Value string and unit are joined by exactly one space.
        return string.Format("{0} {1}", formattedValue.ValueString, formattedValue.Unit);
    }
    /// <summary>
    /// Identity export for WriteMultiformatFile
    /// </summary>
    internal static WriteMultiformatFile* InitWriteMultiformatFile(WriteMultiformatFile* writer)
    {
        // Returns the same pointer unchanged; nothing is allocated or initialised.
        return writer;
    }
    /// <summary>
    /// Populates WriteMultiformatFile lists with supported formats
    /// </summary>
    internal static void GetSupportedFileFormats(WriteMultiformatFile* writer, System.Collections.Specialized.StringCollection supprotedFileFormats, System.Collections.Specialized.StringCollection supportedFileFormatsDescription)
    {
        // If either collection is null, neither is touched, so the two lists never get out of
        // step.
        if (supportedFileFormatsDescription != null && supprotedFileFormats != null)
        {
            // Each extension is followed by its description, keeping both lists index-aligned; add
            // or remove formats in pairs.
            supprotedFileFormats.Add("jpg");
            supportedFileFormatsDescription.Add("JPEG");
            supprotedFileFormats.Add("tif");
            supportedFileFormatsDescription.Add("TIFF");
            supprotedFileFormats.Add("bmp");
            supportedFileFormatsDescription.Add("Windows Bitmap");
            supprotedFileFormats.Add("png");
            supportedFileFormatsDescription.Add("Portable Network Graphics");
        }
    }
}
