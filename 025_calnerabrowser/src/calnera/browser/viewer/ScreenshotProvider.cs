using System.Drawing;

namespace calnera.browser
{
    /// <summary>
    /// A viewer control that can give a picture of what it shows.
    /// </summary>
    public interface ScreenshotProvider
    {
        Bitmap getScreenshot();
    }
}
