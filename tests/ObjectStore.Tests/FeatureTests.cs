using System;
using System.IO;
using System.Linq;
using System.Threading;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.sqlite;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>A document of the tests: its objects live in one SQLite store.</summary>
    internal class TestDocument : IDocument
    {
        public TestDocument(IObjectStoreFactory factory) { Factory = factory; }
        public IObjectStoreFactory Factory { get; }
        public IImageContainer ImageContainer => null;
        public string FilePath => null;
    }

    internal class TestDocumentStorage : IStoreFactoryProvider
    {
        public IObjectStoreFactory GetObjectStoreFactory(IDocument document, bool useAnalysis) => (document as TestDocument)?.Factory;
        public IFeatureStoreFactory GetFeatureStoreFactory(IDocument document, bool useAnalysis) => null;
    }

    /// <summary>A stored compute feature, rebuilt while the registry starts.</summary>
    internal class StoredComputeFeature : ICustomFeatureStorage
    {
        public System.Collections.Generic.IEnumerable<CustomFeatureDefinition> GetCustomFeatures() => new[]
        {
            new CustomFeatureDefinition { FactoryId = calnera.objectstore.features.impl.ComputeFeatureDescriptorFactory.ID, FeatureId = "stored.compute", Name = "Ratio",
                Parameter = "{\"FeatureA\":\"id\",\"ValueA\":0,\"FeatureB\":\"id\",\"ValueB\":0}", Version = "3.1" }
        };

        public void SetCustomFeatures(System.Collections.Generic.IEnumerable<CustomFeatureDefinition> customFeatures) { }
    }

    public class FeatureTests : IDisposable
    {
        private static readonly object s_sync = new object();
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "objfeat-" + Guid.NewGuid().ToString("N") + ".db");

        /// <summary>
        /// The registry with the tests' storage; made anew on each call, because the tests of the
        /// program's start configure the process-wide registry through the integration plug-in.
        /// </summary>
        internal static FeatureRegistry Registry()
        {
            lock (s_sync)
            {
                FeatureRegistry.Stop();
                FeatureRegistry.UseConfiguration(builder => builder.UseStorageProvider(new TestDocumentStorage()));
                return FeatureRegistry.Instance;
            }
        }

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        [Fact]
        public void RegistryStartsWithAStoredFeatureWhoseFactoryAsksForTheRegistry()
        {
            lock (s_sync)
            {
                FeatureRegistry.Stop();
                FeatureRegistry.UseConfiguration(builder => builder.UseStorageProvider(new TestDocumentStorage()).UseCustomFeatureStorage(new StoredComputeFeature()));
                Assert.NotNull(FeatureRegistry.Instance.GetFeatureDescriptor(IdFeatureDescriptor.ID));
            }
            Registry();
        }

        [Fact]
        public void UnsetBooleanValueStaysUnsetWhenStoredAndRead()
        {
            var types = new[] { ValueDataType.Boolean };
            var stored = GenericFeature.FromBytes(types, new GenericFeature(types).ToBytes());
            Assert.Null(stored.TryGetBool(0));
        }

        [Fact]
        public void BuiltInFeaturesOfStoredObjectsAreComputedThroughTheRegistry()
        {
            var registry = Registry();
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                long cell, spot;
                using (var commands = factory.CreateCommands())
                {
                    var scope = new ScopeID(1);
                    cell = commands.InsertObject(new SegmentObject { Name = "cell", Bounds = new ObjectBounds(0, 4, 0, 4, 0, 0, 0, 0), ScopeID = scope });
                    spot = commands.InsertObject(new MarkerObject { Name = "spot", Bounds = new ObjectBounds(2, 2, 2, 2, 0, 0, 0, 0), ScopeID = scope });
                    commands.AddTag(new[] { cell }, commands.FindCreateTag("nuclei", scope).Id);
                }

                var descriptors = new[] { NameFeatureDescriptor.ID, ObjectTypeFeatureDescriptor.ID, TagsFeatureDescriptor.ID, IdFeatureDescriptor.ID }
                    .Select(id => registry.GetFeatureDescriptor(id)).ToArray();
                Assert.DoesNotContain(null, descriptors);

                using (var context = FeatureContextFactory.Create(null, factory, null, descriptors))
                {
                    var cellFeatures = FeatureLoader.Load(context, cell, descriptors, CancellationToken.None);
                    var spotFeatures = FeatureLoader.Load(context, spot, descriptors, CancellationToken.None);

                    Assert.Equal("cell", cellFeatures[0].GetStringValue(0));
                    Assert.Equal("spot", spotFeatures[0].GetStringValue(0));
                    Assert.NotEqual(cellFeatures[1].GetStringValue(0), spotFeatures[1].GetStringValue(0));
                    Assert.Equal("nuclei", cellFeatures[2].GetStringValue(0));
                    Assert.Equal("", spotFeatures[2].GetStringValue(0));
                    Assert.Equal(spot, spotFeatures[3].GetInt64Value(0));
                }
            }
        }

        [Fact]
        public void ProviderFeaturesOfStoredObjectsReadThroughTheirMemberIndices()
        {
            Registry();
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                long cell, group;
                using (var commands = factory.CreateCommands())
                {
                    var scope = new ScopeID(1);
                    cell = commands.InsertObject(new SegmentObject { Name = "cell", Bounds = new ObjectBounds(2, 5, 10, 11, 0, 2, 0, 0), ScopeID = scope });
                    long other = commands.InsertObject(new SegmentObject { Name = "other", Bounds = new ObjectBounds(0, 0, 0, 0, 0, 0, 0, 0), ScopeID = scope });
                    group = commands.InsertObject(new GroupObject { Name = "group", Bounds = new ObjectBounds(0, 5, 0, 11, 0, 2, 0, 0), ScopeID = scope });
                    commands.InsertGroupChildren(group, new[] { cell, other });
                }

                var boundingBox = new BoundingBoxPixelFeatureDescriptor();
                var childCount = new ChildCountFeatureDescriptor();
                using (var context = FeatureContextFactory.Create(null, factory, null, new IFeatureDescriptor<IFeature>[] { boundingBox, childCount }))
                {
                    var box = FeatureLoader.Load(context, new[] { cell }, boundingBox, CancellationToken.None).Single();
                    Assert.Equal(4, box.GetInt64Value(6));      // SizeX
                    Assert.Equal(3, box.GetInt64Value(8));      // SizeZ
                    Assert.Equal(10.5, box.GetDoubleValue(10)); // CenterY
                    Assert.Equal(24, box.GetInt64Value(13));    // Volume
                    Assert.Equal("4", box.GetStringValue(6));

                    var children = FeatureLoader.Load(context, new[] { group }, childCount, CancellationToken.None).Single();
                    Assert.Equal(2, children.GetInt64Value(0));
                }
            }
        }

        [Fact]
        public void TableSortsPlaneNumbersByValue()
        {
            var comparer = calnera.objectstoreui.data.ObjectReferenceFeatureLoader.FindComparer(new PlaneFeatureDescriptor(), 0);
            var planes = new System.Collections.Generic.List<IFeature> { new PlaneFeature { Z1 = 10, Z2 = 10 }, new PlaneFeature { Z1 = 9, Z2 = 10 } };

            planes.Sort(comparer);

            Assert.Equal(9, planes[0].GetInt64Value(0));
            Assert.Equal(10, planes[1].GetInt64Value(0));
        }

        [Fact]
        public void CroftonCountsOnlyTheBorderPixelsOfAFilledSquareAsDiagonalCrossings()
        {
            // A filled 5 x 5 square: 9 pixels lack an upper-right and 9 a lower-right neighbour.
            CroftonFeatureDescriptor.CalculateCroftonCircumference(RegionMask.Full(new Bounds2D(2, 2, 6, 6)),
                out long area, out long horizontal, out long vertical, out long diagonal);

            Assert.Equal(25L, area);
            Assert.Equal(5L, horizontal);
            Assert.Equal(5L, vertical);
            Assert.Equal(18L, diagonal);
        }
    }
}
