// The panel's resources (the original resource file is absent): a blank placeholder icon and blank
// (transparent) placeholder cursors, embedded beside this file.
using System.Drawing;
using System.IO;

namespace HistogramPanel.Properties
{
    internal static class Resources
    {
        private static byte[] Read(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("HistogramPanel.Properties." + name))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        internal static byte[] zoomInCursor => Read("zoomInCursor.cur");

        internal static byte[] zoomOutCursor => Read("zoomOutCursor.cur");

        internal static Bitmap histogram_icon => new Bitmap(new MemoryStream(Read("histogram_icon.png")));
    }
}
