using calnera.units.dimensions;

namespace calnera.units;

/// <summary>
/// The measure of a value whose dimensions come out of a calculation (a product, a ratio, a
/// math feature): the known measure of those dimensions where there is one, else a measure in
/// base units of its own, as m²/s.
/// </summary>
public static class DynamicMeasureInfo
{
    public static MeasureInfo Create(Dimensions dimensions)
    {
        var known = KnownMeasureInfos.Find(dimensions);
        if (known != null)
            return known;

        string symbol = Symbol(dimensions);
        return new MeasureInfo(symbol, new[] { new UnitItem(symbol, symbol, 1) }, 0, 0, dimensions);
    }

    private static string Symbol(Dimensions dimensions)
    {
        string numerator = Part("m", dimensions.Length > 0 ? dimensions.Length : 0) + Part("s", dimensions.Time > 0 ? dimensions.Time : 0);
        string denominator = Part("m", dimensions.Length < 0 ? -dimensions.Length : 0) + Part("s", dimensions.Time < 0 ? -dimensions.Time : 0);
        if (numerator.Length == 0)
            numerator = "1";
        return denominator.Length == 0 ? numerator : numerator + "/" + denominator;
    }

    private static string Part(string unit, int exponent)
    {
        switch (exponent)
        {
            case 0: return "";
            case 1: return unit;
            case 2: return unit + "²";
            case 3: return unit + "³";
            default: return unit + "^" + exponent;
        }
    }
}
