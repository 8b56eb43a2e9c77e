using System;
using System.Drawing;
using calnera.analysis.core;
using calnera.analysisui.settings;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The colour icons the analysis UI shows beside object inputs and outputs.
    /// </summary>
    public class ObjectColorIconTests
    {
        [Fact]
        public void CustomColorIsFilledAndFramedInGrey()
        {
            using (var image = (Bitmap)ColorMode.CUSTOM.GetObjectColorImage(Color.Red))
            {
                Assert.Equal(new Size(16, 16), image.Size);
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(7, 7).ToArgb());
                Assert.Equal(Color.FromArgb(66, 66, 66).ToArgb(), image.GetPixel(0, 0).ToArgb());
            }
            // A mode the icons don't know is an error, not a blank icon.
            Assert.Throws<NotImplementedException>(() => ((ColorMode)99).GetObjectColorImage(Color.Red));
        }
    }
}
