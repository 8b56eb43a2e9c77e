using System.Data.Common;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
    internal class Migration_2_2 : IMigrationStep
    {
        public string Version => "2.2";
        public bool Required => false;

        /// <summary>
        /// Every step is guarded by a schema check, so running it again on a migrated database only
        /// re-stamps the version.
        /// </summary>
        public void Execute(DbConnection db) {
            // ObjectStore 4.6 - added "Application" to ObjectStoreInfo ("__calnera__")
            if (!MigrationHelper.HasTableColumn(db, "__calnera__", "Application")) {
                db.ExecuteSqlCommand(Resources.migrate_2_2_application);
            }
            // ObjectStore 4.6 - added "__metadata__" to store store-version number and other potential metadata
            if (!MigrationHelper.HasTable(db, "__metadata__")) {
                db.ExecuteSqlCommand(Resources.migrate_2_2_metadata);
            }

            // add foreign keys between *FeatureValues* and *RestorePoint* tables
            if (!MigrationHelper.HasForeignKeys(db, "FeatureValues"))
            {
                using (var transaction = db.BeginTransaction())
                {
                    // get schema_version before changing the schema
                    var initialSchemaVersion = db.SqlQueryInt("PRAGMA schema_version;").First();

                    db.ExecuteSqlCommand(Resources.migrate_2_2_features);

                    // update schema version to invalidate cache
                    var updatedSchemaVersion = initialSchemaVersion + 1;
                    // Raising schema_version makes other connections reload their cached schema
                    // after migrate_2_2_features has changed sqlite_master.
                    db.ExecuteSqlCommand($"PRAGMA schema_version={updatedSchemaVersion};");

                    // restore writing to sqlite_master tables
                    db.ExecuteSqlCommand("PRAGMA writable_schema=OFF;");

                    transaction.Commit();
                }
            }

            // This runs even when every step above was skipped, so the stored version always ends
            // at 2.2.
            MigrationHelper.UpdateSchemaVersion(db, Version);
        }
    }
}
