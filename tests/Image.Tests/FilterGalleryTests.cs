using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.filter;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using imagecore.interop;
using Xunit;

namespace Image.Tests
{
    /// <summary>A plug-in of this test assembly that contributes one filter: 16 bit inversion.</summary>
    public class TestFilterPlugin : IPlugin
    {
        public object getExtensionObject(string extensionPointId) => extensionPointId == FilterRegistry.ExtensionPointId ? new InvertFilterDescriptor() : null;

        public class InvertFilterDescriptor : FilterDescriptorBase
        {
            public InvertFilterDescriptor()
            {
                Id = "test.invert";
                Name = "Invert";
                Category = "Test";
                SetSupportLevel(PixelType.UInt16, PixelTypeSupportLevel.KNOWN_AND_TESTED);
            }

            public override Filter createFilter() => new InvertFilter();
        }

        /// <summary>Writes 65535 - value of each source pixel to the output.</summary>
        private class InvertFilter : Filter
        {
            public override void run(IProgressMonitor monitor)
            {
                FilterRegion source = m_sources[0], output = m_outputs[0];
                var buffer = new ushort[source.Bounds.Width * source.Bounds.Height];
                GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    foreach (int channel in source.Channels)
                    {
                        source.Source.Read(source.Bounds, source.Bounds, pin.AddrOfPinnedObject(), buffer.Length * 2, source.Frame, source.Plane, channel);
                        for (int i = 0; i < buffer.Length; i++)
                            buffer[i] = (ushort)(65535 - buffer[i]);
                        output.Source.Write(pin.AddrOfPinnedObject(), buffer.Length * 2, output.Bounds, output.Frame, output.Plane, channel);
                    }
                }
                finally
                {
                    pin.Free();
                }
                output.Source.RegionModified(output.Bounds, output.Frame, output.Plane);
            }
        }
    }

    [Collection("Host")]
    public class FilterGalleryTests : IDisposable
    {
        private static readonly ushort[] Pixels = { 1, 2, 3, 4, 500, 600, 700, 800, 65535, 0, 9, 10 };

        private readonly string m_file = Path.Combine(Path.GetTempPath(), "filter-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "filter-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        private static ushort[] Read(Document document)
        {
            var read = new ushort[12];
            Rectangle all = new Rectangle(0, 0, 4, 3);
            Assert.True(document.TryGetImageStack().DefaultScope.ReadChannelData(all, all, read, 0, 0, 0));
            return read;
        }

        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T found && match(found))
                    return found;
                T inner = Find(child, match);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        /// <summary>Opens the test image in a viewer of the started host.</summary>
        private ViewerContext OpenImage()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(Pixels, new Rectangle(0, 0, 4, 3), 0, 0, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            return BrowserUI.ViewerManager.getActiveViewerContext();
        }

        /// <summary>
        /// The user picks the named filter in the gallery, waits for its preview and applies it;
        /// returns the names the gallery listed.
        /// </summary>
        private static string[] ApplyFromGallery(ViewerContext viewerContext, string name)
        {
            string[] listed = null;
            var timer = new Timer { Interval = 100 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                FilterGalleryDialog dialog = Application.OpenForms.OfType<FilterGalleryDialog>().FirstOrDefault();
                if (dialog == null || !dialog.Visible)
                    return;
                ListView filters = Find<ListView>(dialog, l => true);
                Button ok = (Button)dialog.AcceptButton;
                if (filters.SelectedItems.Count == 0)
                {
                    listed = filters.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                    ListViewItem item = filters.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == name);
                    if (item != null)
                        item.Selected = true;
                    else
                        dialog.Close();
                }
                else if (ok.Enabled)
                {
                    timer.Stop();
                    ok.PerformClick();
                }
                else if (++ticks > 100)
                {
                    timer.Stop();
                    dialog.Close();
                }
            };
            timer.Start();
            Assert.True(BrowserUI.ActionManager.runAction("filtermodule.showFilterGallery", viewerContext, null));
            timer.Dispose();
            return listed;
        }

        [Fact]
        public void FilterGallery_AppliesTheChosenFilterToTheOpenImage_AndUndoTakesItBack()
        {
            ViewerContext viewerContext = OpenImage();
            Document document = viewerContext.getDocument();

            Assert.Contains("Invert", ApplyFromGallery(viewerContext, "Invert"));
            Assert.Equal(Array.ConvertAll(Pixels, p => (ushort)(65535 - p)), Read(document));
            Assert.Equal("Invert", document.getCommandStack().getUndoCommand(0).getDescription());

            Assert.True(document.getCommandStack().undo());
            Assert.Equal(Pixels, Read(document));
            Assert.True(document.getCommandStack().redo());
            Assert.Equal(Array.ConvertAll(Pixels, p => (ushort)(65535 - p)), Read(document));
        }

        [Fact]
        public void FilterGallery_ItkBridgeMedianFilter_SmoothsThroughProcessingItk_AndUndoRestores()
        {
            ViewerContext viewerContext = OpenImage();
            Document document = viewerContext.getDocument();

            string[] listed = ApplyFromGallery(viewerContext, "Median Filter");
            Assert.Contains("Mean Filter", listed);
            // the 3 x 3 median (radius 1, the default) of each pixel, the window cut at the border
            Assert.Equal(new ushort[] { 500, 500, 600, 700, 500, 9, 9, 10, 600, 600, 600, 700 }, Read(document));

            Assert.True(document.getCommandStack().undo());
            Assert.Equal(Pixels, Read(document));
        }

        [Fact]
        public void FilterGallery_ItkBridgeInvertFilter_InvertsThroughProcessingItk()
        {
            ViewerContext viewerContext = OpenImage();
            Document document = viewerContext.getDocument();

            string[] listed = ApplyFromGallery(viewerContext, "Invert Filter");
            Assert.Contains("Basic Morphology Filter", listed);
            Assert.Contains("Preserve bright objects Filter", listed);
            Assert.Equal(Array.ConvertAll(Pixels, p => (ushort)(65535 - p)), Read(document));
            Assert.Equal("Invert Filter", document.getCommandStack().getUndoCommand(0).getDescription());
        }

        [Fact]
        public void TiledCopyFilter_CopiesOneChannelTileByTile()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var stored = document.TryGetImageStack().DefaultScope;
            IImage5D image = document.ImageContainer.DefaultImage;
            Assert.True(stored.WriteChannelData(Pixels, new Rectangle(0, 0, 4, 3), 0, 0, 0));

            // channel 0 of the right 3 x 3 pixels into channel 1 at the left
            var filter = new CopyImageDataFilter();
            filter.setSource(new FilterRegion(document, image, 0, 0, new Rectangle(1, 0, 3, 3), new calnera.browser.filter.Range(0, 0)));
            filter.setOutput(new FilterRegion(document, image, 0, 0, new Rectangle(0, 0, 3, 3), new calnera.browser.filter.Range(1, 1)));
            filter.run(new NullProgressMonitor());

            var read = new ushort[12];
            Rectangle all = new Rectangle(0, 0, 4, 3);
            Assert.True(stored.ReadChannelData(all, all, read, 0, 0, 1));
            Assert.Equal(new ushort[] { 2, 3, 4, 0, 600, 700, 800, 0, 0, 9, 10, 0 }, read);
        }

        [Fact]
        public void ItkBridgeCannyFilter_MarksTheStepEdgeOnly_AndRefusesCrossedThresholds()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 8, 5));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var stored = document.TryGetImageStack().DefaultScope;
            var step = new ushort[40];
            for (int i = 0; i < step.Length; i++)
                step[i] = (ushort)(i % 8 < 4 ? 0 : 1000);
            Assert.True(stored.WriteChannelData(step, new Rectangle(0, 0, 8, 5), 0, 0, 0));
            var descriptor = (IFilterPropertyExtension)Browser.ExtensionRegistry.Filter.getFilter("calnera.itkbridge.filters.CannyFilter");

            Property[] properties = descriptor.createProperties();
            ((FloatProperty)properties[1]).FloatValue = 90;
            ((FloatProperty)properties[2]).FloatValue = 80;
            var errors = new System.Text.StringBuilder();
            Assert.False(descriptor.createFilter(properties).validateParameters(errors));
            Assert.Equal("The lower threshold must be below the upper threshold.", errors.ToString());

            Filter filter = descriptor.createFilter(descriptor.createProperties());
            var region = new FilterRegion(document, document.ImageContainer.DefaultImage, 0, 0, new Rectangle(0, 0, 8, 5), new calnera.browser.filter.Range(0, 0));
            filter.setSource(region);
            filter.setOutput(region);
            filter.run(new NullProgressMonitor());

            var read = new ushort[40];
            Rectangle all = new Rectangle(0, 0, 8, 5);
            Assert.True(stored.ReadChannelData(all, all, read, 0, 0, 0));
            for (int i = 0; i < read.Length; i++)
                Assert.Equal(i % 8 == 3 || i % 8 == 4 ? 65535 : 0, read[i]);
        }

        [Theory]
        [InlineData(true, new ushort[] { 0, 1000, 0, 1000, 0, 1000, 0, 1000, 0, 1000, 0, 1000 })]
        [InlineData(false, new ushort[] { 100, 0, 120, 0, 100, 0, 120, 0, 100, 0, 120, 0 })]
        public void ItkBridgeAutomaticThreshold_OtsuSplitsDarkFromBright(bool thresholdBelow, ushort[] expected)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var stored = document.TryGetImageStack().DefaultScope;
            Assert.True(stored.WriteChannelData(new ushort[] { 100, 1000, 120, 1000, 100, 1000, 120, 1000, 100, 1000, 120, 1000 }, new Rectangle(0, 0, 4, 3), 0, 0, 0));
            var descriptor = (IFilterPropertyExtension)Browser.ExtensionRegistry.Filter.getFilter("calnera.itkbridge.filters.AutomaticThresholdFilter");
            Property[] properties = descriptor.createProperties();
            properties.OfType<BoolProperty>().Single(p => p.Name == "Threshold Below").BoolValue = thresholdBelow;

            Filter filter = descriptor.createFilter(properties);
            var region = new FilterRegion(document, document.ImageContainer.DefaultImage, 0, 0, new Rectangle(0, 0, 4, 3), new calnera.browser.filter.Range(0, 0));
            filter.setSource(region);
            filter.setOutput(region);
            filter.run(new NullProgressMonitor());

            var read = new ushort[12];
            Rectangle all = new Rectangle(0, 0, 4, 3);
            Assert.True(stored.ReadChannelData(all, all, read, 0, 0, 0));
            Assert.Equal(expected, read);
        }

        [Theory]
        [InlineData(true, new ushort[] { 0, 0, 0, 0, 0, 0, 0, 900, 900, 900, 0, 0, 0, 900, 900, 900, 0, 0, 0, 900, 900, 900, 0, 0, 0, 0, 0, 0, 0, 0 })]
        [InlineData(false, new ushort[] { 0, 0, 0, 0, 0, 0, 0, 900, 900, 900, 0, 0, 0, 900, 100, 900, 0, 0, 0, 900, 900, 900, 0, 0, 0, 0, 0, 0, 0, 0 })]
        public void ItkBridgeGrayscaleFillHole_FillsTheEnclosedDarkPixelOnly(bool run, ushort[] expected)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 6, 5));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var stored = document.TryGetImageStack().DefaultScope;
            Assert.True(stored.WriteChannelData(new ushort[] { 0, 0, 0, 0, 0, 0, 0, 900, 900, 900, 0, 0, 0, 900, 100, 900, 0, 0, 0, 900, 900, 900, 0, 0, 0, 0, 0, 0, 0, 0 }, new Rectangle(0, 0, 6, 5), 0, 0, 0));
            var descriptor = (IFilterPropertyExtension)Browser.ExtensionRegistry.Filter.getFilter("calnera.itkbridge.filters.GrayscaleFillHoleFilter");

            Filter filter = descriptor.createFilter(descriptor.createProperties());
            Assert.True(filter.validateParameters(new System.Text.StringBuilder()));
            var region = new FilterRegion(document, document.ImageContainer.DefaultImage, 0, 0, new Rectangle(0, 0, 6, 5), new calnera.browser.filter.Range(0, 0));
            filter.setSource(region);
            filter.setOutput(region);
            if (run)
                filter.run(new NullProgressMonitor());

            var read = new ushort[30];
            Rectangle all = new Rectangle(0, 0, 6, 5);
            Assert.True(stored.ReadChannelData(all, all, read, 0, 0, 0));
            Assert.Equal(expected, read);
        }

        [Fact]
        public void ItkBridgeBackgroundSubtract_StretchesWhatIsLeft_AndRefusesNoBackground()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var stored = document.TryGetImageStack().DefaultScope;
            Assert.True(stored.WriteChannelData(new ushort[] { 0, 5, 10, 15, 20, 100, 65535, 10, 10, 10, 10, 10 }, new Rectangle(0, 0, 4, 3), 0, 0, 0));
            var descriptor = (IFilterPropertyExtension)Browser.ExtensionRegistry.Filter.getFilter("calnera.itkbridge.filters.BackgroundSubtractFilter");

            Property[] properties = descriptor.createProperties();
            ((FloatProperty)properties[0]).FloatValue = 0;
            Assert.False(descriptor.createFilter(properties).validateParameters(new System.Text.StringBuilder()));

            Filter filter = descriptor.createFilter(descriptor.createProperties());
            var region = new FilterRegion(document, document.ImageContainer.DefaultImage, 0, 0, new Rectangle(0, 0, 4, 3), new calnera.browser.filter.Range(0, 0));
            filter.setSource(region);
            filter.setOutput(region);
            filter.run(new NullProgressMonitor());

            var read = new ushort[12];
            Rectangle all = new Rectangle(0, 0, 4, 3);
            Assert.True(stored.ReadChannelData(all, all, read, 0, 0, 0));
            Assert.Equal(new ushort[] { 0, 0, 0, 5, 10, 90, 65535, 0, 0, 0, 0, 0 }, read);
        }

        [Fact]
        public void ItkBridgeMedianFilter_AcceptsRadiiFrom1To128Only()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var descriptor = (IFilterPropertyExtension)Browser.ExtensionRegistry.Filter.getFilter("calnera.itkbridge.filters.MedianFilter");

            foreach (int radius in new[] { 0, 1, 128, 129 })
            {
                Property[] properties = descriptor.createProperties();
                ((IntegerProperty)properties[0]).IntValue = radius;
                var errors = new System.Text.StringBuilder();
                bool valid = descriptor.createFilter(properties).validateParameters(errors);
                Assert.Equal(radius >= 1 && radius <= 128, valid);
                Assert.Equal(valid ? "" : "The radius must be between 1 and 128.", errors.ToString());
            }
        }
    }
}
