/*
 * Enumerations for how the scattergram is edited and where save-as output goes.
 */
namespace Colocalization.palette
{
    internal enum ScattergramEditModes
    {
        Threshold,
        Rectangle,
        Polygon
    }

    public enum SaveAsScopeDialogOption
    {
        Undefined,
        NewChannels,
        NewFile,
        NewScope,
        ExistingScope
    }

}
