namespace calnera.objectstore.sqlite.restorepoints
{
    /// <summary>
    /// Names and column details of a backed-up table and of the tables holding its restore point
    /// data.
    /// </summary>
    internal class TableInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// Bracketed key column name; null or empty for tables without a primary key.
        /// </summary>
        public string PrimaryKey { get; set; }

        /// <summary>
        /// Bracketed backup column holding the original key, named table_key, such as [Objects_Id].
        /// </summary>
        public string PrimaryKeyReference { get; set; }

        public string[] ColumnNames { get; set; }

        public string[] ColumnDefinitions { get; set; }

        public string[] BackupColumnDefinitions { get; set; }

        public string BackupTableName { get; set; }

        public string RestorePointAssociationTableName { get; set; }

        public string RevisionTableName { get; set; }
    }
}
