namespace calnera.objectstore.styles;

/// <summary>
/// Undefined is zero so a default value means not set.
/// </summary>
public enum TrackWidth
{
    Undefined = 0,
    Fine = 1,
    Normal = 2,
    Wide = 3,
    Small = Fine, Medium = Normal, Large = Wide // the object settings palette's three track widths (index 0..2)
}
