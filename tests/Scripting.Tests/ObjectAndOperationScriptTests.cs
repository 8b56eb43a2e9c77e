using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.operations.python;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using TeltaTec.Scripting;
using Xunit;

namespace Scripting.Tests
{
    // The object store module (calnera_objects, 038) and the Python pipeline operation (055), on
    // the scripting support the other tests of this class start.
    public partial class PythonScriptTests
    {
        [Fact]
        public void ScriptReadsTheObjectsOfTheDocumentThroughCalneraObjects()
        {
            string file = Path.Combine(Path.GetTempPath(), "objects-" + Guid.NewGuid().ToString("N") + ".sis");
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 16, 16))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.getDocumentForFile(file, true));
            try
            {
                Document document = viewer.getDocument();
                using (IObjectStoreCommands commands = document.GetObjectStoreFactory(false).CreateCommands())
                {
                    var scope = new ScopeID(document.ImageContainer.DefaultImage.NumericId);
                    long cell = commands.InsertObject(new SegmentObject { ScopeID = scope, Name = "cell", Bounds = new ObjectBounds(0, 4, 0, 4, 0, 0, 0, 0) });
                    commands.InsertObject(new MarkerObject { ScopeID = scope, Name = "spot", Bounds = new ObjectBounds(9, 9, 8, 8, 0, 0, 0, 0) });
                    commands.AddTag(new[] { cell }, commands.FindCreateTag("nuclei", scope).Id);
                }

                var output = new List<string>();
                var errors = new List<string>();
                string script = WriteScript("import calnera, calnera_objects\n" +
                    "document = calnera.App.get_active_viewer().get_document()\n" +
                    "store = document.get_store(document.get_default_imageset(), calnera_objects.Store.DOCUMENT_STORE)\n" +
                    "print(sorted(type(o).__name__ + ' ' + o.get_name() for o in (store.get_object(i, False) for i in store.get_object_ids(''))))\n" +
                    "print([store.get_object(i, False).get_name() for i in store.get_object_ids('nuclei')])\n");

                ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                    ScriptStartedFrom.ScriptEditor, null, output.Add, errors.Add);

                Assert.True(result.Result == ScriptRunResult.RunResult.Success, result.Message + "\n" + string.Join("\n", errors));
                Assert.Equal(new[] { "['Marker spot', 'Segment cell']", "['cell']" }, output);
            }
            finally
            {
                BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer));
                foreach (var part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
            }
        }

        // A script moves a marker of the document by setting its bounds and commits it: the store
        // holds the marker at the moved corner.
        [Fact]
        public void ScriptMovesAMarkerThroughItsBoundsAndTheStoreKeepsTheMove()
        {
            string file = Path.Combine(Path.GetTempPath(), "moved-" + Guid.NewGuid().ToString("N") + ".sis");
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 16, 16))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.getDocumentForFile(file, false));
            try
            {
                Document document = viewer.getDocument();
                long spot;
                using (IObjectStoreCommands commands = document.GetObjectStoreFactory(false).CreateCommands())
                {
                    var scope = new ScopeID(document.ImageContainer.DefaultImage.NumericId);
                    spot = commands.InsertObject(new MarkerObject { ScopeID = scope, Name = "spot", Bounds = new ObjectBounds(9, 9, 8, 8, 0, 0, 0, 0) });
                }

                var errors = new List<string>();
                string script = WriteScript("import calnera, calnera_objects\n" +
                    "document = calnera.App.get_active_viewer().get_document()\n" +
                    "store = document.get_store(document.get_default_imageset(), calnera_objects.Store.DOCUMENT_STORE)\n" +
                    "marker = store.get_object(" + spot + ", False)\n" +
                    "bounds = marker.get_bounds()\n" +
                    "bounds.x1 = bounds.x2 = 3\n" +
                    "bounds.y1 = bounds.y2 = 5\n" +
                    "marker.set_bounds(bounds)\n" +
                    "store.update_object(marker)\n");

                ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                    ScriptStartedFrom.ScriptEditor, null, null, errors.Add);

                Assert.True(result.Result == ScriptRunResult.RunResult.Success, result.Message + "\n" + string.Join("\n", errors));
                using (IObjectStoreCommands commands = document.GetObjectStoreFactory(false).CreateCommands())
                {
                    ObjectBounds bounds = commands.GetObject(spot).Bounds;
                    Assert.Equal(new[] { 3, 3, 5, 5 }, new[] { bounds.X1, bounds.X2, bounds.Y1, bounds.Y2 });
                }
            }
            finally
            {
                BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer));
                foreach (var part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
            }
        }

        // Objects a script makes (the generated constructors): a region goes into the document's
        // store, a gradient from black to red onto the image's channel. The document, answered
        // twice with the same id, stays usable after the second Python object of it has gone.
        [Fact]
        public void ScriptMakesARegionAndAGradientAndUsesThem()
        {
            string file = Path.Combine(Path.GetTempPath(), "made-" + Guid.NewGuid().ToString("N") + ".sis");
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 16, 16))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(Browser.DocumentHandler.getDocumentForFile(file, false));
            try
            {
                var output = new List<string>();
                var errors = new List<string>();
                string script = WriteScript("import calnera, calnera_objects, calnera_color\n" +
                    "document = calnera.App.get_active_viewer().get_document()\n" +
                    "again = calnera.App.get_active_viewer().get_document()\n" +
                    "print(again.instance_id == document.instance_id)\n" +
                    "del again\n" +
                    "image = document.get_default_imageset()\n" +
                    "store = document.get_store(image, calnera_objects.Store.DOCUMENT_STORE)\n" +
                    "region = calnera_objects.Region()\n" +
                    "region.set_name('drawn')\n" +
                    "store.add_object(region)\n" +
                    "print([store.get_object(i, False).get_name() for i in store.get_object_ids('')])\n" +
                    "gradient = calnera_color.ColorGradient()\n" +
                    "gradient.set_control_points([0.0, 1.0], [-16777216, -65536])\n" +
                    "image.get_color_settings(0).set_gradient(gradient)\n");

                ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                    ScriptStartedFrom.ScriptEditor, null, output.Add, errors.Add);

                Assert.True(result.Result == ScriptRunResult.RunResult.Success, result.Message + "\n" + string.Join("\n", errors));
                Assert.Equal(2, output.Count);
                Assert.Equal("True", output[0]);
                Assert.StartsWith("['drawn", output[1]);
                Assert.Equal(Color.Red.ToArgb(), viewer.getDocument().ImageContainer.DefaultImage.GetChannelSettings(0).Gradient.GetRgbValue(1f).ToArgb());
            }
            finally
            {
                BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer));
                foreach (var part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
            }
        }

        // The analysis module (calnera_analysis, 061): a script asks the operation registry of the
        // program's analysis core for the operations of a category (the Python image filter is an
        // image operation, no segmentation) and for a descriptor by its id.
        [Fact]
        public void ScriptReadsTheOperationRegistryThroughCalneraAnalysis()
        {
            var output = new List<string>();
            var errors = new List<string>();
            string script = WriteScript("import calnera_analysis\n" +
                "registry = calnera_analysis.get_operation_registry()\n" +
                "print('" + PythonVoxelScriptingOperation.ID + "' in registry.get_operation_ids(calnera_analysis.OperationRegistry.OPERATIONCATEGORY_VOXEL))\n" +
                "print('" + PythonVoxelScriptingOperation.ID + "' in registry.get_operation_ids(calnera_analysis.OperationRegistry.OPERATIONCATEGORY_SEGMENTATION))\n" +
                "print(registry.get_operation_descriptor('" + PythonVoxelScriptingOperation.ID + "').get_name())\n");

            ScriptRunResult result = Support.ScriptRunner.runScriptFile(script, ScriptingTypeScope.FullAPI, new NullProgressMonitor(),
                ScriptStartedFrom.ScriptEditor, null, output.Add, errors.Add);

            Assert.True(result.Result == ScriptRunResult.RunResult.Success, result.Message + "\n" + string.Join("\n", errors));
            Assert.Equal(new[] { "True", "False", "Python Image Filter" }, output);
        }

        [Fact]
        public void PythonImageFilterOfAPipelineWritesWhatItsScriptComputes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pyfilter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "brighten.py");
            File.WriteAllText(script, "from calnera_operation import Operation\n" +
                "from calnera_parameter import add_calnera_parameters\n" +
                "\n" +
                "@add_calnera_parameters(name='offset', type='int', default_value=0)\n" +
                "def main(offset):\n" +
                "    context = Operation.get_context()\n" +
                "    source = context.get_input()\n" +
                "    target = context.get_output()\n" +
                "    region = source.get_bounds()\n" +
                "    plane = bytearray((region.x2 - region.x1 + 1) * (region.y2 - region.y1 + 1))\n" +
                "    source.read_imagedata(region, 0, 0, plane)\n" +
                "    target.write_imagedata(bytearray(min(255, v + offset) for v in plane), region, 0, 0)\n");
            string file = Path.Combine(Path.GetTempPath(), "pyfilter-" + Guid.NewGuid().ToString("N") + ".sis");
            // The analysis integration's start service has set up the analysis core with the
            // program's site and the operations of the plug-ins (the Python ones among them); the
            // input operation of the core (AnalysisCorePlugin, no plug-in of its own) joins them.
            IAnalysisSite site = AnalysisCore.Site;
            AnalysisCore.Reset();
            AnalysisCore.UseConfiguration(builder => builder.UseAnalysisHost(site)
                .UseOperationProviders(new AnalysisExtensionProvider[] { new AnalysisCorePlugin(), new AnalysisOperationsPythonPlugin() }));
            Document document = Browser.DocumentHandler.createDocument(file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32))));
            Pipeline pipeline = null;
            try
            {
                var pixels = Enumerable.Range(0, 32 * 32).Select(i => (byte)(i % 230)).ToArray();
                Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), 0, 0, 0));

                pipeline = new Pipeline(null);
                var input = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.selection"));
                pipeline.Add(input);
                var selection = (SelectionOperation)input.Operation;
                var settings = SelectionOperationSettings.CreateDefault();
                settings.FilePath = document.FilePath;
                settings.ImageSetId = document.ImageContainer.DefaultImage.Id;
                settings.Channels = new[] { 0 };
                settings.UpdateFromScope(document.ImageContainer.DefaultImage);
                selection.Settings = settings;
                Assert.False(input.Configure().IsError);

                var filterAdapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(PythonVoxelScriptingOperation.ID));
                pipeline.Add(filterAdapter);
                var filter = (PythonVoxelScriptingOperation)filterAdapter.Operation;
                filter.ScriptFilePath = script;
                filter.Parameters = new List<ParameterDefinition> { new ParameterDefinition { Name = "offset", Type = ParameterDefinition.IntegerParam, Value = "50" } };
                OperationResult configured = filterAdapter.Configure();
                Assert.False(configured.IsError, configured.Message);

                for (OperationAdapter step = pipeline.ActivateFirstOperation(); step != null; step = pipeline.ActivateNextOperation())
                {
                    OperationResult result = step.Run(new NullProgressMonitor(), false);
                    Assert.True(result.IsOk, step.Name + ": " + result.Message);
                }

                VoxelStorage output = filter.GetOutputStorage<VoxelStorage>(0);
                var written = new byte[32 * 32];
                output.ReadChannel(new Rectangle(0, 0, 32, 32), written, 0, 0, 0, output.Extent.Channels[0]);
                Assert.Equal(pixels.Select(v => (byte)Math.Min(255, v + 50)), written);
            }
            finally
            {
                pipeline?.Reset(true, false, new NullProgressMonitor());
                Browser.DocumentHandler.closeDocument(document);
                File.Delete(file);
                Directory.Delete(folder, true);
            }
        }

        // A Python segmenter of a pipeline on the first image set asks its output storage for all
        // object IDs (no tags): an object of the second image set in the analysis store is not
        // among them.
        [Fact]
        public void PythonSegmenterListsOnlyTheObjectIdsOfItsImageSet()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pysegment-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string counted = Path.Combine(folder, "count.txt");
            string script = Path.Combine(folder, "count_ids.py");
            File.WriteAllText(script, "from calnera_operation import Operation\n" +
                "\n" +
                "def main():\n" +
                "    ids = Operation.get_context().get_output().get_object_ids('')\n" +
                "    with open('" + counted.Replace("\\", "/") + "', 'w') as out:\n" +
                "        out.write(str(len(ids)))\n");
            string file = Path.Combine(Path.GetTempPath(), "pysegment-" + Guid.NewGuid().ToString("N") + ".sis");
            IAnalysisSite site = AnalysisCore.Site;
            AnalysisCore.Reset();
            AnalysisCore.UseConfiguration(builder => builder.UseAnalysisHost(site)
                .UseOperationProviders(new AnalysisExtensionProvider[] { new AnalysisCorePlugin(), new AnalysisOperationsPythonPlugin() }));
            var stack = new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32)));
            stack.Scopes.Add(new ScopeDescription("scope2", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32)));
            Document document = Browser.DocumentHandler.createDocument(file, stack);
            Pipeline pipeline = null;
            try
            {
                IImage5D image = document.ImageContainer.GetImage("scope1");
                using (IObjectStoreCommands commands = document.GetObjectStoreFactory(true).CreateCommands())
                    commands.InsertObject(new SegmentObject { ScopeID = new ScopeID(document.ImageContainer.GetImage("scope2").NumericId), Name = "other", Bounds = new ObjectBounds(0, 4, 0, 4, 0, 0, 0, 0) });

                pipeline = new Pipeline(null);
                var input = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.selection"));
                pipeline.Add(input);
                var settings = SelectionOperationSettings.CreateDefault();
                settings.FilePath = document.FilePath;
                settings.ImageSetId = image.Id;
                settings.Channels = new[] { 0 };
                settings.UpdateFromScope(image);
                ((SelectionOperation)input.Operation).Settings = settings;
                Assert.False(input.Configure().IsError);

                var segmenterAdapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(PythonSegmentationScriptingOperation.ID));
                pipeline.Add(segmenterAdapter);
                var segmenter = (PythonSegmentationScriptingOperation)segmenterAdapter.Operation;
                segmenter.ScriptFilePath = script;
                segmenter.Parameters = new List<ParameterDefinition>();
                OperationResult configured = segmenterAdapter.Configure();
                Assert.False(configured.IsError, configured.Message);

                for (OperationAdapter step = pipeline.ActivateFirstOperation(); step != null; step = pipeline.ActivateNextOperation())
                {
                    OperationResult result = step.Run(new NullProgressMonitor(), false);
                    Assert.True(result.IsOk, step.Name + ": " + result.Message);
                }

                Assert.Equal("0", File.ReadAllText(counted));
            }
            finally
            {
                pipeline?.Reset(true, false, new NullProgressMonitor());
                Browser.DocumentHandler.closeDocument(document);
                File.Delete(file);
                Directory.Delete(folder, true);
            }
        }
    }
}
