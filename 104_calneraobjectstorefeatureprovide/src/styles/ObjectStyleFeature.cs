/*
 * Turns an object style into displayable values: color, 2D and 3D opacity and display mode, 3D
 * material, and the style's JSON. With effective false, a value is shown only when the style's
 * JSON sets the matching property. Otherwise it is a placeholder: "Indexed" for color, NaN for
 * opacity and null for text. With effective true, the style's resolved values are always used. For
 * specific colors it also stores a packed HSV integer.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using calnera.objectstore.Styles;
using calnera.objectstore.vision;

namespace calnera.objectstore.featureprovider.styles;

[GenerateIndexAccessor]
public partial record ObjectStyleFeature : IFeature
{
    [UnitlessFeatureMember("Color", 0, ValueDataType.Color)]
    public string Color { get; }

    [UnitlessFeatureMember("Opacity 2D", 1, ValueDataType.Double)]
    public double Opacity2D { get; }

    [UnitlessFeatureMember("Display 2D", 2, ValueDataType.String)]
    public string? Display2D { get; }

    [UnitlessFeatureMember("Opacity 3D", 3, ValueDataType.Double)]
    public double Opacity3D { get; }

    [UnitlessFeatureMember("Display 3D", 4, ValueDataType.String)]
    public string? Display3D { get; }

    [UnitlessFeatureMember("Material 3D", 5, ValueDataType.String)]
    public string? Material3D { get; }

    [UnitlessFeatureMember("JSON", 6, ValueDataType.String)]
    public string? Json { get; }

    /// <summary>
    /// Holds alpha in the top byte, then hue, saturation and value, each scaled to 0-255. It is 0
    /// when the color kind is not Specific.
    /// </summary>
    internal int HSVColorValue { get; private set; }

    /// <summary>
    /// The JSON is parsed through ObjectStyle.SafeFromJson and then handled by the style-based
    /// constructor.
    /// </summary>
    public ObjectStyleFeature(string json, bool effective)
        : this(ObjectStyle.SafeFromJson(json), effective) { }

    public ObjectStyleFeature(ObjectStyle style, bool effective)
    {
        // The color property is looked up under the key "c". When it is unset and effective is
        // false, the color shows as the name of the Indexed kind.
        Color = (effective || ((JObjectBasedData)style).HasProperty("c")) ? style.Color.StringValue : StyleColorKind.Indexed.ToString();
        HSVColorValue = style.Color.Kind == StyleColorKind.Specific ? ColorToHSV(style.Color.ARGB) : 0;

        // NaN marks an opacity the style does not set itself.
        Opacity2D = (effective || ((JObjectBasedData)style).HasProperty("Opacity2D")) ? style.Opacity2D : double.NaN;
        Display2D = (effective || ((JObjectBasedData)style).HasProperty("Visualization2D")) ? ToString(style.Visualization2D, is2D: true) : null;

        Opacity3D = (effective || ((JObjectBasedData)style).HasProperty("Opacity3D")) ? style.Opacity3D : double.NaN;
        Display3D = (effective || ((JObjectBasedData)style).HasProperty("Visualization3D")) ? ToString(style.Visualization3D, is2D: false) : null;
        Material3D = (effective || ((JObjectBasedData)style).HasProperty("TransparencyMode3D")) ? ToString(style.TransparencyMode3D) : null;

        // The JSON is filled whatever the effective flag is.
        Json = ((JObjectBasedData)style).ToJson();
    }

    private static int ColorToHSV(int colorValue)
    {
        System.Drawing.Color clr = System.Drawing.Color.FromArgb(colorValue);
        int max = Math.Max(clr.R, Math.Max(clr.G, clr.B));
        int min = Math.Min(clr.R, Math.Min(clr.G, clr.B));
        byte alpha = clr.A;

        // GetHue returns 0-360 degrees, which is rescaled to 0-255. Pure green (hue 120) gives 85,
        // and pure red gives hue 0, saturation 255 and value 255.
        int hue = (int)(clr.GetHue() / 360.0 * 255);
        // The max==0 branch handles black, giving saturation 0 instead of dividing by zero.
        int saturation = (int)(255.0 * (max == 0 ? 0 : (1.0 - 1.0 * min / max)));
        int value = max;

        return alpha << 24 | hue << 16 | saturation << 8 | value;
    }

    private static string? ToString(ObjectVisualization objectVisualization, bool is2D)
    {
        // BoundingBox is shown as "Approximation", and Contour reads "Contour" in 2D and "Surface"
        // in 3D. Any other mode gives null.
        return objectVisualization switch
        {
            ObjectVisualization.Centroid => "Centroid",
            ObjectVisualization.BoundingBox => "Approximation",
            ObjectVisualization.Contour => is2D ? "Contour" : "Surface",
            _ => null,
        };
    }

    private static string? ToString(TransparencyMode transparencyMode3D)
    {
        // Blended is shown as "Standard", and other modes give null.
        return transparencyMode3D switch
        {
            TransparencyMode.Blended => "Standard",
            TransparencyMode.Glass => "Glass",
            _ => null,
        };
    }
}
