/*
 * Holds a column and row count and converts it to and from the text form "Columns,Rows", so a XAML
 * attribute such as "4,3" can set a DimensionSize property through the attached TypeConverter.
 * ToString and ConvertTo write the same format that ConvertFrom reads, so values round-trip.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Vision.Wpf.Controls;

[TypeConverter(typeof(DimensionSizeConverter))]
public record DimensionSize
{

    /// <summary>
    /// The width argument becomes Columns and height becomes Rows; no range check is made, so zero
    /// or negative counts are kept.
    /// </summary>
    public DimensionSize(int width, int height)
    {
        this.Columns = width;
        this.Rows = height;
    }

    public int Columns { get; set; }
    public int Rows { get; set; }

    /// <summary>
    /// Total cell count, e.g. 4 columns by 3 rows gives 12.
    /// </summary>
    public int Size => this.Columns * this.Rows;

    public override string ToString()
    {
        return $"{this.Columns},{this.Rows}";
    }

}


public class DimensionSizeConverter : TypeConverter
{

    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }
    public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        if (value is string str)
        {
            // Parses with int.TryParse defaults rather than the culture argument; "4, 3" yields 4
            // by 3 after trimming, while "4", "4,3,2" or "a,3" fall through to the
            // FormatException.
            var parts = str.Split(',');
            if (parts.Length == 2 &&
                int.TryParse(parts[0].Trim(), out int width) &&
                int.TryParse(parts[1].Trim(), out int height))
            {
                return new DimensionSize(width, height);
            }
            throw new FormatException($"Cannot convert '{str}' to DimensionSize. Expected format: 'Width,Height'.");
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
    {
        return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is DimensionSize dims)
        {
            return $"{dims.Columns},{dims.Rows}";
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

}
