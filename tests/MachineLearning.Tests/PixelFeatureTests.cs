using System;
using calnera.analysis.classifier;
using calnera.ImageAbstraction;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The pixel classifier's feature stage: features from the registry computed on an image
    /// through the VIGRA path (calnera.ml_vigra).
    /// </summary>
    public class PixelFeatureTests
    {
        private static ImageBuffer StepEdge(int width, int height)
        {
            var image = ImageBuffer.CreateManaged(PixelType.Float32, width, height);
            var data = (float[])image.Data;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    data[y * width + x] = x < width / 2 ? 0f : 100f;
            return image;
        }

        [Fact]
        public void GradientMagnitudePeaksAtTheEdgeAndSmoothingKeepsFlatAreas()
        {
            using var image = StepEdge(32, 24);

            var gradient = ClassifierRegistry.Instance.GetClassifierFeatureDescriptor("calnera.analysis.classifier.GaussianGradientMagnitude").CreateInstance(1.0, false);
            using var gradientBuffer = ImageBuffer.CreateManaged(PixelType.Float32, 32, 24, 1, gradient.SampleCount);
            gradient.Compute(image, gradientBuffer);
            var g = (float[])gradientBuffer.Data;
            int row = 12 * 32;
            Assert.True(g[row + 15] > 30f, "edge response " + g[row + 15]);
            Assert.True(g[row + 3] < 0.5f && g[row + 28] < 0.5f);

            var smoothing = ClassifierRegistry.Instance.GetClassifierFeatureDescriptor("calnera.analysis.classifier.GaussianSmoothing").CreateInstance(2.0, false);
            using var smoothBuffer = ImageBuffer.CreateManaged(PixelType.Float32, 32, 24, 1, 1);
            smoothing.Compute(image, smoothBuffer);
            var s = (float[])smoothBuffer.Data;
            Assert.Equal(0f, s[row + 2], 3);
            Assert.Equal(100f, s[row + 29], 3);
            Assert.InRange(s[row + 15], 20f, 60f);
        }

        [Fact]
        public void ImageSmallerThanTheFeatureSupportIsRefused()
        {
            var feature = ClassifierRegistry.Instance.GetClassifierFeatureDescriptor("calnera.analysis.classifier.GaussianSmoothing").CreateInstance(3.0, false);
            using var image = StepEdge(8, 8);
            using var features = ImageBuffer.CreateManaged(PixelType.Float32, 8, 8, 1, 1);
            Assert.Throws<ArgumentException>(() => feature.Compute(image, features));
        }

        [Fact]
        public void AssignedFeatureSetKeepsTheIplAndIlastikFlags()
        {
            var descriptor = ClassifierRegistry.Instance.GetClassifierFeatureDescriptor("calnera.analysis.classifier.GaussianSmoothing");
            var source = new FeatureSet(1);
            var withoutIpl = descriptor.CreateInstance(1.0, false);
            withoutIpl.AllowIPLCalculations = false;
            source.Add(withoutIpl);
            var ilastik = descriptor.CreateInstance(2.0, false);
            ilastik.IsIlastikFeature = true;
            source.Add(ilastik);

            var assigned = new FeatureSet(1);
            assigned.Assign(source);
            Assert.False(assigned[0].AllowIPLCalculations);
            Assert.True(assigned[1].IsIlastikFeature);
        }

        [Fact]
        public void MaxPixelToScaleGivesBackTheScaleOfScaleToMaxPixel()
        {
            // Scale 4 reaches ceil(4.75 * 4) + 1 = 20 pixels.
            Assert.Equal(20, ClassifierFeature.ScaleToMaxPixel(4.0));
            Assert.Equal(4.0, ClassifierFeature.MaxPixelToScale(20));
        }
    }
}
