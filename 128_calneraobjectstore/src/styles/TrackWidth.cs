namespace calnera.objectstore.styles;

/// <summary>
/// Undefined is zero so a default value means not set.
/// </summary>
public enum TrackWidth
{
    Undefined = 0,
    Fine = 1,
    Normal = 2,
    Wide = 3
}
