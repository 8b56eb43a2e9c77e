namespace calnera.objectstore.styles;

/// <summary>
/// Undefined is zero so a default value means not set.
/// </summary>
public enum TraceLineWidth
{
    Undefined = 0,
    Fine = 1,
    Normal = 2,
    Wide = 3,
    Small = Fine, Medium = Normal, Large = Wide, // the object settings palette's three trace widths (index 0..2)
    Thin = Fine, Thick = Wide // the trace tool preview's width factors (1, 1.5, 2)
}
