/*
 * Declares enumerations for the three axes, the three dimensions and three camera-panel
 * interaction modes.
 */
namespace calnera.browser.CameraPanel
{
    public enum Axis
    {
        X,
        Y,
        Z
    }

    public enum Dimension
    {
        X,
        Y,
        Z
    }

    public enum InteractionMode
    {
        ModelRotation,
        CameraOrientation,
        CameraPosition
    }
}
