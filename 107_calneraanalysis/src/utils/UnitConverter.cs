/*
 * Converts size settings between the unit library's UnitValue and the plain UnitSetting and
 * UnitRangeSetting types, and between the three equivalent size types. Diameter, area and volume
 * are linked by treating a value as a circle or a sphere. Every cross-type conversion first goes
 * through GetDiameter, and GetArea or GetVolume then rebuilds the target quantity. Setting values
 * are read as micrometres, square micrometres or cubic micrometres when they are turned into
 * UnitValues.
 */
using System;

using calnera.units;

namespace calnera.analysis.utils;

public static class UnitConverter
{
    /// <summary>
    /// The setting's Type chooses the unit, so a Volume setting of 2 becomes two cubic micrometres.
    /// </summary>
    public static UnitValue AsUnitValue(this UnitSetting setting) => AsUnitValue(setting.Type, setting.Value);

    public static UnitValue AsUnitValue(this UnitType type, double value)
    {
        switch (type)
        {
            case UnitType.Diameter:
                return Length.Micrometers(value).AsUnitValue();
            case UnitType.Area:
                return Area.SquareMicroMeters(value).AsUnitValue();
            case UnitType.Volume:
                return Volume.CubicMicroMeters(value).AsUnitValue();
            default:
                throw new NotImplementedException("Unknown Unit Type: " + type.ToString());
        }
    }

    /// <summary>
    /// NumericBaseValue is scaled by 1e6, 1e12 or 1e18 to give the micrometre-based values that
    /// AsUnitValue reads, so Length.Micrometers(3) converts back to Diameter 3.
    /// </summary>
    public static UnitSetting AsUnitSetting(this UnitValue value)
    {
        if (value.MeasureInfo == KnownMeasureInfos.Length)
            return new UnitSetting
            {
                Type = UnitType.Diameter,
                Value = value.NumericBaseValue * 1.0e6
            };
        else if (value.MeasureInfo == KnownMeasureInfos.Area)
            return new UnitSetting
            {
                Type = UnitType.Area,
                Value = value.NumericBaseValue * 1.0e12
            };
        else if (value.MeasureInfo == KnownMeasureInfos.Volume)
            return new UnitSetting
            {
                Type = UnitType.Volume,
                Value = value.NumericBaseValue * 1.0e18
            };
        else
            throw new NotImplementedException("Unknown Unit Type: " + value.MeasureInfo.Name);
    }

    /// <summary>
    /// The measure of minValue alone selects the type and the factor, and maxValue is scaled by
    /// that same factor.
    /// </summary>
    public static UnitRangeSetting AsUnitRangeSetting(this UnitValue minValue, UnitValue maxValue)
    {
        if (minValue.MeasureInfo == KnownMeasureInfos.Length)
            return new UnitRangeSetting
            {
                Type = UnitType.Diameter,
                LowerValue = minValue.NumericBaseValue * 1.0e6,
                UpperValue = maxValue.NumericBaseValue * 1.0e6,
            };
        else if (minValue.MeasureInfo == KnownMeasureInfos.Area)
            return new UnitRangeSetting
            {
                Type = UnitType.Area,
                LowerValue = minValue.NumericBaseValue * 1.0e12,
                UpperValue = maxValue.NumericBaseValue * 1.0e12,
            };
        else if (minValue.MeasureInfo == KnownMeasureInfos.Volume)
            return new UnitRangeSetting
            {
                Type = UnitType.Volume,
                LowerValue = minValue.NumericBaseValue * 1.0e18,
                UpperValue = maxValue.NumericBaseValue * 1.0e18,
            };
        else
            throw new NotImplementedException("Unknown Unit Type: " + minValue.MeasureInfo.Name);
    }

    public static double GetDiameter(this UnitSetting setting) => GetDiameter(setting.Type, setting.Value);

    /// <summary>
    /// Area is read as a circle, d = sqrt(4A/π), and volume as a sphere, d = cbrt(6V/π); for
    /// example, area π gives 2 and volume 4π/3 gives 2. Negative inputs give NaN from Math.Sqrt and
    /// Math.Pow.
    /// </summary>
    public static double GetDiameter(UnitType type, double value)
    {
        switch (type)
        {
            case UnitType.Diameter:
                return value;
            case UnitType.Area:
                return Math.Sqrt(value * 4 / Math.PI);
            case UnitType.Volume:
                return Math.Pow(value * 6 / Math.PI, 1.0 / 3.0);
            default:
                throw new NotImplementedException("Unknown Unit Type: " + type.ToString());
        }
    }

