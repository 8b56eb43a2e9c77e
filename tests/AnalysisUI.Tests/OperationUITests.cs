using System;
using System.Drawing;
using System.Linq;
using System.Xml;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.generic.segmentation;
using calnera.analysis.ui.preview;
using calnera.browser;
using calnera.ImageAbstraction;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The operation editors' preview and tools: a preview layer drawn over the viewer, and the RGB
    /// threshold tool's menu entries writing thresholds to the operation.
    /// </summary>
    public class OperationUITests
    {
        private sealed class Descriptor : OperationDescriptor
        {
            public Descriptor(string id) : base(id)
            {
                m_name = id;
            }

            public override Operation CreateInstance() => new RGBThresholdSegmentationOperation(this);
        }

        /// <summary>The viewer as the preview sees it: one channel shown black to red, range 0 to 10.</summary>
        private sealed class RedChannelContext : IPreviewContext
        {
            public event EventHandler<ContextChangedEventArgs> ContextChanged { add { } remove { } }
            public Document Document => null;
            public IImage5D Scope => null;
            public Operation Operation => null;
            public ViewerContext Context => null;
            public Rectangle ViewerBounds => Rectangle.Empty;
            public int GetCorrespondingScopeChannel(InputId channel) => 0;
            public InputId[] GetVisibleChannels() => new[] { new InputId("c0") };
            public bool GetDataRange(InputId[] channels, out double minimum, out double maximum) { minimum = 0; maximum = 10; return true; }
            public bool GetHistogram(InputId[] channels, double minimum, double maximum, out ulong[] histogram) { histogram = null; return false; }
            public PixelType GetPixelType(InputId channel) => PixelType.UInt8;
            public string GetChannelName(InputId channel) => "Red";

            public ChannelSettings GetColorSettings(InputId channel)
            {
                var settings = new ChannelSettings { Gradient = new ColorGradient { ControlPoints = new[] { new GradientPoint(Color.Black, 0), new GradientPoint(Color.Red, 1) } } };
                settings.SetRange(0, 10);
                return settings;
            }
        }

        [Fact]
        public void PreviewLayerIsDrawnInTheChannelColourOverTheImage()
        {
            // A 2 x 2 preview plane: two pixels above the threshold, one at 0, one at half range.
            var data = new float[2, 2, 1];
            data[0, 0, 0] = 1;
            data[1, 0, 0] = 0;
            data[0, 1, 0] = 5;
            data[1, 1, 0] = 1;

            var thresholded = new PreviewLayerDescription("t", "Thresholded", "", PreviewLayerType.Thresholded);
            byte[] pixels = PreviewImageRenderer.RenderLayerImage(new RedChannelContext(), data, PixelType.UInt8, thresholded, new InputId("c0"), false, out float minimum, out float maximum);

            Assert.Equal(0, minimum);
            Assert.Equal(5, maximum);
            // B, G, R, A per pixel: a thresholded layer spans 0 to 1, so 1 is full red and 0 stays
            // transparent (the image shows through).
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, pixels.Take(4).ToArray());
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, pixels.Skip(4).Take(4).ToArray());

            // An intensity layer at the channel's display range: 5 of 0..10 is half red.
            var intensity = new PreviewLayerDescription("z", "Filtered", "", PreviewLayerType.Z);
            pixels = PreviewImageRenderer.RenderLayerImage(new RedChannelContext(), data, PixelType.UInt8, intensity, new InputId("c0"), false, out _, out _);
            Assert.InRange(pixels[(1 * 2 + 0) * 4 + 2], 126, 129);
            Assert.Equal(255, pixels[(1 * 2 + 0) * 4 + 3]);
        }

        [Fact]
        public void RgbToolMenuEntrySetsTheThresholdsOfItsComponent()
        {
            // The analysis core as the program's analysis integration sets it up.
            AnalysisCore.Reset();
            AnalysisCore.UseConfiguration(builder => builder.UseAnalysisHost(new calnera.analysis.integration.AnalysisSiteImpl(new Vision.ProductUsage.DefaultProductUsageLog())));
            try
            {
                CheckRgbToolMenuEntries();
            }
            finally
            {
                AnalysisCore.Reset();
            }
        }

        private static void CheckRgbToolMenuEntries()
        {
            var operation = (RGBThresholdSegmentationOperation)new Descriptor(RGBThresholdSegmentationOperation.ID).CreateInstance();

            new SetRGBValueMenuItem("Green 20 - 200", operation, 20, 200, RGBComponent.Green).PerformClick();

            Assert.Equal(20, operation.LowerThresholdGreen);
            Assert.Equal(200, operation.UpperThresholdGreen);
            // The other components keep what they had.
            int red = operation.LowerThresholdRed;
            new SetRGBValueMenuItem("Blue 0 - 90", operation, 0, 90, RGBComponent.Blue).PerformClick();
            Assert.Equal(90, operation.UpperThresholdBlue);
            Assert.Equal(red, operation.LowerThresholdRed);
            Assert.Equal(200, operation.UpperThresholdGreen);
        }
    }
}
