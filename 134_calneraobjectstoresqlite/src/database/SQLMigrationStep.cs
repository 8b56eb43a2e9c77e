/*
 * Runs one migration as raw SQL, gated by two optional count queries: a positive result from
 * SkipExecute skips the step, and DoExecute, when set, must return a positive value for the
 * migration to run. After the migration runs, the schema version is recorded through
 * MigrationHelper unless UpdateSchemaVersion is false.
 */
using System;
using System.Data.Common;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
    internal class SQLMigrationStep : IMigrationStep
    {
        public bool UpdateSchemaVersion { get; set; } = true;

        public SQLMigrationStep(string version, string migrations) 
        {
            Version = version;
            Migration = migrations;
        }

        public string Version { get; set; }

        public bool Required { get; set; }

        public string Migration { get; set; }
        
        public string SkipExecute { get; set; }

        public string DoExecute { get; set; }

        public void Execute(DbConnection db)
        {
            if (CheckSkipExecute(db))
                return;

            if (CheckDoExecute(db))
            {
                db.ExecuteSqlCommand(Migration);
                if (UpdateSchemaVersion)
                    MigrationHelper.UpdateSchemaVersion(db, Version);
            }
        }

        /// <summary>
        /// An empty query, or one that returns no rows or a value of zero or less, never skips the
        /// step.
        /// </summary>
        private bool CheckSkipExecute(DbConnection db)
        {
            if (string.IsNullOrEmpty(SkipExecute))
                return false;

            var queryResult = db.SqlQueryLong(SkipExecute).FirstOrDefault();
            return queryResult > 0;
        }

        /// <summary>
        /// Without a DoExecute query the step runs; with one, no rows or a value of zero or less
        /// prevents it.
        /// </summary>
        private bool CheckDoExecute(DbConnection db)
        {
            if (string.IsNullOrEmpty(DoExecute))
                return true;

            var queryResult = db.SqlQueryLong(DoExecute).FirstOrDefault();
            return queryResult > 0;
        }
    }
}
