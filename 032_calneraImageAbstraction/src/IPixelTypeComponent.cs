using System.Collections.Generic;

namespace calnera.ImageAbstraction;

/// <summary>
/// Pixel compoents are used by Pixel Types to describe the individual components of a compound pixel type.
/// Mono color pixel types only have a Value or None Component.
/// Compound pixel types consist of one or many pixel type components.
/// Color types consist of 3 RGB components (plus A).
/// Complex pixel types consist of 2 components (Real and Imaginary).
///
/// If components for a compound pixel type are just a conceptual reminder how many components a compound pixel has. They can be used for an easy export for the
/// pixel components.
/// If the components are of type IPixelTypeComponent a deeper dependency exists between the pixel type and the given component. The number of
/// components and the type of the components must fit the number of value in the pixel type structure.
/// </summary>
public interface IPixelTypeComponent
{
    string Name { get; }
    string ShortName { get; } // e.g. R, RI, G, B, V, A

    ColorGradient Gradient { get; }

    bool IsHue { get; }
    bool IsSaturation { get; }
    bool IsIntensity { get; }
}

/// <summary>
/// Record equality compares name, short name, gradient and flags. The static instances are the
/// canonical set that AllComponents and FromString rely on.
/// </summary>
public record PixelTypeComponent : IPixelTypeComponent
{
    private static readonly ColorGradient BlackGrayGradient = new ColorGradient
        {ControlPoints = [new GradientPoint(System.Drawing.Color.Black, 0.0f), new GradientPoint(System.Drawing.Color.Gray, 1.0f)]};

    private static readonly ColorGradient GrayWhiteGradient = new ColorGradient
        {ControlPoints = [new GradientPoint(System.Drawing.Color.Gray, 0.0f), new GradientPoint(System.Drawing.Color.White, 1.0f)]};

    private static readonly ColorGradient BlackWhiteGradient = new ColorGradient
        { ControlPoints = [new GradientPoint(System.Drawing.Color.Black, 0.0f), new GradientPoint(System.Drawing.Color.White, 1.0f)] };

    // R, G, B and Hue: gradients from black to color (from 0 to fully opaque (Alpha=255))
    private static readonly ColorGradient RedGradient = new ColorGradient
        { ControlPoints = [new GradientPoint(System.Drawing.Color.Black, 0), new GradientPoint(System.Drawing.Color.Red, 1)] };

    private static readonly ColorGradient GreenGradient = new ColorGradient
        { ControlPoints = [new GradientPoint(System.Drawing.Color.Black, 0), new GradientPoint(System.Drawing.Color.Green, 1)] };

    private static readonly ColorGradient BlueGradient = new ColorGradient
        { ControlPoints = [new GradientPoint(System.Drawing.Color.Black, 0), new GradientPoint(System.Drawing.Color.Blue, 1)] };

    /// <summary>
    /// Hue wraps around, so both ends of the gradient are red. Stops are every 1/6: red, yellow,
    /// green, cyan, blue, magenta, red.
    /// </summary>
    private static readonly ColorGradient HueGradient = new ColorGradient
    {
        ControlPoints =
        [
            new GradientPoint(System.Drawing.Color.Red, 0),
            new GradientPoint(System.Drawing.Color.Yellow, 1.0f / 6),
            new GradientPoint(System.Drawing.Color.FromArgb(255, 0, 255, 0), 1.0f / 3),
            new GradientPoint(System.Drawing.Color.Cyan, 1.0f / 2),
            new GradientPoint(System.Drawing.Color.Blue, 2.0f / 3),
            new GradientPoint(System.Drawing.Color.FromArgb(255, 255, 0, 255), 5.0f / 6),
            new GradientPoint(System.Drawing.Color.Red, 1), // back to red https://en.wikipedia.org/wiki/HSL_and_HSV
        ]
    };

    public static readonly PixelTypeComponent None = new PixelTypeComponent(nameof(None), nameof(None), BlackGrayGradient);

    public static readonly PixelTypeComponent Value =
        new PixelTypeComponent(nameof(Value), "V", BlackGrayGradient); // technically these are all 'Value' components, but the ShortName 'V' makes it differently and clear.

    /// <summary>
    /// The short name "I" belongs to Imaginary. Intensity uses "Int" so that FromString stays
    /// unambiguous.
    /// </summary>
    public static readonly PixelTypeComponent Imaginary = new PixelTypeComponent(nameof(Imaginary), "I", BlackGrayGradient);

