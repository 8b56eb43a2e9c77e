using System;
using System.Globalization;

namespace Zenlelio.Micro.Data;

/// <summary>
/// Provides extension methods related to <see cref="UnitItem"/>.
/// </summary>
public static class UnitItemExtensions
{
    /// <summary>
    /// Gets a FormattedValue.
    /// </summary>
    /// <param name="unitItem">The UnitItem</param>
    /// <param name="targetUnit">Specify the target unit</param>
    /// <returns>A FormattedValue</returns>
    public static FormattedValue GetFormattedDistanceUnitItem(this UnitItem unitItem, string? targetUnit = default)
    {
        // Only null falls back to the suggested unit; an empty string is passed on unchanged.
        if (targetUnit == null)
        {
            targetUnit = unitItem.SuggestedUnitFormat;
        }

        var pair = unitItem.GetDistanceUnitAndFormat(targetUnit);
        var unit = pair.First;
        var format = pair.Second;
        // Unlike the photon metadata text, this output uses the current culture.
        return unitItem.GetFormattedValue(unit, format, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Gets the suggested Unit and Format for a UnitItem.
    /// </summary>
    /// <param name="unitItem">The UnitItem</param>
    public static Pair<string, string> GetSuggestedDistanceUnitAndFormat(this UnitItem unitItem)
        => unitItem.GetDistanceUnitAndFormat(unitItem.SuggestedUnitFormat);

    /// <summary>
    /// Gets the expected Unit and Format depending on the targetUnit, if given, or the default value.
    /// </summary>
    /// <param name="unitItem">the unitItem</param>
    /// <param name="targetUnit">the target unit</param>
    public static Pair<string, string> GetDistanceUnitAndFormat(this UnitItem unitItem, string targetUnit)
    {
        // initially set the target unit format to a format with 2 decimal places.
        var unitFormat = "N2";
        // - I.e. if the unit has a default unit format (e.g. meter is considered a default distance unit),
        // this default format is picked to provide a unified measurement.
        if (!string.IsNullOrEmpty(unitItem.DefaultUnitFormat))
        {
            // A default unit format overrides the target unit completely, so nm and pm are never
            // adapted in this case.
            return unitItem.GetDefaultUnitFormat(targetUnit);
        }
        // Only nanometer and picometer targets are adapted, using the measured size; every other
        // unit keeps N2.
        if (targetUnit == "nm" || targetUnit == "pm")
        {
            // - For units that are unavailable or less appropriate depending on the metric scale of the unit value,
            // this method adapts these units and also the number format to better handle the underlying value.
            (targetUnit, unitFormat) = unitItem.GetAdaptedUnitFormat(targetUnit);
        }
        return new Pair<string, string>(targetUnit, unitFormat);
    }

    /// <summary>
    /// Gets the suggested display unit with a given unit format.
    /// This returns again a micrometer measure if the suggested unit format was smaller than apprpriate for an image (i.e. picometer or nanometer).
    /// </summary>
    /// <param name="unitItem">the unit item</param>
    public static string GetSuggestedDistanceUnitWithMicronsAsMinimum(this UnitItem unitItem)
    {
        string sizeString = unitItem.SuggestedUnitFormat;

        // nm and pm are raised to µm; every other suggested unit, including null, is returned as
        // is.
        if (sizeString == "nm" || sizeString == "pm")
        {
            sizeString = "µm";
        }

        return sizeString;
    }

    #region private helper methods
    private static Pair<string, string> GetDefaultUnitFormat(this UnitItem unitItem, string targetUnit)
    {
        // initially set the target unit format to a format with 2 decimal places.
        string unitFormat = "N2";
        // Check if a conversion is required and calculate the fraction length for the result
        if (unitItem is DistanceUnitItem)
        {
            // The names are swapped: targetUnitFactor holds the factor of the default unit and
            // defaultUnitFactor holds the factor of the target unit.
            var targetUnitFactor = DistanceUnitItem.GetUnitFactor(unitItem.DefaultUnitFormat);
            var defaultUnitFactor = DistanceUnitItem.GetUnitFactor(targetUnit);

            // Check if a conversion is needed and check the fraction length of the target unit format
            if (targetUnitFactor > defaultUnitFactor)
            {
                // The digit count is log10 of the factor ratio, rounded by adding 0.5 and
                // truncating. For example, a ratio of 1000 gives 3, so the format is N3.
                int fracLength = (int)(Math.Log10(targetUnitFactor / defaultUnitFactor) + 0.5);
                unitFormat = $"N{fracLength}";
            }
        }

        // The returned unit is always the default unit, never the requested one.
        return new Pair<string, string>(unitItem.DefaultUnitFormat, unitFormat);
    }

    private static (string Unit, string Format) GetAdaptedUnitFormat(this UnitItem unitItem, string targetUnit)
    {
        // initially set the target unit format to a format with 2 decimal places.
        var unitFormat = "N2";

        // Items that are not distance items keep the requested unit with N2.
        if (unitItem is DistanceUnitItem distanceUnit)
        {
            (targetUnit, unitFormat) = distanceUnit.GetAdaptedDistanceUnitFormat(targetUnit);
        }

        return (targetUnit, unitFormat);
    }

    private static (string Unit, string Format) GetAdaptedDistanceUnitFormat(this DistanceUnitItem distanceUnitItem, string targetUnit)
    {
        var unitFormat = "N2";
        // The thresholds are checked from smallest to largest, so the first match wins. For
        // example, 0.0005 µm becomes nm with N2, and 0.005 µm becomes µm with N3.
        var distanceInMicroMeter = distanceUnitItem.TotalMicrometers;
        // For measures less than 0.000000001 µm, return them as meter using the general format with 3 significant digits.
        if (distanceInMicroMeter < 0.000000001)
        {
            // Below 1e-9 µm the value falls back to meters in the general format with 3
            // significant digits, so tiny values keep their significant digits.
            targetUnit = "m";
            unitFormat = "G3";
        }
        // For measures less than 0.000001 µm, return them as picometer with three decimal places.
        // For measures less than 0.00001 µm, return them as nanometer with three decimal places.
        // For measures less than 0.001 µm, return them as nanometer with two decimal places.
        // For measures less than 0.01 µm, return them as micrometer with three decimal places.
        // For all other measures, return them as micrometer with two decimal places.
        else if (distanceInMicroMeter < 0.000001)
        {
            targetUnit = "pm";
            unitFormat = "N3";
        }
        else if (distanceInMicroMeter < 0.00001)
        {
            targetUnit = "nm";
            unitFormat = "N3";
        }
        else if (distanceInMicroMeter < 0.001)
        {
            targetUnit = "nm";
        }
        else if (distanceInMicroMeter < 0.01)
        {
            targetUnit = "µm";
            unitFormat = "N3";
        }
        else
        {
            targetUnit = "µm";
        }

        return (targetUnit, unitFormat);
    }
    #endregion
}
