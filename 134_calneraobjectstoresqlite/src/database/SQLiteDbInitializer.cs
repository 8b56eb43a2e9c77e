/*
 * Decides which schema migrations an SQLite database needs and runs them in order.
 * GetMigrationsCore finds the starting point, which is either the last migration-history entry or,
 * for a database without history, a baseline schema step. It then walks a switch whose cases fall
 * through with goto, so each version yields every later step up to LatestDBVersion. GetMigrations
 * cuts the sequence after the step that matches a requested target version. Steps are produced
 * lazily, so InitializeDatabase executes each one before the next is created, and on a read-only
 * connection it only checks whether any required step is pending.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
    internal class SQLiteDbInitializer
    {
        /// <summary>
        /// Schema version a fresh database is created at and where the migration chain ends; the
        /// switch also uses it as a case label.
        /// </summary>
        public const string LatestDBVersion = "2.7";

        /// <summary>
        /// Yields 1 only when table {0} exists and has no index {1}: the first branch counts the
        /// table as 0 or 1, the second gives 1 when the index is absent, and MIN combines them. For
        /// example, a present table with a present index gives MIN(1, 0) = 0.
        /// </summary>
        private const string SQL_HasTableWithoutIndex = @"
            SELECT MIN(c1) FROM (
                SELECT count(1) AS c1 FROM sqlite_master WHERE type='table' AND name='{0}'
                UNION ALL
            SELECT CASE count(1) WHEN 0 THEN 1 ELSE 0 END AS c1  FROM sqlite_master WHERE type='index' AND name='{1}' AND tbl_name='{0}');";

        public void InitializeDatabase(DbConnection connection, string version)
        {
            var migrations = GetMigrations(connection, version);
            // A read-only database is left unchanged. Opening fails only if a step marked Required
            // is pending; optional steps are ignored.
            if (IsReadonly(connection))
            {
                // FirstOrDefault stops at the first required step, so later steps and their
                // HasTable lookups are never produced.
                var requiredMigration = migrations.FirstOrDefault(m => m.Required);
                if (requiredMigration != null)
                {
                    throw new MigrationRequiredException("Cannot open database read-only. Migration to " + requiredMigration.Version + " required.");
                }

                return;
            }

            // Each step executes before the iterator resumes, so connection checks made while
            // building later steps, such as the HasTable call for 1.10, see the schema left by the
            // earlier steps.
            foreach (var migration in migrations)
            {
                migration.Execute(connection);
            }
        }

        private IEnumerable<IMigrationStep> GetMigrations(DbConnection connection, string version)
        {
            foreach (var step in GetMigrationsCore(connection, version))
            {
                yield return step;

                // Stops after the step whose Version equals the requested version, including that
                // step. For example, no history and version "1.14" yields the 1.12 baseline, then
                // 1.13 and 1.14, and stops; an empty or unmatched version runs the chain to its
                // end.
                if (step.Version == version)
                {
                    break;
                }
            }
        }

        private IEnumerable<IMigrationStep> GetMigrationsCore(DbConnection connection, string versionString)
        {
            string schemaVersion;
            if (!MigrationHelper.HasMigrationHistory(connection))
            {
                // A database with no history and no target version gets the full latest schema in
                // one step and no further migrations.
                if (string.IsNullOrEmpty(versionString))
                {
                    yield return new SQLMigrationStep(LatestDBVersion, Resources.sqlite) { Required = true };
                    yield break;
                }

                // Requested versions from 1.12 up to but excluding 2.0 start from the 1.12
                // baseline. Anything else, including unparsable strings and versions of 2.0 or
                // above, starts from 1.5 and is migrated forward from there.
                if (Version.TryParse(versionString, out var version) && version >= new Version("1.12") && version < new Version("2.0"))
                {
                    // find valid fallback - 1.12 is basically 1.4 but has "__migration__" table
                    schemaVersion = "1.12";
                    yield return new SQLMigrationStep("1.12", Resources.sqlite_1_12) { Required = true };
                }
                else
                {
                    schemaVersion = "1.5";
                    yield return new SQLMigrationStep("1.5", Resources.sqlite_1_5) { Required = true, UpdateSchemaVersion = false };

                }
            }
            else
            {
                // The starting point is the newest migration-history entry; an empty history, or
                // one whose last entry has no version, is rejected.
                var migration = MigrationHelper.GetMigrations(connection).LastOrDefault();
                if (migration == null || string.IsNullOrEmpty(migration.Version))
                {
                    throw new Exception("Unknown database format");
                }

                schemaVersion = migration.Version;
            }

            // Each case yields its steps and jumps to the next version's case, so entering at any
            // supported version runs every later step. Two paths exist, 1.5 through 1.11 and 1.12
            // through 1.15, and both join at 2.0.
            switch (schemaVersion)
            {
                // older versions not supported
                case "1.0":
                case "1.1":
                case "1.2":
                case "1.3":
                case "1.4":
                    throw new Exception("Unsupported database format.");

                case "1.5":
                    yield return new SQLMigrationStep("1.6", Resources.migrate_1_6) { UpdateSchemaVersion = false };
                    goto case "1.6";

                case "1.6":
                    yield return new SQLMigrationStep("1.7", Resources.migrate_1_7) { UpdateSchemaVersion = false };
                    goto case "1.7";

                case "1.7":
                    yield return new SQLMigrationStep("1.8", Resources.migrate_1_8) { UpdateSchemaVersion = false };
                    goto case "1.8";

                case "1.8":
                    // The 1.8a to 1.8c steps carry SQL condition queries in SkipExecute and
                    // DoExecute rather than precomputed booleans, built from MigrationHelper
                    // queries or SQL_HasTableWithoutIndex.
                    yield return new SQLMigrationStep("1.8a", Resources.migrate_1_8a)
                    {
                        SkipExecute = MigrationHelper.HasIndexQuery("Idx_Features_Double", "Features_Double"),
                        UpdateSchemaVersion = false
                    };

                    yield return new SQLMigrationStep("1.8b", Resources.migrate_1_8b)
                    {
                        DoExecute = MigrationHelper.HasTableQuery("RestorePoint_Associations_Geometries"),
                        SkipExecute = MigrationHelper.HasTableQuery("RestorePoint_Associations_SignedDistanceFields"),
                        UpdateSchemaVersion = false
                    };

                    yield return new SQLMigrationStep("1.8c", Resources.migrate_1_8c)
                    {
                        DoExecute = string.Format(SQL_HasTableWithoutIndex, "RestorePoint_Associations_Geometries", "IDX_Geometries_Backups"),
                        UpdateSchemaVersion = false
                    };

                    yield return new SQLMigrationStep("1.9", Resources.migrate_1_9)
                    {
                        Required = true,
                        UpdateSchemaVersion = false
                    };

                    goto case "1.9";

                case "1.9":
                    // HasTable is evaluated only when the iterator reaches this point, after all
                    // earlier steps have run.
                    yield return new Migration_1_10()
                    {
                        CreateRestorePointTables = MigrationHelper.HasTable(connection, "RestorePoint_Associations_Geometries"),
                    };
                    goto case "1.10";

                case "1.10":
                    yield return new Migration_1_11();
                    goto case "1.11";

                case "1.11":
                    yield return new Migration_2_0();
                    goto case "2.0";

                case "1.12":
                    yield return new SQLMigrationStep("1.13", Resources.migrate_1_13) { Required = true };
                    goto case "1.13";

                case "1.13":
                    yield return new SQLMigrationStep("1.14", Resources.migrate_1_14) { Required = true };
                    goto case "1.14";

                case "1.14":
                    yield return new SQLMigrationStep("1.15", Resources.migrate_1_15) { Required = true };
                    goto case "1.15";

                case "1.15":
                    yield return new Migration_2_0();
                    goto case "2.0";

                case "2.0":
                    // Both 2.1 scripts are wrapped in one MigrationStepGroup, and the second runs
                    // only under the restore-point table condition.
                    var group = new List<SQLMigrationStep>
                    {
                        //2.1: fill empty identifiers
                        new SQLMigrationStep("2.1", Resources.migrate_2_1) { Required = true, UpdateSchemaVersion = false },
                        new SQLMigrationStep("2.1", Resources.migrate_2_1_restorepoints) { DoExecute = MigrationHelper.HasTableQuery("RestorePoint_Associations_Geometries"), Required = true, UpdateSchemaVersion = false }
                    };
                    yield return new MigrationStepGroup(group);
                    goto case "2.1";

                case "2.1":
                    yield return new Migration_2_1a();
                    yield return new Migration_2_2();
                    goto case "2.2";

                case "2.2":
                    yield return new SQLMigrationStep("2.3", Resources.migrate_2_3) { Required = false, UpdateSchemaVersion = true };
                    goto case "2.3";

                case "2.3":
                    yield return new SQLMigrationStep("2.4", Resources.migrate_2_4) { Required = false, UpdateSchemaVersion = true };
                    goto case "2.4";

                case "2.4":
                    yield return new SQLMigrationStep("2.5", Resources.migrate_2_5_aggregationstore) { Required = false, UpdateSchemaVersion = true };
                    goto case "2.5";

                case "2.5":
                    yield return new SQLMigrationStep("2.6", Resources.migrate_2_6_aggregationstore) { Required = false, UpdateSchemaVersion = true };
                    goto case "2.6";

                case "2.6":
                    yield return new SQLMigrationStep(LatestDBVersion, Resources.migrate_2_7_aggregationstore) { Required = false, UpdateSchemaVersion = true };
                    break;

                // A database already at LatestDBVersion needs no steps.
                case LatestDBVersion:
                    break;

                default:
                    // Any other 2.x version, such as one newer than LatestDBVersion, is accepted
                    // with no steps; every other version throws UnsupportedSchemaVersionException.
                    if (schemaVersion.StartsWith("2.") == true)
                    {
                        yield break;
                    }

                    throw new UnsupportedSchemaVersionException(schemaVersion);
            }
        }

        /// <summary>
        /// Only an SQLiteConnection can report read-only; any other DbConnection is treated as
        /// writable.
        /// </summary>
        private bool IsReadonly(DbConnection connection)
            => connection is SQLiteConnection sqlite && sqlite.IsReadOnly(null);

    }
}
