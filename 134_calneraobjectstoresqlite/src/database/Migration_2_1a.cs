/*
 * Upgrades an SQLite store to version 2.1 in two independent steps. If the Objects backup table
 * exists but no Settings table does, it creates Settings and stores the highest Revision from the
 * existing backup tables as MaxUsedRevision. Because Settings then exists, a later run skips this
 * step. It then drops the update and delete triggers of Objects and TrackLayouts whose backup
 * table is absent. Every table lookup goes through HasTable, which queries sqlite_master.
 */
using System.Data.Common;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
    internal class Migration_2_1a : IMigrationStep
    {
        /// <summary>
        /// Runs as one script. Each MAX over an empty table is NULL, and COALESCE turns the overall
        /// result into 0. Only backup tables that exist are inserted at {0}.
        /// </summary>
        const string c_useDbRevisions = @"
-- create settings table
CREATE TABLE IF NOT EXISTS [Settings](
    [Key] TEXT PRIMARY KEY, 
    [IntValue] INTEGER);

-- store maximum used revision number in this settings table
INSERT OR REPLACE INTO [Settings] ([Key], [IntValue]) VALUES (
    'MaxUsedRevision', 
    (SELECT COALESCE(MAX([Revision]), 0) FROM (
{0}
    ))
);
";

        /// <summary>
        /// These are the candidate sources for MaxUsedRevision; each one is queried only if
        /// HasTable finds it, so a missing backup table is left out of the script rather than
        /// making it fail.
        /// </summary>
        static readonly string[] c_backupTables = {
            "RestorePoint_Backup_Geometries",
            "RestorePoint_Backup_Meshes",
            "RestorePoint_Backup_Objects",
            "RestorePoint_Backup_ObjectStyles",
            "RestorePoint_Backup_StyleRules",
            "RestorePoint_Backup_Tags",
            "RestorePoint_Backup_TraceLayouts",
            "RestorePoint_Backup_TrackLayouts"
        };

        public string Version => "2.1";
        public bool Required => false;

        public void Execute(DbConnection db) {
            // 1.) Migrate to 2.1: setting MaxUsedRevision
            if (HasTable(db, "RestorePoint_Backup_Objects") && !HasTable(db, "Settings")) {
                var selects = c_backupTables.Where(t => HasTable(db, t))
                    .Select(t => "        SELECT MAX([Revision]) AS [Revision] FROM [" + t + "]");
                // Example: if only the Objects and Tags backups exist, {0} becomes two SELECT MAX
                // lines joined by UNION ALL. The outer check guarantees at least the Objects
                // select, so the subquery is never empty.
                db.ExecuteSqlCommand(string.Format(c_useDbRevisions, string.Join(" UNION ALL\n", selects)));
            }

            // 2.) Migrate to 2.1: 
            // - remove backup triggers where the respective backup table does not exist
            ValidateTriggers(db, "RestorePoint_Backup_Objects", new[] { "TR_Objects_UPDATE", "TR_Objects_DELETE" });
            ValidateTriggers(db, "RestorePoint_Backup_TrackLayouts", new[] { "TR_TrackLayouts_UPDATE", "TR_TrackLayouts_DELETE" });
        }

        /// <summary>
        /// Does nothing when the backup table exists; otherwise all named triggers are dropped in
        /// one command, and IF EXISTS lets triggers that are already gone pass without error.
        /// </summary>
        static void ValidateTriggers(DbConnection db, string targetTable, params string[] triggers) {
            if (HasTable(db, targetTable)) {
                return;
            }

            var dropTriggers = string.Concat(triggers.Select(trigger => "DROP TRIGGER IF EXISTS " + trigger + ";"));
            db.ExecuteSqlCommand(dropTriggers);
        }

        static bool HasTable(DbConnection db, string table) {
            string sqlStatement = "SELECT count(1) FROM sqlite_master WHERE type='table' AND name=@p0;";
            return db.SqlQueryInt(sqlStatement, table).Single() != 0;
        }
    }
}
