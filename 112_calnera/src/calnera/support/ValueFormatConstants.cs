/*
 * Holds unit label tables for time, distance, area, volume and byte values, each ordered from
 * smallest to largest unit.
 */
namespace calnera.support;

class ValueFormatConstants
{
    public static string[] TimeUnits = new string[9] { "fs", "ps", "ns", "µs", "ms", "s", "min", "h", "d" };

    public static string[] DistanceUnits = new string[7] { "pm", "nm", "µm", "mm", "cm", "m", "km" };

    /// <summary>
    /// Area and volume skip the cm step, so their tables are shorter than the distance table.
    /// </summary>
    public static string[] AreaUnits = new string[6] { "pm²", "nm²", "µm²", "mm²", "m²", "km²" };

    public static string[] VolumeUnits = new string[6] { "pm³", "nm³", "µm³", "mm³", "m³", "km³" };

    public static string[] ByteUnits = new string[5] { "Byte", "kByte", "MByte", "GByte", "TByte" };
};
