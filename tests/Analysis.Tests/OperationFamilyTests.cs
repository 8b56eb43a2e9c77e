using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using calnera;
using calnera.analysis;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.seededsegmentation.operations;
using calnera.analysis.segmentation.operations;
using calnera.analysisoperations.distance;
using calnera.analysisoperations.filter;
using calnera.analysisoperations.store;
using calnera.analysisoperations.tracking;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using calneraPro;
using Xunit;

namespace Analysis.Tests
{
    // One pipeline per operation family, built from the operations the started program registers
    // (its analysis core service, with the object store, analysis integration and filter2d
    // plug-ins), run through the pipeline file job on a small document.
    [Collection("AnalysisCore")]
    public class OperationFamilyTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "anafam-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly List<string> m_files = new List<string>();
        private readonly List<string> m_errors = new List<string>();

        public OperationFamilyTests()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile,
                EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.analysis.integration", "analysisoperations.filter2d", "calnera.itkbridge" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            File.Delete(m_preferencesFile);
            foreach (var file in m_files)
                foreach (var part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
        }

        [Fact]
        public void InvertFilterTurnsDarkSquaresIntoTheObjectsOfTheNextSegmenter()
        {
            // Dark squares on a bright ground: only after inverting do they pass the threshold.
            var document = CreateDocument(ground: 200, squares: 0, new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7));
            var pipeline = NewPipeline(document, out var selection);
            var invert = (InvertImageToImageOperation)Add(pipeline, InvertImageToImageOperation.Id).Operation;
            invert.GetPrimaryInputPort().SetConnection(selection.OutputChannels, true);
            invert.OutputMode = VoxelOperationOutputMode.TempDocument;
            Assert.False(invert.Adapter.Configure().IsError);
            var segmenter = AddThresholdSegmenter(pipeline, invert.OutputChannels[0]);

            Run(pipeline, document);