    public static double GetArea(this UnitSetting setting) => GetArea(setting.Type, setting.Value);

    /// <summary>
    /// Input that is not an area is first turned into a diameter and then into the circle area, so
    /// volume 4π/3 gives π.
    /// </summary>
    public static double GetArea(UnitType type, double value)
    {
        if (type == UnitType.Area) return value;
        var diameter = GetDiameter(type, value);
        return Math.PI * diameter * diameter / 4;
    }

    public static double GetVolume(this UnitSetting setting) => GetVolume(setting.Type, setting.Value);

    /// <summary>
    /// Input that is not a volume goes through the diameter to the sphere volume, so area π gives
    /// 4π/3, about 4.19.
    /// </summary>
    public static double GetVolume(UnitType type, double value)
    {
        if (type == UnitType.Volume) return value;
        var diameter = GetDiameter(type, value);
        return Math.PI * diameter * diameter * diameter / 6;
    }

    /// <summary>
    /// Returns a new setting and leaves the input untouched; converting to the same type returns
    /// the same value.
    /// </summary>
    public static UnitSetting ToType(this UnitSetting setting, UnitType type)
    {
        switch (type)
        {
            case UnitType.Diameter:
                return new UnitSetting
                {
                    Type = UnitType.Diameter,
                    Value = GetDiameter(setting)
                };
            case UnitType.Area:
                return new UnitSetting
                {
                    Type = UnitType.Area,
                    Value = GetArea(setting)
                };
            case UnitType.Volume:
                return new UnitSetting
                {
                    Type = UnitType.Volume,
                    Value = GetVolume(setting)
                };
            default:
                throw new NotImplementedException("Unknown Unit Type: " + type.ToString());
        }
    }

    /// <summary>
    /// Converts each bound separately; since every conversion grows with its input, a non-negative
    /// lower bound stays at or below the upper one.
    /// </summary>
    public static UnitRangeSetting ToType(this UnitRangeSetting setting, UnitType type)
    {
        switch (type)
        {
            case UnitType.Diameter:
                return new UnitRangeSetting
                {
                    Type = UnitType.Diameter,
                    LowerValue = GetDiameter(setting.Type, setting.LowerValue),
                    UpperValue = GetDiameter(setting.Type, setting.UpperValue)
                };
            case UnitType.Area:
                return new UnitRangeSetting
                {
                    Type = UnitType.Area,
                    LowerValue = GetArea(setting.Type, setting.LowerValue),
                    UpperValue = GetArea(setting.Type, setting.UpperValue)
                };
            case UnitType.Volume:
                return new UnitRangeSetting
                {
                    Type = UnitType.Volume,
                    LowerValue = GetVolume(setting.Type, setting.LowerValue),
                    UpperValue = GetVolume(setting.Type, setting.UpperValue)
                };
            default:
                throw new NotImplementedException("Unknown Unit Type: " + type.ToString());
        }
    }
}

/// <summary>
/// A mutable pair of a size value and the type it is measured as.
/// </summary>
public class UnitSetting
{
    /// <summary>
    /// Compares with null handling and exact values: two nulls are equal, and equivalent sizes of
    /// different types, such as diameter 2 and area π, are unequal. A NaN value is unequal even to
    /// itself.
    /// </summary>
    public static bool Equals(UnitSetting setting1, UnitSetting setting2)
    {
        if (setting1 is null)
            return setting2 is null;
        else if (setting2 is null)
            return false;
        if (setting1.Type != setting2.Type)
            return false;
        if (setting1.Value != setting2.Value)
            return false;
        return true;
    }

    public double Value;

    public UnitType Type;

}

/// <summary>
/// Lower and upper size bounds that share one type and are fixed after initialisation.
/// </summary>
public class UnitRangeSetting
{
    /// <summary>
    /// Follows the same rules as UnitSetting.Equals, with both bounds compared exactly.
    /// </summary>
    public static bool Equals(UnitRangeSetting setting1, UnitRangeSetting setting2)
    {
        if (setting1 is null)
            return setting2 is null;
        else if (setting2 is null)
            return false;
        if (setting1.Type != setting2.Type)
            return false;
        if (setting1.LowerValue != setting2.LowerValue)
            return false;
        if (setting1.UpperValue != setting2.UpperValue)
            return false;
        return true;
    }

    public double LowerValue { get; init; }

    public double UpperValue { get; init; }

    public UnitType Type { get; init; }
}
