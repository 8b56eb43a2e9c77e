using calnera.ImageAbstraction;
using Xunit;

namespace Image.Tests
{
    public class PixelTypeTests
    {
        [Fact]
        public void BgrToHsi_PutsHueSaturationIntensityAtTheBlueGreenRedPositions()
        {
            var info = (IBGRPixelTypeInformation)PixelType.Bgr24.Info();
            var pixels = new[] { new BGR24Pixel { R = 255 }, new BGR24Pixel { G = 255 }, new BGR24Pixel(90) };

            info.BGRtoHSI(pixels, pixels);

            // red: hue 0, full saturation, a third of the intensity; green: hue 120 degrees; gray: no saturation
            Assert.Equal(new BGR24Pixel { B = 0, G = 255, R = 85 }, pixels[0]);
            Assert.Equal(new BGR24Pixel { B = 85, G = 255, R = 85 }, pixels[1]);
            Assert.Equal(new BGR24Pixel { B = 0, G = 0, R = 90 }, pixels[2]);
        }

        [Fact]
        public void CompoundComponents_AreExtractedAndFoundByShortName()
        {
            var info = (ICompoundPixelTypeInformation)PixelType.Bgr48.Info();
            var pixels = new[] { new BGR48Pixel { B = 1, G = 2, R = 3 }, new BGR48Pixel { B = 4, G = 5, R = 6 } };

            Assert.Equal(new ushort[] { 2, 5 }, (ushort[])info.ExtractComponent(pixels, PixelTypeComponentSerializer.FromString("G")));
            Assert.Null(PixelTypeComponentSerializer.FromString("X"));
            Assert.True(PixelTypeComponent.Value.IsValue());
            Assert.Equal(PixelType.Invalid, ((PixelType)42).Info().PixelType);
        }
    }
}
