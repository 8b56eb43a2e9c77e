using System;
using System.Globalization;
using calnera.support;

internal unsafe partial class Module1
{
    private static readonly double[] s_timeFactors = { 1e-15, 1e-12, 1e-9, 1e-6, 1e-3, 1, 60, 3600, 86400 };
    private static readonly double[] s_distanceFactors = { 1e-12, 1e-9, 1e-6, 1e-3, 1e-2, 1, 1e3 };
    private static readonly double[] s_areaFactors = { 1e-24, 1e-18, 1e-12, 1e-6, 1, 1e6 };
    private static readonly double[] s_volumeFactors = { 1e-36, 1e-27, 1e-18, 1e-9, 1, 1e9 };
    private static readonly double[] s_byteFactors = { 1, 1024, 1024.0 * 1024, 1024.0 * 1024 * 1024, 1024.0 * 1024 * 1024 * 1024 };

    /// <summary>
    /// Formats a value given in the base unit of its kind: the largest unit of the kind's table
    /// the value reaches (at least 1 of it; else the smallest unit), with the given number of
    /// decimals. 0.000025 m becomes "25.0" "µm" with one decimal.
    /// </summary>
    internal static void FormatValueAndUnit(ref FormatedValue formattedValue, double value, ValueFormat.EFormatType type, int @decimal)
    {
        string[] units;
        double[] factors;
        switch (type)
        {
            case ValueFormat.EFormatType.Time: units = ValueFormatConstants.TimeUnits; factors = s_timeFactors; break;
            case ValueFormat.EFormatType.Distance: units = ValueFormatConstants.DistanceUnits; factors = s_distanceFactors; break;
            case ValueFormat.EFormatType.Area: units = ValueFormatConstants.AreaUnits; factors = s_areaFactors; break;
            case ValueFormat.EFormatType.Volume: units = ValueFormatConstants.VolumeUnits; factors = s_volumeFactors; break;
            default: units = ValueFormatConstants.ByteUnits; factors = s_byteFactors; break;
        }

        int index = 0;
        double magnitude = Math.Abs(value);
        for (int i = factors.Length - 1; i >= 0; i--)
        {
            if (magnitude >= factors[i])
            {
                index = i;
                break;
            }
        }

        double scaled = value / factors[index];
        string text = scaled.ToString("F" + Math.Max(0, @decimal).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        formattedValue = new FormatedValue(scaled, text, units[index]);
    }
}
