using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using calnera.objectstore.styles.commands;
using calnera.vision.launcher;
using calneraPro;
using imagecore.metadata;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>
    /// The object store of open documents as the program joins it: the program's start with the
    /// object store integration plug-in, documents opened through the document handler.
    /// </summary>
    public class IntegrationPluginTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "objhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "objhost-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Document m_document;

        public IntegrationPluginTests()
        {
            // The other tests of this assembly configure the feature registry themselves.
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 16, 12));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            foreach (var file in new[] { m_file, m_preferencesFile, Path.ChangeExtension(m_file, ".objects"), Path.ChangeExtension(m_file, ".cache") })
                File.Delete(file);
        }

        private long CreateRegion(Rectangle rectangle, string tag = null)
        {
            var create = new CreateRegionCommand(m_document, rectangle, 0, 0) { FilterTag = tag };
            create.SetScope(m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage));
            Assert.True(m_document.executeCommand(create));
            return create.CreatedObjectId;
        }

        [Fact]
        public void OpenedDocumentGetsItsStoreAndFeatureCacheThroughThePlugin()
        {
            IStoreFactoryProvider provider = FeatureRegistry.Instance.StorageProvider;
            Assert.Same(m_document.GetObjectStoreFactory(false), provider.GetObjectStoreFactory(m_document, false));
            Assert.Same(m_document.GetObjectStoreFactory(true), provider.GetObjectStoreFactory(m_document, true));
            Assert.NotSame(m_document.GetObjectStoreFactory(false), m_document.GetObjectStoreFactory(true));
            Assert.NotNull(provider.GetFeatureStoreFactory(m_document, false));

            long id = CreateRegion(new Rectangle(2, 3, 4, 5));
            m_document.Save();
            Assert.True(File.Exists(Path.ChangeExtension(m_file, ".objects")));
        }

        [Fact]
        public void FeaturesOfTheImagesObjectsAreComputedThroughTheRegistry()
        {
            long small = CreateRegion(new Rectangle(2, 3, 4, 5));
            long large = CreateRegion(new Rectangle(0, 0, 10, 8));
            var name = FeatureRegistry.Instance.GetFeatureDescriptor(NameFeatureDescriptor.ID);
            var box = new BoundingBoxPixelFeatureDescriptor();

            using (var context = FeatureContextFactory.ForDocument(m_document, false, name, box))
            {
                var boxes = FeatureLoader.Load(context, new[] { small, large }, box, CancellationToken.None).ToArray();
                Assert.Equal(new long?[] { 5, 11 }, boxes.Select(b => b.GetInt64Value(6)).ToArray()); // SizeX
                Assert.Equal(new long?[] { 6, 9 }, boxes.Select(b => b.GetInt64Value(7)).ToArray());  // SizeY
                Assert.StartsWith("Region", FeatureLoader.Load(context, small, new[] { name }, CancellationToken.None)[0].GetStringValue(0));
            }

            // After an edit through the command stack the new bounds are read.
            Assert.True(m_document.executeCommand(new EditRegionCommand(m_document, small, new ObjectBounds(0, 0, 0, 0, 0, 0, 0, 0))));
            using (var context = FeatureContextFactory.ForDocument(m_document, false, box))
                Assert.Equal(1, FeatureLoader.Load(context, new[] { small }, box, CancellationToken.None).Single().GetInt64Value(6));
        }

        [Fact]
        public void ObjectsOfTheDocumentExportAsATableWithTheirSummary()
        {
            long small = CreateRegion(new Rectangle(2, 3, 4, 5));
            long large = CreateRegion(new Rectangle(0, 0, 10, 8));
            string file = Path.Combine(Path.GetTempPath(), "objects-" + Guid.NewGuid().ToString("N") + ".txt");
            var export = new calnera.objectstore.excelexport.ObjectExportJobHelper
            {
                ReportType = calnera.objectstore.excelexport.ReportTypes.SimpleWithSummary,
                ObjectIds = new[] { small, large },
                MainFeatures = new[] { new calnera.objectstore.excelexport.ExportFeature { Id = NameFeatureDescriptor.ID } },
                FileFormat = ExcelExport.ExportFormatTypes.TextTab,
                FileName = file,
            };
            using (var context = FeatureContextFactory.ForDocument(m_document, false))
                export.RunExport(context, new NullProgressMonitor());

            string[] written = Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "*");
            try
            {
                string all = string.Join("\n", written.OrderBy(f => f).Select(File.ReadAllText));
                Assert.Equal(2, written.Length); // one file a page: the objects, then their summary
                // the objects' names, then the summary rows under the name column
                string[] lines = all.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
                Assert.Equal("\"Name\"", lines[0]);
                Assert.All(lines.Skip(1).Take(2), line => Assert.StartsWith("\"Region #", line));
                Assert.Equal(new[] { "", "\"Name\"", "\"Min\"", "\"Max\"", "\"Sum\"", "\"Mean\"", "\"Count\"", "\"SD\"" }, lines.Skip(3).Take(8).ToArray());
            }
            finally
            {
                foreach (string f in written)
                    File.Delete(f);
            }
        }

        [Fact]
        public void StyleRuleOfATagColoursItsObjectsUntilItIsUndone()
        {
            long tagged = CreateRegion(new Rectangle(2, 3, 4, 5), "nuclei");
            long other = CreateRegion(new Rectangle(8, 8, 2, 2));
            IImage5D image = m_document.ImageContainer.DefaultImage;
            ScopeID scope = m_document.GetObjectStoreFactory(false).GetScopeID(image);
            var style = new ObjectStyle { DynamicColoring = new DynamicColoringOptions { Mode = ObjectColoringMode.FixedColor, FixedColor = unchecked((int)0xff00ff00) } };
            var rule = new StyleRule { Tag = new ObjectTag { Name = "nuclei" }, ScopeID = scope, Style = style.ToJson() };

            using (IObjectStyleEngine engine = ObjectStyleEngineFactory.Create())
            {
                engine.SetSource(m_document, image, false);
                Assert.True(m_document.executeCommand(new UpdateRuleCommand(m_document, scope, new[] { UpdateRuleEntry.CreateOrUpdate(rule) })));

                Assert.Equal(unchecked((int)0xff00ff00), engine.GetStyle(tagged, CancellationToken.None).Color.ARGB);
                Assert.NotEqual(unchecked((int)0xff00ff00), engine.GetStyle(other, CancellationToken.None).Color.ARGB);

                Assert.True(m_document.getCommandStack().undo());
                Assert.NotEqual(unchecked((int)0xff00ff00), engine.GetStyle(tagged, CancellationToken.None).Color.ARGB);
            }
        }
    }
}
