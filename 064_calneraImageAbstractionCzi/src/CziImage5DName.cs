using System;
using System.Text;
using System.Text.RegularExpressions;

namespace calnera.ImageAbstraction.Czi;

/// <summary>
/// The name of a CZI image: the letter of each dimension beyond X, Y, C, Z, T and M followed by its
/// index, for example "S2" or "S0H1"; the scene always appears, the others only when not 0.
/// </summary>
public static class CziImage5DName
{
    private static readonly Regex NamePattern = new Regex(@"^(?:([RSHIVB])(\d+))+$", RegexOptions.CultureInvariant);

    public static string ComputeName(Image5dDimensions dimensions)
    {
        var name = new StringBuilder();
        if (dimensions.Rotation != 0) name.Append('R').Append(dimensions.Rotation);
        name.Append('S').Append(dimensions.Scene);
        if (dimensions.Phase != 0) name.Append('H').Append(dimensions.Phase);
        if (dimensions.Illumination != 0) name.Append('I').Append(dimensions.Illumination);
        if (dimensions.View != 0) name.Append('V').Append(dimensions.View);
        if (dimensions.Block != 0) name.Append('B').Append(dimensions.Block);
        return name.ToString();
    }

    /// <summary>
    /// Reads a name written by ComputeName; throws FormatException for any other text or a
    /// dimension given twice.
    /// </summary>
    public static Image5dDimensions ParseName(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        var match = NamePattern.Match(name);
        if (!match.Success)
        {
            throw new FormatException($"'{name}' is not a CZI image name.");
        }

        int r = 0, s = 0, h = 0, i = 0, v = 0, b = 0;
        string seen = "";
        for (int k = 0; k < match.Groups[1].Captures.Count; k++)
        {
            char dimension = match.Groups[1].Captures[k].Value[0];
            if (seen.IndexOf(dimension) >= 0)
            {
                throw new FormatException($"'{name}' names the dimension {dimension} twice.");
            }
            seen += dimension;
            int index = int.Parse(match.Groups[2].Captures[k].Value, System.Globalization.CultureInfo.InvariantCulture);
            switch (dimension)
            {
                case 'R': r = index; break;
                case 'S': s = index; break;
                case 'H': h = index; break;
                case 'I': i = index; break;
                case 'V': v = index; break;
                default: b = index; break;
            }
        }

        return new Image5dDimensions(r, s, h, i, v, b);
    }
}
