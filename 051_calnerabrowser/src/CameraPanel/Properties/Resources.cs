// The panel's resources (the original resource file is absent): a blank placeholder icon embedded
// beside this file.
using System.Drawing;

namespace calnera.browser.CameraPanel.Properties
{
    internal static class Resources
    {
        internal static Bitmap view_control_color_16 =>
            new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("calnera.browser.CameraPanel.Properties.view_control_color_16.png"));
    }
}
