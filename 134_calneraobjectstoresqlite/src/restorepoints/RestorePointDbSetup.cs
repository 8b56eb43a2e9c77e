/*
 * Keeps restore points for a fixed set of object store tables inside the same SQLite database.
 * Each table's schema is parsed from its CREATE statement into a TableInfo, which names a backup
 * table and, for keyed tables, an association table and a revision table. Tables without a primary
 * key are copied whole for each restore point. Keyed tables get empty stub rows per key and
 * revision, which BEFORE UPDATE/DELETE triggers fill with the old values the first time a row
 * changes. As a result, an unchanged row is stored once and shared between restore points, and
 * restoring and deleting both go through the association table.
 */
using calnera.objectstore.sqlite.database;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace calnera.objectstore.sqlite.restorepoints
{
    public class RestorePointDbSetup
    {
        /// <summary>
        /// Every operation handles these tables in this order. A missing table makes GetTableInfo
        /// throw mid-iteration, after the earlier tables were already changed.
        /// </summary>
        private static readonly string[] m_tablesToBackup = new string[] { "Objects", "Geometries", "Tags", "TrackLayouts", "Meshes", "TraceLayouts", "Objects2Tags", "Parent2Children", "ObjectStyles", "StyleRules" };

        private const string BackupTablePrefix = "RestorePoint_Backup_";
        private const string AssociationTablePrefix = "RestorePoint_Associations_";
        private const string RevisionTablePrevix = "RestorePoint_Revision_";

        /// <summary>
        /// Only creates the backup tables, without restore points or triggers. A table whose backup
        /// table already exists is left untouched.
        /// </summary>
        public static void InitRestorePointTables(ObjectStore objectStore, ILogger logger)
        {
            DbConnection connection = objectStore.DbConnection;
            IEnumerable<TableInfo> tableInfo = GetTableInfos(connection);
            foreach (TableInfo table in tableInfo)
            {
                CreateBackupTable(connection, table);
            }
        }

        public static void EnableBackupMode(ObjectStore objectStore)
        {
            DbConnection connection = objectStore.DbConnection;
            IEnumerable<TableInfo> tableInfo = GetTableInfos(connection);
            foreach (TableInfo table in tableInfo)
            {
                CreateBackupTriggers(connection, table);
            }
        }

        /// <summary>
        /// Draws one new revision number shared by all tables. Then, for each table, it ensures the
        /// backup tables exist, gives unrevisioned rows the new revision, adds stubs, links the
        /// current backup rows to restorePointId and ensures the triggers exist. Stubs must exist
        /// before the association step, which joins on them.
        /// </summary>
        public static void CreateRestorePoint(IObjectStore objectStore, long restorePointId)
        {
            DbConnection connection = objectStore.DbConnection;
            IEnumerable<TableInfo> tableInfo = GetTableInfos(connection);
            long revision = GetNewRevision(connection);           
            foreach (TableInfo table in tableInfo)
            {
                CreateBackupTable(connection, table);
                // Existing revision entries are kept, so only rows that were added, or whose entry
                // was removed by an update or delete, receive the new revision. For example, with
                // new revision 5, a row untouched since revision 3 stays at 3.
                UpdateRevisionForCurrentState(connection, table, revision);
                PutStubsIntoBackupTable(connection, table);
                AssociateWithRestorePoints(connection, table, restorePointId);
                CreateBackupTriggers(connection, table);
            }
        }

        /// <summary>
        /// Increments MaxUsedRevision in Settings and returns it. With no row yet, the UNION ALL
        /// fallback yields 1, and a stored 4 becomes 5. Single throws unless the final SELECT
        /// returns exactly one row.
        /// </summary>
        private static long GetNewRevision(DbConnection db)
        {
            string sql = "CREATE TABLE IF NOT EXISTS [Settings]([Key] TEXT PRIMARY KEY, [IntValue] INTEGER);" +
                         "INSERT OR REPLACE INTO [Settings] ([Key], [IntValue]) VALUES ('MaxUsedRevision', (SELECT [IntValue] + 1 FROM [Settings] WHERE[Key]='MaxUsedRevision' UNION ALL SELECT 1 AS [IntValue])); " +
                         "SELECT[IntValue] FROM[Settings] WHERE[Key] = 'MaxUsedRevision';";
            return db.SqlQueryInt(sql).Single();
        }

        public static void RestoreRestorePoint(IObjectStore objectStore, long restorePointId)
        {
            DbConnection connection = objectStore.DbConnection;
            IEnumerable<TableInfo> tableInfo = GetTableInfos(connection);
            foreach (TableInfo table in tableInfo)
            {
                RestoreTable(connection, table, restorePointId);
            }
        }

        /// <summary>
        /// Errors are logged per table, so the remaining tables are still cleaned up.
        /// </summary>
        public static void DeleteRestorePoint(IObjectStore objectStore, long restorePointId, ILogger logger)
        {
            DbConnection connection = objectStore.DbConnection;
            IEnumerable<TableInfo> tableInfo = GetTableInfos(connection);
            foreach (TableInfo table in tableInfo)
            {
                DeleteData(connection, table, restorePointId, logger);
            }
        }

        private static void DeleteData(DbConnection db, TableInfo table, long restorePointId, ILogger logger)
        {
            try
            {
                string sql;
                if (string.IsNullOrEmpty(table.PrimaryKey))
                {
                    // A keyless table holds full copies tagged with the restore point id, so they
                    // can be deleted directly.
                    sql = $"DELETE FROM {table.BackupTableName} WHERE RestorePointId={restorePointId};";
                }
                else
                {
                    // Drops this restore point's links, then every backup row that no restore
                    // point references any more. A backup row shared by several restore points
                    // survives until the last of them is deleted.
                    sql = $"DELETE FROM {table.RestorePointAssociationTableName} WHERE RestorePointId={restorePointId};" +
                          $"DELETE FROM {table.BackupTableName} WHERE NOT EXISTS " +
                          $"  (SELECT 1 FROM {table.RestorePointAssociationTableName} AS a WHERE {table.BackupTableName}.BackupId=a.BackupId);";
                }
                db.ExecuteSqlCommand(sql);
            }
            catch (Exception e)
            {
                logger.LogError(e, $"Could not delete object restore point data from table {table.BackupTableName}.");
            }
        }

        private static void RestoreTable(DbConnection db, TableInfo table, long restorePointId)
        {
            string sql;
            if (string.IsNullOrEmpty(table.PrimaryKey))
            {
                // A keyless table is emptied and refilled from the copy stored for this restore
                // point. The INSERT relies on ColumnNames being in the table's declared order.
                sql = $"DELETE FROM {table.Name};" +
                      $"INSERT INTO {table.Name} SELECT {string.Join(", ", table.ColumnNames)} FROM {table.BackupTableName} WHERE RestorePointId={restorePointId};";
            }
            else
            {
                // For the SELECT list, the key column is read from the backup table's renamed
                // reference column, for example b.[Objects_Id] for [Id].
                var columnNamesReference = from s in table.ColumnNames
                                           select "b." + ((s == table.PrimaryKey) ? table.PrimaryKeyReference : s);
                // First deletes every row that is not linked to this restore point at an unchanged
                // revision, which removes rows added or updated since. Then it reinserts the
                // captured old values (Backuped=1), skipping keys still present. Finally it
                // restores their revision entries so that later restore points reuse these backup
                // rows.
                sql = $"DELETE FROM {table.Name} WHERE {table.PrimaryKey} NOT IN (" +
                      $"\tSELECT o.id " +
                      $"\tFROM {table.RestorePointAssociationTableName} a " +
                      $"  JOIN {table.BackupTableName} b ON a.BackupId=b.BackupId" +
                      $"  JOIN {table.Name} o ON b.{table.PrimaryKeyReference}=o.{table.PrimaryKey} " +
                      $"  JOIN {table.RevisionTableName} r ON  o.{table.PrimaryKey}=r.Id" +
                      $"\tWHERE a.RestorePointId={restorePointId} AND b.Revision=r.revision); " +

                      $"INSERT OR IGNORE INTO {table.Name} " +
                      $"\tSELECT {string.Join(", ", columnNamesReference)} " +
                      $"\tFROM {table.RestorePointAssociationTableName} a, {table.BackupTableName} b " +
                      $"\tWHERE a.RestorePointId={restorePointId} AND " +
                      $"\t\t  b.Backuped=1 AND a.BackupId=b.BackupId;" +
                      $"INSERT OR IGNORE INTO {table.RevisionTableName} " +
                      $"\tSELECT b.{table.PrimaryKeyReference}, b.Revision " +
                      $"\tFROM {table.RestorePointAssociationTableName} a, {table.BackupTableName} b " +
                      $"\tWHERE a.RestorePointId={restorePointId} AND " +
                      $"\t\t  b.Backuped=1 AND a.BackupId=b.BackupId;";
            }
            db.ExecuteSqlCommand(sql);
        }

        private static void AssociateWithRestorePoints(DbConnection db, TableInfo table, long restorePointId)
        {
            string sql;
            if (string.IsNullOrEmpty(table.PrimaryKey))
            {
                // Copies every current row, prefixed with the restore point id, which matches the
                // backup table's column order.
                sql = $"INSERT INTO {table.BackupTableName} SELECT {restorePointId}, {string.Join(", ", table.ColumnNames)} FROM {table.Name};";
            }
            else
            {
                // Links the restore point to the single backup row matching each current row's key
                // and revision. Rows unchanged across several restore points therefore share one
                // backup row.
                sql = $"INSERT INTO {table.RestorePointAssociationTableName} (RestorePointId, BackupId) " +
                       $"SELECT {restorePointId}, backup.BackupId " +
                       $"FROM {table.Name} AS original " +
                       $"JOIN {table.RevisionTableName} AS revisions ON original.{table.PrimaryKey}=revisions.Id " +
                       $"JOIN {table.BackupTableName} AS backup ON original.{table.PrimaryKey}=backup.{table.PrimaryKeyReference} AND revisions.Revision=backup.Revision;";
            }
            db.ExecuteSqlCommand(sql);
        }

        private static void PutStubsIntoBackupTable(DbConnection db, TableInfo table)
        {
            if (string.IsNullOrEmpty(table.PrimaryKey))
            {
                return;
            }

            // Adds a stub holding only the key and revision, with Backuped 0 and other columns
            // null. The unique key-revision index turns repeats into no-ops.
            string sql = $"INSERT OR IGNORE INTO {table.BackupTableName} ({table.PrimaryKeyReference}, revision) " +
                         $"SELECT t1.{table.PrimaryKey}, t2.Revision " +
                         $"FROM {table.Name} AS t1 JOIN {table.RevisionTableName} AS t2 ON t1.{table.PrimaryKey}=t2.Id;";

            db.ExecuteSqlCommand(sql);
        }

        /// <summary>
        /// Triggers depend on stubs and the revision table, so they are created only for keyed
        /// tables that already have a backup table.
        /// </summary>
        private static void CreateBackupTriggers(DbConnection db, TableInfo table)
        {
            if (!ExistsTable(db, table.BackupTableName))
            {
                return;
            }

            if (string.IsNullOrEmpty(table.PrimaryKey))
            {
                return;
            }

            var sb = new StringBuilder();
            string copyCommand = GetTriggerCopyCommand(table);
            // Before an update, fills the stub with the old values and then removes the revision
            // entry. Later updates therefore leave this backup alone, and the row gets a fresh
            // revision at the next restore point.
            sb.AppendLine($"CREATE TRIGGER IF NOT EXISTS TR_{table.Name}_UPDATE BEFORE UPDATE ON {table.Name} " +
                          $"BEGIN " + copyCommand + $"DELETE FROM {table.RevisionTableName} WHERE Id=OLD.{table.PrimaryKey};" +
                          "END;");
            // Before a delete only the copy runs. The revision entry goes through the ON DELETE
            // CASCADE foreign key when SQLite enforces foreign keys.
            sb.AppendLine($"CREATE TRIGGER IF NOT EXISTS TR_{table.Name}_DELETE BEFORE DELETE ON {table.Name} " +
                          $"BEGIN " + copyCommand +
                          "END;");
            db.ExecuteSqlCommand(sb.ToString());
        }

        private static void CreateBackupTable(DbConnection db, TableInfo table)
        {
            // An existing backup table is taken to mean the association and revision tables exist
            // too, so none of them is recreated.
            if (ExistsTable(db, table.BackupTableName))
            {
                return;
            }

            var sb = new StringBuilder();
            sb.AppendLine($"CREATE TABLE {table.BackupTableName} ({string.Join(", ", table.BackupColumnDefinitions)});");
            if (string.IsNullOrEmpty(table.PrimaryKey))
            {
                sb.AppendLine($"CREATE INDEX IDX_{table.Name}_RestorePoints ON {table.BackupTableName} (RestorePointId);");
            }
            else
            {
                // Allows one backup row per key and revision, which the INSERT OR IGNORE stubs
                // rely on.
                sb.AppendLine($"CREATE UNIQUE INDEX IDX_{table.BackupTableName} ON {table.BackupTableName}({table.PrimaryKeyReference}, Revision);");
                sb.AppendLine($"CREATE TABLE {table.RestorePointAssociationTableName} (RestorePointId INTEGER, BackupId INTEGER);");
                sb.AppendLine($"CREATE INDEX IDX_{table.Name}_RestorePoints ON {table.RestorePointAssociationTableName} (RestorePointId);");
                sb.AppendLine($"CREATE INDEX IDX_{table.Name}_Backups ON {table.RestorePointAssociationTableName} (BackupId);");
                sb.AppendLine($"CREATE TABLE {table.RevisionTableName} (Id INTEGER PRIMARY KEY, Revision INTEGER, FOREIGN KEY (Id) REFERENCES {table.Name}({table.PrimaryKey}) ON DELETE CASCADE);");
            }
             db.ExecuteSqlCommand(sb.ToString());          
        }

        /// <summary>
        /// Builds the UPDATE shared by both triggers. It copies OLD's non-key columns into the
        /// unfilled stub for OLD's key and marks it Backuped, but only while the row's revision
        /// entry matches a backup row. Once the stub is filled or the entry is gone, the UPDATE
        /// changes nothing.
        /// </summary>
        private static string GetTriggerCopyCommand(TableInfo table)
        {
            return "UPDATE [" + table.BackupTableName + "] SET [Backuped]=1, " +
                   string.Join(", ", table.ColumnNames.Except(Enumerable.Repeat(table.PrimaryKey, 1)).Select(c => c + "=OLD." + c + " ")) +
                   $"WHERE {table.PrimaryKeyReference}=OLD.{table.PrimaryKey} AND [Backuped]=0 AND EXISTS " +
                   "  (SELECT 1 FROM [" + table.RevisionTableName + "] AS r " +
                   $"   JOIN [{table.Name}] AS o ON r.[Id]=o.{table.PrimaryKey} " +
                   $"   JOIN [{table.BackupTableName}] AS b ON o.{table.PrimaryKey}=b.{table.PrimaryKeyReference}" +
                   "   WHERE r.[Id]=OLD." + table.PrimaryKey + " AND r.[Revision]=b.[Revision]);";
        }

        private static IEnumerable<TableInfo> GetTableInfos(DbConnection db)
        {
            foreach (string tableToBackup in m_tablesToBackup)
            {
                TableInfo tableInfo = GetTableInfo(db, tableToBackup);
                yield return tableInfo;
            }
        }

        internal static TableInfo GetTableInfo(DbConnection db, string original)
        {
            if (!ExistsTable(db, original))
            {
                throw new InvalidOperationException("Table '" + original + "' does not exist.");
            }

            var result = new TableInfo
            {
                Name = original,
                BackupTableName = BackupTablePrefix + original,
                RestorePointAssociationTableName = AssociationTablePrefix + original,
                RevisionTableName = RevisionTablePrevix + original,
            };

            string sql = "SELECT sql FROM sqlite_master WHERE type='table' AND name='" + original + "';";
            string createTableStatement = db.SqlQueryString(sql).FirstOrDefault();
            if (string.IsNullOrEmpty(createTableStatement))
            {
                throw new Exception("Could not find create table statement for table '" + original + "'");
            }

            // The column list runs from the first '(' after the table name up to the last ')' of
            // the statement.
            int tableNameIndex = createTableStatement.IndexOf(original, StringComparison.OrdinalIgnoreCase);
            if (tableNameIndex < 0)
            {
                throw new Exception("Could not find table name in create statement for table '" + original + "'.");
            }
            int columnDefinitionStart = createTableStatement.IndexOf('(', tableNameIndex);
            int columnDefinitionEnd = createTableStatement.LastIndexOf(')');
            if (columnDefinitionStart < tableNameIndex || columnDefinitionEnd < columnDefinitionStart)
            {
                throw new Exception("Could not find column definition for table " + original + ".");
            }
            string columnDefinition = createTableStatement.Substring(columnDefinitionStart + 1, columnDefinitionEnd - columnDefinitionStart - 1);

            // Definitions are split on commas, and FOREIGN KEY clauses are dropped so they are not
            // copied into the backup table.
            result.ColumnDefinitions = columnDefinition.Split(',').Where(s => !s.ToLower().Contains("foreign key")).ToArray();
            // Takes the first word of each definition without brackets and rebrackets it. For
            // example, ' [Id] INTEGER PRIMARY KEY' gives [Id].
            var columnNamesWithoutBrackets = result.ColumnDefinitions.Select(s => Regex.Match(s, "[\\s\\[]*([^\\s\\]]*)[\\s\\]]").Groups[1].Value);
            result.ColumnNames = columnNamesWithoutBrackets.Select(n => "[" + n + "]").ToArray();

            // The first definition mentioning PRIMARY KEY decides the key. Without one, the table
            // is handled as keyless.
            string primaryKeyDefinition = result.ColumnDefinitions.FirstOrDefault(expression => expression.ToLower().Contains("primary key"));
            if (string.IsNullOrEmpty(primaryKeyDefinition))
            {
               result.BackupColumnDefinitions = new string[] { "RestorePointId INTEGER" }
                  .Concat(result.ColumnDefinitions)
                  .ToArray();
            }
            else
            {
                // For Objects with ' [Id] INTEGER PRIMARY KEY', the key becomes [Id] and the
                // reference [Objects_Id]. Its definition becomes ' [Objects_Id] INTEGER ' without
                // PRIMARY KEY, because one key has a backup row per revision.
                string primaryKey = primaryKeyDefinition.Trim().Split(' ').First().Trim(new char[] { '[', ']' });
                result.PrimaryKey = "[" + primaryKey + "]";
                string primaryKeyReference = original + "_" + primaryKey;
                result.PrimaryKeyReference = "[" + primaryKeyReference + "]";

                string referenceKeyDefinition = primaryKeyDefinition.Replace(primaryKey, primaryKeyReference);
                var regex = new Regex("primary key", RegexOptions.IgnoreCase);
                referenceKeyDefinition = regex.Replace(referenceKeyDefinition, string.Empty);

                // NOT NULL is stripped because a stub holds only the key and the revision.
                var backupColumnDefinition = result.ColumnDefinitions
                   .Select(c => (c == primaryKeyDefinition) ? referenceKeyDefinition : c)
                   .Select(c => new Regex("not null", RegexOptions.IgnoreCase).Replace(c, string.Empty));
                // BackupId identifies a backup row for the association table, and Backuped records
                // whether a trigger has filled the stub.
                result.BackupColumnDefinitions = new string[] { "[BackupId] INTEGER PRIMARY KEY", "[Revision] INTEGER", "[Backuped] INTEGER DEFAULT 0" }
                   .Concat(backupColumnDefinition)
                   .ToArray();
            }
            return result;
        }

        private static void UpdateRevisionForCurrentState(DbConnection db, TableInfo table, long revision)
        {
            if(string.IsNullOrEmpty(table.PrimaryKey))
            {
                return;
            }

            string sql = $"INSERT OR IGNORE INTO {table.RevisionTableName} SELECT {table.PrimaryKey}, {revision} FROM {table.Name};";
            db.ExecuteSqlCommand(sql);
        }

        private static bool ExistsTable(DbConnection db, string tableName)
        {
           return db.SqlQueryInt("SELECT count(1) FROM sqlite_master WHERE type='table' AND name='" + tableName + "';").FirstOrDefault() > 0;
        }
    }
}
