using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.sqlite;
using calnera.objectstore.sqlite.database;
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

        [Fact]
        public void StyleRuleOfATagReadsBackWithItsTagAfterReopen()
        {
            long tagId;
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                using (var commands = factory.CreateCommands())
                {
                    var scope = new ScopeID(3);
                    var segment = new SegmentObject { Name = "nucleus", Bounds = new ObjectBounds(0, 1, 0, 1, 0, 0, 0, 0), ScopeID = scope };
                    long id = commands.InsertObject(segment);
                    tagId = commands.FindCreateTag("nuclei", scope).Id;
                    commands.AddTag(new[] { id }, tagId);
                    commands.InsertStyleRule(tagId, scope, "{\"color\":\"#ff0000\"}");
                }
                factory.Close(true);
            }

            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            using (var commands = factory.CreateCommands())
            {
                var rule = commands.GetTagStyleRules(tagId).Single();
                Assert.Equal("nuclei", rule.Tag.Name);
                Assert.Equal(3, rule.InternalScopeId);
                Assert.Equal("{\"color\":\"#ff0000\"}", rule.Style);
            }
        }

        [Fact]
        public void ChangesClosedWithoutSavingAreDropped()
        {
            long keptId;
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                using (var commands = factory.CreateCommands())
                    keptId = commands.InsertObject(new MarkerObject { Name = "kept" });
                factory.Close(true);
            }
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                using (var commands = factory.CreateCommands())
                {
                    commands.DeleteObject(keptId);
                    commands.InsertObject(new MarkerObject { Name = "dropped" });
                }
                factory.Close(false);
            }

            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            using (var commands = factory.CreateCommands())
                Assert.Equal(new[] { "kept" }, commands.GetObjects().Select(o => o.Name));
        }

        [Fact]
        public void OlderFileIsMigratedToTheLatestLayoutOnOpen()
        {
            CreateFileRecordedAs("2.4", dropAggregationTables: true);

            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                using (var commands = factory.CreateCommands())
                    Assert.Equal(new Version(ObjectStoreFactory.LatestDBVersion), factory.SchemaVersion);
                factory.Close(true);
            }

            Assert.Equal(new Version(ObjectStoreFactory.LatestDBVersion), ObjectStoreFactory.GetSchemaVersion(m_file));
            using (var connection = Open())
            using (var command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type='table' AND name LIKE 'Aggregation%'", connection))
                Assert.Equal(4L, command.ExecuteScalar());
        }

        [Theory]
        [InlineData("3.1", typeof(UnsupportedSchemaVersionException))]
        [InlineData("1.3", typeof(Exception))]
        public void UnknownRecordedVersionsAreRefused(string version, Type expected)
        {
            CreateFileRecordedAs(version, dropAggregationTables: false);

            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
                Assert.IsType(expected, Record.Exception(() => factory.CreateCommands().Dispose()));
        }

        [Theory]
        [InlineData("2.4", false)]
        [InlineData("2.0", true)]
        public void ReadOnlyOpenNeverMigratesAndRefusesARequiredStep(string version, bool refused)
        {
            CreateFileRecordedAs(version, dropAggregationTables: false);

            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file, CreateFactoryFlags.ReadOnly | CreateFactoryFlags.KeepUncommitted))
            {
                var error = Record.Exception(() => factory.CreateCommands().Dispose());
                Assert.Equal(refused, error is MigrationRequiredException);
                if (!refused)
                    Assert.Null(error);
            }
            Assert.Equal(new Version(version), ObjectStoreFactory.GetSchemaVersion(m_file));
        }

        /// <summary>
        /// A store in the current layout whose history says it was last written at the given version.
        /// </summary>
        private void CreateFileRecordedAs(string version, bool dropAggregationTables)
        {
            using (var factory = ObjectStoreFactory.FromSQLiteFile(m_file))
            {
                factory.CreateCommands().Dispose();
                factory.Close(true);
            }
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = (dropAggregationTables
                    ? "DROP TABLE AggregationStatistics; DROP TABLE AggregationFeatures; DROP TABLE AggregationRegions; DROP TABLE AggregationRuns;"
                    : "") + "DELETE FROM __calnera__; INSERT INTO __calnera__ (Version, Application) VALUES (@version, 'test');";
                command.Parameters.AddWithValue("@version", version);
                command.ExecuteNonQuery();
            }
        }

        private SQLiteConnection Open()
        {
            var connection = new SQLiteConnection("Data Source=" + m_file);
            connection.Open();
            return connection;
        }
    }
}
