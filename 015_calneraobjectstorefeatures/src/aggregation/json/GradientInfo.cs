/*
 * Holds a named color gradient in JSON form, with colors stored as "#RRGGBB" strings, and converts
 * it to and from the image library's ColorGradient. FromColorGradient formats each control point's
 * color as hex, and AsColorGradient parses the strings back, so a round trip keeps red, green and
 * blue but drops alpha. Equality and hashing cover the id, the name and the point array element by
 * element, so separately loaded copies compare equal.
 */
namespace calnera.objectstore.features.aggregation.json;

using calnera.ImageAbstraction;
using Newtonsoft.Json;

using System.Drawing;
using System.Globalization;

public class GradientInfo : IEquatable<GradientInfo>
{
    public string Id { get; set; }
    public string Name { get; set; }
    public GradientPoint[] Points { get; set; }

    /// <summary>
    /// Returns null for a missing or empty point list, so callers get no gradient rather than one
    /// without control points.
    /// </summary>
    public ColorGradient? AsColorGradient()
    {
        if (Points == null || Points.Length == 0)
        {
            return null;
        }

        return new ColorGradient
        {
            ControlPoints = Points.Select(ConvertGradientPoint).ToArray(),
        };
    }

    public static GradientInfo FromColorGradient(string id, string name, ColorGradient gradient)
    {
        return new GradientInfo
        {
            Id = id,
            Name = name,
            Points = gradient.ControlPoints.Select(x => new GradientPoint
            {
                Position = x.Position,
                Color = GetColorAsString(x.Color),
            })
                .ToArray(),
        };
    }

    /// <summary>
    /// Returns hexadecimal #RRGGBB representation of the specified <see cref="Color"/>
    /// </summary>
    /// <param name="color">The color</param>
    /// <returns>Hex string</returns>
    public static string GetColorAsString(Color color)
    {
        // Each RGB channel is written as two uppercase hex digits. For example, R=255, G=8, B=0
        // gives "#FF0800", and the alpha channel is not written.
        return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
    }

    /// <summary>
    /// Parses a hexadecimal color string in the format "#RRGGBB" and converts it to a <see cref="Color"/> instance.
    /// </summary>
    /// <param name="colorString">The color in hex ("#RRGGBB").</param>
    /// <param name="color">Color instance, or <see cref="Color.Empty"/> if the string is not a valid color.</param>
    /// <returns>True if the string is a valid hex color, false otherwise.</returns>
    public static bool TryParseColorFromString(string colorString, out Color color)
    {
        color = Color.Empty;
        // Anything other than exactly '#' followed by six characters is rejected before parsing,
        // so a short form like "#FFF" fails.
        if (colorString != null && colorString.StartsWith('#') && colorString.Length == 7)
        {
            const NumberStyles hexNumber = NumberStyles.HexNumber;
            var invariantCulture = CultureInfo.InvariantCulture;

            // Each channel is parsed from a two-character slice, so "#1A2B3C" gives red 26, green
            // 43 and blue 60. A non-hex pair stops the chain and returns false with color still
            // Empty.
            if (byte.TryParse(colorString.AsSpan(1, 2), hexNumber, invariantCulture, out var red) &&
                byte.TryParse(colorString.AsSpan(3, 2), hexNumber, invariantCulture, out var green) &&
                byte.TryParse(colorString.AsSpan(5, 2), hexNumber, invariantCulture, out var blue))
            {
                // FromArgb with three arguments sets alpha to 255, so parsed colors are fully
                // opaque.
                color = Color.FromArgb(red, green, blue);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The return type is fully qualified because an unqualified GradientPoint here means the JSON
    /// struct below. A color string that fails to parse is not reported, and the point gets
    /// Color.Empty.
    /// </summary>
    private static calnera.ImageAbstraction.GradientPoint ConvertGradientPoint(GradientPoint point)
    {
        TryParseColorFromString(point.Color, out var color);

        return new calnera.ImageAbstraction.GradientPoint(color, point.Position);
    }

    // equals, gethashcode
    public static bool operator ==(GradientInfo? left, GradientInfo? right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        if (left is null || right is null)
        {
            return false;
        }

        return left.Equals(right);
    }

    public static bool operator !=(GradientInfo? left, GradientInfo? right)
    {
        return !(left == right);
    }

    public override bool Equals(object? obj)
    {
        return obj is GradientInfo other && Equals(other);
    }
    
    public override int GetHashCode()
    {
        // The point array is hashed only when non-null, because the helper below needs a non-null
        // array.
        return Points == null ? HashCode.Combine(Id, Name) : HashCode.Combine(Id, Name, GetHashCode(Points));
    }

    public bool Equals(GradientInfo? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other == null)
            return false;

        return Id == other.Id && Name == other.Name && PointsEqual(Points, other.Points);
    }

    private static bool PointsEqual(GradientPoint[]? points1, GradientPoint[]? points2)
    {
        if (ReferenceEquals(points1, points2))
        {
            return true;
        }
        if (points1 == null || points2 == null)
        {
            return false;
        }

        // Order matters, so the same points in a different order compare unequal.
        if (points1.Length != points2.Length)
        {
            return false;
        }

        for (var i = 0; i < points1.Length; i++)
        {
            if (!points1[i].Equals(points2[i]))
            {
                return false;
            }
        }
        return true;
    }

    private static int GetHashCode(GradientPoint[]? points)
    {
        var hashCode = new HashCode();
        // Adding points in order gives equal arrays equal hashes, consistent with PointsEqual.
        for (var i = 0; i < points.Length; i++)
            hashCode.Add(points[i]);

        return hashCode.ToHashCode();
    }
}

/// <summary>
/// Serialized under the short property names P and C, so JSON input must use those keys. Record
/// equality compares both position and color.
/// </summary>
public record struct GradientPoint : IEquatable<GradientPoint>
{
    public GradientPoint(float position, string color)
    {
        Position = position;
        Color = color;
    }

    [JsonProperty("P")]
    public float Position { get; set; }

    [JsonProperty("C")]
    public string Color { get; set; }
}