    public static readonly PixelTypeComponent R = new PixelTypeComponent("Red", "R", RedGradient);
    public static readonly PixelTypeComponent G = new PixelTypeComponent("Green", "G", GreenGradient);
    public static readonly PixelTypeComponent B = new PixelTypeComponent("Blue", "B", BlueGradient);
    public static readonly PixelTypeComponent A = new PixelTypeComponent("Alpha", "A", BlackGrayGradient); // usually 'A'lpha, sometimes Opacity

    public static readonly PixelTypeComponent RImaginary = new PixelTypeComponent("Red Imaginary", "RI", RedGradient);
    public static readonly PixelTypeComponent GImaginary = new PixelTypeComponent("Green Imaginary", "GI", GreenGradient);
    public static readonly PixelTypeComponent BImaginary = new PixelTypeComponent("Blue Imaginary", "BI", BlueGradient);
    
    // Hue: the gradient runs from 0 to 1; e.g. 0.0 = red, 0.333 = green, 0.667 = blue, 1.0 = red
    public static readonly PixelTypeComponent H = new PixelTypeComponent("Hue", "H", HueGradient) { IsHue = true };
    // Saturation: from gray to max color
    public static readonly PixelTypeComponent S = new PixelTypeComponent("Saturation", "S", GrayWhiteGradient) { IsSaturation = true };
    // Intensity
    public static readonly PixelTypeComponent I = new PixelTypeComponent("Intensity", "Int", BlackWhiteGradient) { IsIntensity = true };

    public static readonly PixelTypeComponent HImaginary = new PixelTypeComponent("Hue Imaginary", "HI", HueGradient) { IsHue = true };
    public static readonly PixelTypeComponent SImaginary = new PixelTypeComponent("Saturation Imaginary", "SI", GrayWhiteGradient) { IsSaturation = true };
    public static readonly PixelTypeComponent IImaginary = new PixelTypeComponent("Intensity Imaginary", "IntI", BlackWhiteGradient) { IsIntensity = true };

    /// <summary>
    /// Lookup table for PixelTypeComponentSerializer.FromString, which matches on ShortName. A
    /// component left out here cannot be parsed back from its short name.
    /// </summary>
    public static ISet<IPixelTypeComponent> AllComponents { get; } =
        new HashSet<IPixelTypeComponent>
        {
            PixelTypeComponent.None, 
            PixelTypeComponent.Value,
            PixelTypeComponent.Imaginary,
            PixelTypeComponent.R,
            PixelTypeComponent.G,
            PixelTypeComponent.B,
            PixelTypeComponent.A, // or Opacity

            PixelTypeComponent.RImaginary,
            PixelTypeComponent.GImaginary,
            PixelTypeComponent.BImaginary,

            PixelTypeComponent.H, // Hue
            PixelTypeComponent.S, // Saturation
            PixelTypeComponent.I, // Intensity

            PixelTypeComponent.HImaginary,
            PixelTypeComponent.SImaginary,
            PixelTypeComponent.IImaginary,
        };

    /// <summary>
    /// This maps each BGR component, and its imaginary counterpart, to the HSI component at the
    /// same position: B to H, G to S, R to I.
    /// </summary>
    public static readonly IDictionary<IPixelTypeComponent, IPixelTypeComponent> BGRToHSI =
        new Dictionary<IPixelTypeComponent, IPixelTypeComponent> { { PixelTypeComponent.B, PixelTypeComponent.H }, { PixelTypeComponent.G, PixelTypeComponent.S }, { PixelTypeComponent.R, PixelTypeComponent.I },
            { PixelTypeComponent.BImaginary, PixelTypeComponent.HImaginary }, { PixelTypeComponent.GImaginary, PixelTypeComponent.SImaginary }, { PixelTypeComponent.RImaginary, PixelTypeComponent.IImaginary }
        };

    private readonly string name;
    private readonly string shortName;
    private readonly ColorGradient gradient;

    protected PixelTypeComponent(string name, string shortName, ColorGradient gradient)
    {
        this.name = name;
        this.shortName = shortName;
        this.gradient = gradient;
    }

    public string Name => name;
    public string ShortName => shortName;
    public ColorGradient Gradient => gradient;

    public bool IsHue { get; init; }
    public bool IsSaturation { get; init; }
    public bool IsIntensity { get; init; }
}

public static class PixelTypeComponentExtensions
{
    /// <summary>
    /// A null component counts as Value, so callers may pass null for single-channel pixel types.
    /// </summary>
    public static bool IsValue(this IPixelTypeComponent component) => component == null || component == PixelTypeComponent.Value;
}