            Assert.Equal(2, ObjectsTagged(document, segmenter.Adapter.Name).Count);
        }

        // The default averaging mode is single plane: neither averaging flag reads as set, and
        // setting one sets that one only.
        [Fact]
        public void BackgroundCorrectionAveragingFlagsFollowTheAveragingMode()
        {
            var correction = (BackgroundCorrectionOperation)Add(new Pipeline(new ErrorHandler(m_errors)), BackgroundCorrectionOperation.Id).Operation;
            Assert.False(correction.MeanOverPlanes);
            Assert.False(correction.MeanOverTimepoints);

            correction.MeanOverPlanes = true;

            Assert.True(correction.MeanOverPlanes);
            Assert.False(correction.MeanOverTimepoints);
        }

        [Fact]
        public void SeededRegionGrowingFindsOneObjectPerBlob()
        {
            var document = CreateDocument(ground: 0, squares: 200, new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7));
            var pipeline = NewPipeline(document, out var selection);
            var growing = (SeededSegmentationOperation)Add(pipeline, "calnera.analysis.segmentation.SeededRegionGrowing").Operation;
            growing.SeedingChannel = selection.OutputChannels[0];
            growing.RGChannel = selection.OutputChannels[0];
            var configured = growing.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);

            Run(pipeline, document);

            Assert.Equal(2, ObjectsTagged(document, growing.Adapter.Name).Count);
        }

        [Fact]
        public void RegionGrowingGrowsTheSeedsOfASegmenterOutToTheirSquares()
        {
            // Squares of 120 with a bright 2x2 core: the segmenter finds the cores, region growing
            // extends them over the squares.
            var document = CreateDocument(ground: 0, squares: 120, new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7));
            var pixels = new byte[32 * 32];
            foreach (var (square, value) in new[] { (new Rectangle(4, 4, 6, 6), 120), (new Rectangle(18, 16, 8, 7), 120), (new Rectangle(6, 6, 2, 2), 220), (new Rectangle(21, 19, 2, 2), 220) })
                for (int y = square.Top; y < square.Bottom; y++)
                    for (int x = square.Left; x < square.Right; x++)
                        pixels[y * 32 + x] = (byte)value;
            Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), 0, 0, 0));
            var pipeline = NewPipeline(document, out var selection);
            var seeds = AddThresholdSegmenter(pipeline, selection.OutputChannels[0], 200);
            var growing = (RegionGrowingOperation)Add(pipeline, "calnera.analysis.segmentation.RegionGrowing").Operation;
            growing.InputPorts[0].SetConnection(seeds.OutputPorts[0].Extent.ObjectTags[0]);
            growing.RGChannel = selection.OutputChannels[0];
            growing.Threshold = 100;
            growing.MaximumDistance = 20;
            var configured = growing.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);

            Run(pipeline, document);

            using (var commands = document.GetObjectStoreFactory(true).CreateCommands())
            {
                var ids = ObjectsTagged(document, growing.OutputPorts[0].Extent.ObjectTags[0].Name);
                var bounds = commands.GetObjects().Where(o => ids.Contains(o.Id)).Select(o => o.Bounds).OrderBy(b => b.X1).ToList();
                Assert.Equal(new[] { 4, 18 }, bounds.Select(b => b.X1));
                Assert.Equal(new[] { 9, 25 }, bounds.Select(b => b.X2));
            }
        }

        [Fact]
        public void SegmentMorphologyDilatesEachSegmentByItsSteps()
        {
            var document = CreateDocument(ground: 0, squares: 200, new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7));
            var pipeline = NewPipeline(document, out var selection);
            var segmenter = AddThresholdSegmenter(pipeline, selection.OutputChannels[0]);
            var morphology = (ObjectMorphologyOperation)Add(pipeline, "calnera.analysis.volume.Morphology").Operation;
            morphology.InputPorts[0].SetConnection(segmenter.OutputPorts[0].Extent.ObjectTags[0]);
            morphology.Method = AdvancedObjectModification.Dilation;
            morphology.Steps = 2;
            var configured = morphology.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);

            Run(pipeline, document);

            using (var commands = document.GetObjectStoreFactory(true).CreateCommands())
            {
                var ids = ObjectsTagged(document, morphology.OutputPorts[0].Extent.ObjectTags[0].Name);
                var bounds = commands.GetObjects().Where(o => ids.Contains(o.Id)).Select(o => o.Bounds).OrderBy(b => b.X1).ToList();
                Assert.Equal(2, bounds.Count);
                Assert.Equal(new[] { 2, 16 }, bounds.Select(b => b.X1));
            }
        }

        // Skeleton thins each segment with the lookup table its type names (128's resources).
        [Theory]
        [InlineData(SkeletonLUT.Simple)]
        [InlineData(SkeletonLUT.MedialAxis)]
        public void SegmentMorphologySkeletonThinsABarToALineAlongItsMiddle(SkeletonLUT type)
        {
            // A bar 9 pixels wide, rows 10-18: its middle row is 14.
            var document = CreateDocument(ground: 0, squares: 200, new Rectangle(2, 10, 28, 9));

            var line = Skeleton(document, type).GetRegionMask(0).Points().OrderBy(p => p.Item1).ToList();

            // One pixel per column, each touching the next: a connected line one pixel wide.
            Assert.Equal(line.Count, line.Select(p => p.Item1).Distinct().Count());
            Assert.All(line.Zip(line.Skip(1), (a, b) => (b.Item1 - a.Item1, Math.Abs(b.Item2 - a.Item2))), step => Assert.True(step.Item1 == 1 && step.Item2 <= 1));
            Assert.True(line.Count(p => p.Item2 == 14) > 2 * line.Count / 3);
        }

        [Fact]
        public void SegmentMorphologyMedialSurfaceThinsASlabToASheetInItsMiddlePlane()
        {
            // A slab of 24 x 16 pixels through all 5 planes.
            var document = CreateStack(5, 0, 200, new Rectangle(4, 8, 24, 16));

            var sheet = Skeleton(document, SkeletonLUT.MedialSurface);

            // One plane thick, and in it a whole rectangle: a connected sheet with no holes.
            Assert.Equal(2, sheet.Z1);
            Assert.Equal(2, sheet.Z2);
            Assert.Equal((sheet.X2 - sheet.X1 + 1) * (sheet.Y2 - sheet.Y1 + 1), sheet.GetVoxelCount());
            Assert.True(sheet.X2 - sheet.X1 + 1 >= 20 && sheet.Y2 - sheet.Y1 + 1 >= 12);
        }

        // The Distances output tags the sources it keeps with a tag of its own (Configure gave the
        // output none, and adding the kept sources to it failed); sources (box centres) and targets
        // (outlines) of one set are measured each with their own shape.
        [Fact]
        public void DistancesKeepTheSourcesNearATargetUnderATagOfTheirOwn()
        {
            // Two squares 2 pixels apart and one far away; sources and targets are the same set.
            var document = CreateDocument(ground: 0, squares: 200, new Rectangle(2, 2, 4, 4), new Rectangle(8, 2, 4, 4), new Rectangle(24, 24, 4, 4));
            var pipeline = NewPipeline(document, out var selection);
            var segmenter = AddThresholdSegmenter(pipeline, selection.OutputChannels[0]);
            var tag = segmenter.OutputPorts[0].Extent.ObjectTags[0];
            var distances = (DistancesOperation)Add(pipeline, DistancesOperation.Id).Operation;
            distances.Subjects = tag;
            distances.References = tag;
            distances.Relation = SubjectReferenceRelation.None;
            distances.DistanceFilterMode = ComparisonMode.LessEqualThan;
            distances.MaxDistance = calnera.units.Length.Micrometers(5);
            var configured = distances.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);

            var output = Assert.Single(distances.OutputPorts[0].Extent.ObjectTags);
            Assert.Equal(distances.Adapter.Name, output.Name);
            Run(pipeline, document);

            Assert.Equal(2, ObjectsTagged(document, output.Name).Count);
        }

        [Fact]
        public void TrackingLinksTheSegmentsOfEachMovingSquareIntoOneTrack()
        {
            // Three frames; two squares move two pixels to the right from frame to frame.
            var file = Path.Combine(Path.GetTempPath(), "anafam-" + Guid.NewGuid().ToString("N") + ".sis");
            m_files.Add(file);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 3, 1, new Rectangle(0, 0, 32, 32)) { PixelSize = new PixelSize(1, 1, 1) };
            var document = Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
            for (int t = 0; t < 3; t++)
            {
                var pixels = new byte[32 * 32];
                foreach (var square in new[] { new Rectangle(2 + 2 * t, 4, 5, 5), new Rectangle(14 + 2 * t, 20, 6, 6) })
                    for (int y = square.Top; y < square.Bottom; y++)
                        for (int x = square.Left; x < square.Right; x++)
                            pixels[y * 32 + x] = 200;
                Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), t, 0, 0));
            }
            var pipeline = NewPipeline(document, out var selection);
            var segmenter = AddThresholdSegmenter(pipeline, selection.OutputChannels[0]);
            var tracking = (SegmentTrackerOperation)Add(pipeline, "calnera.analysis.tracking.Tracking").Operation;
            tracking.InputPorts[0].SetConnection(segmenter.OutputPorts[0].Extent.ObjectTags[0]);
            var configured = tracking.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);
            string tracks = tracking.OutputPorts[0].Extent.ObjectTags[0].Name;

            Run(pipeline, document);

            Assert.Equal(6, ObjectsTagged(document, segmenter.Adapter.Name).Count);
            using (var commands = document.GetObjectStoreFactory(true).CreateCommands())
            {
                var trackIds = ObjectsTagged(document, tracks);
                Assert.Equal(2, trackIds.Count);
                Assert.All(trackIds, id => Assert.Equal(3, commands.GetChildrenIds(id).Count()));
            }
        }

        [Fact]
        public void StoreObjectsCopiesTheSegmentsIntoTheDocumentsOwnObjects()
        {
            var document = CreateDocument(ground: 0, squares: 200, new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7));
            var pipeline = NewPipeline(document, out var selection);
            var segmenter = AddThresholdSegmenter(pipeline, selection.OutputChannels[0]);
            var store = (StoreObjectOperation)Add(pipeline, "calnera.analysis.store.StoreObjects").Operation;
            store.Inputs = new InputId[] { segmenter.OutputPorts[0].Extent.ObjectTags[0] };
            var configured = store.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);

            Run(pipeline, document);

            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
            {
                // The segments keep their tag name ("$n") and are marked with the store's own tag.
                var tag = Assert.Single(commands.GetTagsForName(segmenter.Adapter.Name));
                Assert.Equal(2, commands.GetObjectIdsByTagId(tag.Id).Count());
                Assert.Contains(commands.GetTags(), t => t.Name.StartsWith("Stored: "));
            }
        }

        // Meshing goes into a document only: storing a stack's segments into a separate object file
        // with meshing on stores them without meshes.
        [Fact]
        public void StoreObjectsWithMeshingWritesTheSegmentsOfAStackToAnObjectFile()
        {
            var document = CreateStack(3, 0, 200, new Rectangle(4, 8, 8, 8));
            var pipeline = NewPipeline(document, out var selection);
            var segmenter = AddThresholdSegmenter(pipeline, selection.OutputChannels[0]);
            var store = (StoreObjectOperation)Add(pipeline, "calnera.analysis.store.StoreObjects").Operation;
            store.Inputs = new InputId[] { segmenter.OutputPorts[0].Extent.ObjectTags[0] };
            var objectFile = Path.Combine(Path.GetTempPath(), "anafam-" + Guid.NewGuid().ToString("N") + ".db");
            m_files.Add(objectFile);
            store.ObjectFilePath = objectFile;
            store.MeshSegments = true;
            var configured = store.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);

            Run(pipeline, document);

            using (var factory = calnera.objectstore.sqlite.ObjectStoreFactory.FromSQLiteFile(objectFile))
            using (var commands = factory.CreateCommands())
            {
                var tag = Assert.Single(commands.GetTagsForName(segmenter.Adapter.Name));
                Assert.NotEmpty(commands.GetObjectIdsByTagId(tag.Id));
            }
        }

        [Fact]
        public void ExportObjectFeaturesWritesOneRowPerSegmentedObject()
        {
            var document = CreateDocument(ground: 0, squares: 200, new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7));
            var pipeline = NewPipeline(document, out var selection);
            var segmenter = AddThresholdSegmenter(pipeline, selection.OutputChannels[0]);
            var export = (ExportObjectOperation)Add(pipeline, "calnera.analysis.store.ExportObjectFeatures").Operation;
            export.GetPrimaryInputPort().SetConnection(segmenter.OutputPorts[0].Extent.ObjectTags[0]);
            var csv = Path.Combine(Path.GetTempPath(), "anaexport-" + Guid.NewGuid().ToString("N") + ".csv");
            m_files.Add(csv);
            export.FilePath = csv;
            var configured = export.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);

            Run(pipeline, document);

            // A header, then one row per segment with the default features (id and name).
            var lines = File.ReadAllLines(csv).Where(l => l.Trim().Length > 0).ToArray();
            Assert.Equal("\"Id\",\"Name\"", lines[0]);
            Assert.Equal(2, lines.Skip(1).Count(l => l.Contains(segmenter.Adapter.Name)));
        }

        // Above 8M voxels the binary image evaluation (as channel math runs it) first asks for
        // blocks of high variance; with too few it runs again at a lower demand, and only the
        // blocks of that run are counted.
        [Fact]
        public void BinaryEvaluationRetriedAtALowerDemandCountsOnlyTheBlocksOfTheRetry()
        {
            const int width = 4096, height = 2100;
            var file = Path.Combine(Path.GetTempPath(), "anafam-" + Guid.NewGuid().ToString("N") + ".sis");
            m_files.Add(file);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, width, height)) { PixelSize = new PixelSize(1, 1, 1) };
            var document = Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
            // A ramp in the upper 1400 rows (about 5.7M voxels, short of the 8M asked for) and a
            // faint 10/11 stripe pattern below.
            var pixels = new byte[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = (byte)(y < 1400 ? x % 256 : 10 + x / 2 % 2);
            Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, width, height), 0, 0, 0));
            var storage = StorageFactory.CreateReadonlyVoxelStorage(document, document.ImageContainer.DefaultImage);
            var request = new calnera.analysis.binaryImageEvaluation.BinaryEvaluationRequest(storage, storage.Extent.Channels[0], null, 0)
            {
                EvaluationAmount = calnera.analysis.preferences.EvaluationScenario.Medium,
                EvaluatorId = calnera.processing.BinaryImageEvaluationIdentifiers.ChannelMathEvaluatorID,
                Settings = new calnera.processing.settings.IProcessingSettings[] { new calnera.processing.settings.ChannelMathSettings() },
            };
            var aggregator = new calnera.processing.data.ExtremaAggregator();

            calnera.analysis.binaryImageEvaluation.BinaryImageEvaluatorUtil.Evaluate<calnera.processing.data.Extrema>(request, aggregator, new NullProgressMonitor());
            storage.Close(null, false, false, new NullProgressMonitor());

            // At least the 8M asked for, and no more than the image with the one-voxel margin each
            // block is read with; the first run's 5.7M counted again would exceed that.
            Assert.InRange(aggregator.GetVoxelCount(), 8L * 1024 * 1024, (long)width * height * 11 / 10);
        }

        // The 2D filter plug-in wraps only filter categories whose filters take 8, 16, 32-bit and
        // float images; the program's filters (the ITK bridge's) take 8 and 16-bit images only.
        [Fact]
        public void FilterPluginWrapsNoCategoryOfFiltersThatLackThirtyTwoBitAndFloatImages()
        {
            var filters = Browser.ExtensionRegistry.Filter.getAllFilter(PixelType.UInt8);
            Assert.NotEmpty(filters);
            Assert.All(filters, f => Assert.Equal(calnera.browser.filter.PixelTypeSupportLevel.Unsupported, f.getPixelTypeSupport().Float32));

            Assert.DoesNotContain(AnalysisCore.AnalysisExtensionRegistry.Operations, d => d.Identifier.StartsWith("calnera.analysis.filter."));
        }

        // Thresholds the document, skeletonizes the one segment and returns the skeleton's mask.
        private RegionMask3D Skeleton(Document document, SkeletonLUT type)
        {
            var pipeline = NewPipeline(document, out var selection);
            var segmenter = AddThresholdSegmenter(pipeline, selection.OutputChannels[0]);
            var morphology = (ObjectMorphologyOperation)Add(pipeline, "calnera.analysis.volume.Morphology").Operation;
            morphology.InputPorts[0].SetConnection(segmenter.OutputPorts[0].Extent.ObjectTags[0]);
            morphology.Method = AdvancedObjectModification.Skeleton;
            morphology.SkeletonType = type;
            var configured = morphology.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);

            Run(pipeline, document);

            using (var commands = document.GetObjectStoreFactory(true).CreateCommands())
            {
                var skeleton = commands.GetObject(Assert.Single(ObjectsTagged(document, morphology.OutputPorts[0].Extent.ObjectTags[0].Name)));
                return skeleton.Bounds.GetRegionMask(commands.GetGeometry(skeleton.Id));
            }
        }

        private Document CreateDocument(byte ground, byte squares, params Rectangle[] rectangles)
        {
            return CreateStack(1, ground, squares, rectangles);
        }

        // The same squares on every plane of a stack.
        private Document CreateStack(int planes, byte ground, byte squares, params Rectangle[] rectangles)
        {
            var file = Path.Combine(Path.GetTempPath(), "anafam-" + Guid.NewGuid().ToString("N") + ".sis");
            m_files.Add(file);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, planes, new Rectangle(0, 0, 32, 32)) { PixelSize = new PixelSize(1, 1, 1) };
            var document = Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
            var pixels = Enumerable.Repeat(ground, 32 * 32).ToArray();
            foreach (var square in rectangles)
                for (int y = square.Top; y < square.Bottom; y++)
                    for (int x = square.Left; x < square.Right; x++)
                        pixels[y * 32 + x] = squares;
            for (int z = 0; z < planes; z++)
                Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), 0, z, 0));
            return document;
        }

        // The input ROI on the document's image, set up as the pipeline file job sets it up.
        private Pipeline NewPipeline(Document document, out SelectionOperation selection)
        {
            var pipeline = new Pipeline(new ErrorHandler(m_errors));
            var input = Add(pipeline, "calnera.analysis.selection");
            selection = (SelectionOperation)input.Operation;
            var image = document.ImageContainer.DefaultImage;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = image.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(image);
            selection.Settings = settings;
            Assert.False(input.Configure().IsError);
            return pipeline;
        }

        private static IntensityThresholdSegmentationOperation AddThresholdSegmenter(Pipeline pipeline, InputId channel, double threshold = 100)
        {
            var segmenter = (IntensityThresholdSegmentationOperation)Add(pipeline, "calnera.analysis.segmentation.IntensityThreshold").Operation;
            segmenter.Channel = channel;
            segmenter.ThresholdValue = threshold;
            var configured = segmenter.Adapter.Configure();
            Assert.False(configured.IsError, configured.Message);
            return segmenter;
        }

        private static OperationAdapter Add(Pipeline pipeline, string operationId)
        {
            var descriptor = AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(operationId);
            Assert.NotNull(descriptor);
            var adapter = new OperationAdapter(descriptor);
            pipeline.Add(adapter);
            return adapter;
        }

        // Saves the pipeline to its file and runs it on the document as the batch job does.
        private void Run(Pipeline pipeline, Document document)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pipeline.xml");
            m_files.Add(file);
            var xml = new XmlDocument();
            new PipelineXml().Save(pipeline, xml, new ErrorHandler(m_errors));
            xml.Save(file);
            var job = new AnalysisPipelineFileJob { PipelineFile = file, DocumentFile = document.FilePath, ReconfigureSelection = true, ErrorHandler = new ErrorHandler(m_errors) };
            Assert.True(job.Run(new NullProgressMonitor()) == AnalysisJobResult.Successful, string.Join("; ", m_errors));
        }

        private static List<long> ObjectsTagged(Document document, string tagName)
        {
            using (var commands = document.GetObjectStoreFactory(true).CreateCommands())
                return commands.GetTagsForName(tagName).SelectMany(tag => commands.GetObjectIdsByTagId(tag.Id)).Distinct().ToList();
        }

        private sealed class ErrorHandler : IErrorHandler
        {
            private readonly List<string> m_errors;

            public ErrorHandler(List<string> errors) => m_errors = errors;

            public void HandleWarning(string warning) { }

            public ErrorSolution HandleError(ErrorDescription error)
            {
                m_errors.Add(error.Message + (error.Exception != null ? " " + error.Exception : ""));
                return null;
            }
        }
    }
}
