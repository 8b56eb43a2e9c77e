using System.Drawing;
using calnera;
using calnera.browser.legends;
using calnera.units;
using Xunit;

namespace Eve.Tests
{
    public class LegendTests
    {
        [Fact]
        public void TimeLegendIsDrawnAsTheTrackGradientOverAThirdOfTheViewWidth()
        {
            var legend = Assert.IsAssignableFrom<GradientLegend>(BrowserUI.LegendsManager.TrackLegend);
            Assert.Equal(LegendValueType.Time, legend.CurrentValueType);
            legend.MinValue = new UnitValue(1, KnownMeasureInfos.Unitless);
            legend.MaxValue = new UnitValue(10, KnownMeasureInfos.Unitless);
            legend.CurrentValue = new UnitValue(4, KnownMeasureInfos.Unitless);
            legend.SetSizeViaWidth(900);

            using (Bitmap bitmap = legend.CreateBitmap())
            {
                // A 300 pixel bar with a 4 pixel margin: early time points blue, late ones red.
                Assert.Equal(308, bitmap.Width);
                Color early = bitmap.GetPixel(5, 10), late = bitmap.GetPixel(302, 10);
                Assert.True(early.B > 200 && early.R < 50, early.ToString());
                Assert.True(late.R > 200 && late.B < 50, late.ToString());
            }
        }
    }
}
