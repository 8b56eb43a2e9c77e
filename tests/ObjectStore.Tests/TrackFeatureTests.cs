using System;
using System.IO;
using System.Threading;
using calnera.objectstore;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using calnera.objectstore.sqlite;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>The track features of the feature provider, computed from the graph of a stored track's layout.</summary>
    public class TrackFeatureTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "trackfeat-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        [Fact]
        public void LengthAndStraightnessOfATrackFollowItsSpots()
        {
            var registry = FeatureTests.Registry();
            TrackFeatures.RegisterAll(registry);
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                long track;
                using (var commands = factory.CreateCommands())
                {
                    var scope = new ScopeID(1);
                    track = commands.InsertObject(new TrackObject { ScopeID = scope, Name = "cell", Bounds = new ObjectBounds(0, 3, 0, 4, 0, 0, 0, 2) });
                    // Three pixels to the right, then four down: 7 pixels long, 5 from start to end.
                    var layout = new TrackLayout { CenterType = TrackCenterType.CenterOfGeometry };
                    layout.AddSection(new[] { new TrackSpot { Id = 1, X = 0, Y = 0, T = 0 }, new TrackSpot { Id = 2, X = 3, Y = 0, T = 1 }, new TrackSpot { Id = 3, X = 3, Y = 4, T = 2 } });
                    commands.InsertTrackLayout(track, layout);
                }

                var length = registry.GetFeatureDescriptor(TrackLengthFeatureDescriptor.ID);
                var straightness = registry.GetFeatureDescriptor(TrackStraightnessFeatureDescriptor.ID);
                Assert.False(straightness.IsObjectSupported((byte)ObjectTypes.Marker));

                var descriptors = new[] { length, straightness };
                using (var context = FeatureContextFactory.Create(null, factory, null, descriptors))
                {
                    var features = FeatureLoader.Load(context, track, descriptors, CancellationToken.None);

                    // Lengths come in metres, as the program gives lengths: 7 pixels of a micrometre.
                    Assert.Equal(7e-6, features[0].GetDoubleValue(2), 12);
                    Assert.Equal(5.0 / 7.0, features[1].GetDoubleValue(0), 6);
                }
            }
        }
    }
}
