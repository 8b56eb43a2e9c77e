using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.sqlite;
using Xunit;

namespace ObjectStore.Tests
{
    public class SQLiteStoreTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "objstore-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            if (File.Exists(m_file))
                File.Delete(m_file);
        }

        [Fact]
        public void ObjectsStoredInAFileReadBackAfterReopen()
        {
            long regionId, markerId;
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                using (var commands = factory.CreateCommands())
                {
                    var mask = RegionMask.Full(new Bounds2D(2, 3, 6, 5));
                    var region = new RegionObject { Name = "cell", Bounds = new ObjectBounds(2, 6, 3, 5, 4, 4, 0, 0), Color = 0xff00 };
                    regionId = commands.InsertObject(region);
                    region.Id = regionId;
                    commands.InsertGeometry(new RegionMaskGeometry(mask, 4) { Parent = region });

                    var marker = new MarkerObject { Name = "spot", Bounds = new ObjectBounds(9, 9, 8, 8, 1, 1, 0, 0) };
                    markerId = commands.InsertObject(marker);
                    marker.Id = markerId;
                    commands.InsertGeometry(new PointFGeometry(new Point3D(9, 8, 1), new Point3DF(0.25f, 0.5f, 0f)) { Parent = marker });
                }
                factory.Close(true);
            }

            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            using (var commands = factory.CreateCommands())
            {
                var region = commands.GetObject(regionId);
                Assert.IsType<RegionObject>(region);
                Assert.Equal("cell", region.Name);
                Assert.Equal(new ObjectBounds(2, 6, 3, 5, 4, 4, 0, 0), region.Bounds);
                var geometry = Assert.IsType<RegionMaskGeometry>(commands.GetGeometry(regionId).Single());
                Assert.Equal(4, geometry.Z);
                Assert.Equal(15, geometry.RegionMask.GetVoxelCount());
                Assert.True(geometry.RegionMask.Contains(6, 5));

                var point = Assert.IsType<PointFGeometry>(commands.GetGeometry(markerId).Single());
                Assert.Equal(0.25f, point.Location.X);
                Assert.Equal(9, point.Bounds.X1);
            }
        }
    }
}
