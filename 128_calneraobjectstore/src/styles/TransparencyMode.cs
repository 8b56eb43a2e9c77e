namespace calnera.objectstore.styles;

/// <summary>
/// Rendering method for transparent objects.
/// </summary>
public enum TransparencyMode
{
    Simple,
    Glass,
    Off = 2, Constant = Off, // no transparency: the 4D viewer's (144) default and constant mode
    // The names the style dialogs (082) and the style feature (104) give the modes above: the dialog's
    // materials are Opaque and Blend, the preference page's Default and Glass; AlphaToCoverage is kept
    // apart but shown as Default.
    Default = Simple, Blend = Simple, Blended = Simple, Opaque = Off, AlphaToCoverage = 3
}
