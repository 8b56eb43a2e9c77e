using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser.preferences;
using calnera.browser.scalebar;
using Xunit;

namespace Controls.Tests
{
    public class ScalebarTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "scalebar-tests-" + Guid.NewGuid() + ".xml");

        public ScalebarTests()
        {
            Browser.PreferencesService = new FilePreferencesService(m_preferencesFile);
        }

        public void Dispose() => File.Delete(m_preferencesFile);

        private static int LongestRun(Bitmap bitmap, int y, Color color)
        {
            int best = 0, run = 0;
            for (int x = 0; x < bitmap.Width; x++)
            {
                run = bitmap.GetPixel(x, y).ToArgb() == color.ToArgb() ? run + 1 : 0;
                best = Math.Max(best, run);
            }
            return best;
        }

        [Fact]
        public void DynamicBarIsRoundedUpAndPlacedBottomRight_HiddenWhenTooWide()
        {
            using var scalebar = new Scalebar { ScalebarHUDExtent = new Size(800, 600) };

            // 50 screen pixels of 0.37 µm are 18.5 µm, rounded up to 20 µm: 55 pixels (less the border inset).
            scalebar.Draw(0.37, 800);
            Bitmap bar = scalebar.ScalebarFigure;
            Assert.Equal(53, LongestRun(bar, bar.Height - 5, Color.White));
            Assert.Equal(new Point(800 - 10 - bar.Width, 600 - 10 - bar.Height), scalebar.GetHUDPosition());

            scalebar.ScalebarHUDExtent = new Size(60, 600);
            scalebar.Draw(0.37, 60);
            Assert.Equal(new Size(1, 1), scalebar.ScalebarFigure.Size);
        }
    }
}
