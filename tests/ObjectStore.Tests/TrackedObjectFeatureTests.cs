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
    /// <summary>The tracked-object features of the feature provider (104): each spot of a track measured against the spot before it.</summary>
    public class TrackedObjectFeatureTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "trackedfeat-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        [Fact]
        public void SpotsOfATrackAreDisplacedFromTheirPriorSpotAndOthersHaveNoValue()
        {
            FeatureTests.Registry();
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                long first, second, third, alone;
                var scope = new ScopeID(1);
                using (var commands = factory.CreateCommands())
                {
                    long Spot(string name, int x, int y, int t) => commands.InsertObject(new MarkerObject { ScopeID = scope, Name = name, Bounds = new ObjectBounds(x, x, y, y, 0, 0, t, t) });
                    first = Spot("a", 0, 0, 0);
                    second = Spot("b", 3, 0, 1);
                    third = Spot("c", 3, 4, 3);
                    alone = Spot("d", 9, 9, 0);
                    long track = commands.InsertObject(new TrackObject { ScopeID = scope, Name = "cell", Bounds = new ObjectBounds(0, 3, 0, 4, 0, 0, 0, 3) });
                    var layout = new TrackLayout { CenterType = TrackCenterType.CenterOfGeometry };
                    layout.AddSection(new[] { new TrackSpot { Id = first, X = 0, Y = 0, T = 0 }, new TrackSpot { Id = second, X = 3, Y = 0, T = 1 }, new TrackSpot { Id = third, X = 3, Y = 4, T = 3 } });
                    commands.InsertTrackLayout(track, layout);
                    commands.InsertGroupChildren(track, new[] { first, second, third });
                }

                var displacement = new TrackedDisplacementFeatureDescriptor();
                using (var context = FeatureContextFactory.Create(null, factory, null, displacement))
                {
                    // Without an image, pixels count as micrometres (lengths in metres) and frames as the time.
                    var last = displacement.CreateInstance(context, third, CancellationToken.None);
                    Assert.Equal(0, last.GetDoubleValue(0), 12);
                    Assert.Equal(4e-6, last.GetDoubleValue(1), 12);
                    Assert.Equal(4e-6, last.GetDoubleValue(3), 12);
                    Assert.Equal(2, last.GetDoubleValue(4), 9);
                    Assert.Equal(3e-6, displacement.CreateInstance(context, second, CancellationToken.None).GetDoubleValue(3), 12);

                    // The first spot has none before it; an object of no track has no value at all.
                    Assert.Equal(0, displacement.CreateInstance(context, first, CancellationToken.None).GetDoubleValue(3));
                    Assert.Null(displacement.CreateInstance(context, alone, CancellationToken.None));
                }
            }
        }
    }
}
