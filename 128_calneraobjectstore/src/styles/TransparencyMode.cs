namespace calnera.objectstore.styles;

/// <summary>
/// Rendering method for transparent objects.
/// </summary>
public enum TransparencyMode
{
    Simple,
    Glass,
    Off = 2, Constant = Off // no transparency: the 4D viewer's (144) default and constant mode
}
