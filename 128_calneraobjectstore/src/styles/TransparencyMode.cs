namespace calnera.objectstore.styles;

/// <summary>
/// Rendering method for transparent objects.
/// </summary>
public enum TransparencyMode
{
    Simple,
    Glass
}
