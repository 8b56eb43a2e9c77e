using calnera.objectstore.aggregation;
using calnera.objectstore.sqlite.aggregation;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Reflection;

namespace calnera.objectstore.sqlite.database
{
    internal class SQLiteDbConnectionFactory : IDbConnectionFactory, IDisposable, IAggregationStoreFactory
    {
        /// <summary>
        /// Either a file path, when m_isFilename is true, or a complete connection string used
        /// verbatim; a filename factory may hold null here, which opens the bare "file:" URI
        /// instead of a named file.
        /// </summary>
        private readonly string m_filenameOrConnectionString;
        /// <summary>
        /// Bit flags tested with HasFlag; they steer read-only mode, file creation, transactions,
        /// delete purging and post-close cleanup.
        /// </summary>
        private readonly CreateFactoryFlags m_flags;
        private readonly bool m_isFilename;
        /// <summary>
        /// Guards only the one-time initialisation in CheckConnection; no other member takes this
        /// lock.
        /// </summary>
        private readonly object m_syncRoot = new object();

        #region CTOR
        public SQLiteDbConnectionFactory(string filenameOrConnectionString, string version, CreateFactoryFlags flags, bool isFilename)
        {
            m_filenameOrConnectionString = filenameOrConnectionString;
            m_flags = flags;
            m_isFilename = isFilename;
            // Target schema version handed to SQLiteDbInitializer; an empty string lets a database
            // without migration history start at the latest schema.
            m_initVersion = version;
        }
        #endregion

        /// <summary>
        /// The single connection opened by CheckConnection and handed out by CreateConnection and
        /// the store factories; it is null before first use and after Close or Dispose.
        /// </summary>
        private SQLiteConnection? m_connection;
        /// <summary>
        /// The open transaction while UseTransaction holds; SaveChanged, Rollback and Reset replace
        /// it with a fresh one, so writes are always grouped.
        /// </summary>
        private DbTransaction? m_transaction;
        /// <summary>
        /// Set in CheckConnection's finally block, so it becomes true even when migration throws;
        /// Close reads it to decide whether to purge deleted objects.
        /// </summary>
        private bool m_initialized = false;
        private bool m_isDisposed = false;
        /// <summary>
        /// Parsed from the newest row of the version table after initialisation; it stays null
        /// until then.
        /// </summary>
        private Version? m_schemaVersion;

        /// <summary>
        /// Schema version of the database.
        /// </summary>
        public Version? SchemaVersion => m_schemaVersion;


        public DbConnection CreateConnection()
        {
            // Opens and initialises the shared connection on first use; the returned object is
            // that same connection, not a new one per call.
            CheckConnection();

            return m_connection;
        }


        private string m_initVersion = string.Empty;

        /// <summary>
        /// Returns the current SchemaVersion of the connection.
        /// </summary>
        internal string? GetSchemaVersionNoInitialize()
        {
            // Reuses the live connection when there is one; any query error, such as a missing
            // version table, yields null instead of throwing.
            if (m_connection != null)
            {
                try
                {
                    // Get Schema
                    return GetSchemaVersion(m_connection);
                }
                catch
                {
                    return null;
                }
            }

            // Create an own connection
            using (var connection = HasFlag(CreateFactoryFlags.Create) && m_isFilename && m_filenameOrConnectionString != null
                ? new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = m_filenameOrConnectionString, ReadOnly = true }.ConnectionString, true)
                : InternalCreateConnection())
            {
                // Without a live connection, a temporary one is opened here and disposed at the
                // end of the using block. With the Create flag and a filename, a plain read-only
                // connection string is built, so that InternalCreateConnection, which would call
                // SQLiteConnection.CreateFile on that path, is not used.
                try
                {

                    connection.Open();

                    // Get Schema
                    return GetSchemaVersion(connection);
                }
                catch
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Commits any pending changes to the store.
        /// </summary>
        public void SaveChanged()
        {
            // Does nothing when KeepUncommitted is set or no transaction is open. Otherwise the
            // revision row is written inside the same transaction, so it commits together with the
            // changes.
            if (UseTransaction && m_transaction != null)
            {
                UpdateRevisions();
                m_transaction.Commit();
                m_transaction.Dispose();
                // A new transaction begins right away, so later writes are grouped again until the
                // next SaveChanged, Rollback or Close.
                m_transaction = m_connection!.BeginTransaction();
            }
        }


        /// <summary>
        /// Saves the specified in any pending changes and disposes any database link.
        /// </summary>
        /// <param name="saveChanges">true to save the, otherwise any pending changes are discarded.</param>
        /// <param name="progress">Indicator of progress if this will work for a while</param>
        public void Close(bool saveChanges, IProgress<string>? progress)
        {
            progress?.Report("Closing objects");

            // Handle transaction
            if (m_transaction != null)
            {
                // Only a saving close records a revision. A discarding close rolls back everything
                // written since the last SaveChanged.
                if (saveChanges)
                {
                    progress?.Report("Saving objects");
                    UpdateRevisions();
                    m_transaction.Commit();
                }
                else
                {
                    m_transaction.Rollback();
                }

                m_transaction.Dispose();
                m_transaction = null;
            }

            if (m_connection != null)
            {
                // Purging runs only on an initialised, writable connection and only without
                // DisableDeleteOptimization. It happens after the commit or rollback above,
                // outside any transaction.
                if (m_initialized && m_filenameOrConnectionString != null && !m_connection.IsReadOnly(null) && !HasFlag(CreateFactoryFlags.DisableDeleteOptimization))
                {
                    PermanentDeleteStorageObjects(m_connection, progress);
                }

                m_connection.Close();
                m_connection.Dispose();
                m_connection = null;

                if (HasFlag(CreateFactoryFlags.DisableCleanup))
                {
                    return;
                }

                // Forces a garbage collection and waits for finalizers, so objects still tied to
                // the closed connection are finalised before Close returns; DisableCleanup skips
                // this step.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public void Reset()
        {
            try
            {
                // An unsupported schema version is tolerated because the database is about to be
                // wiped; CheckConnection's finally block still leaves the connection open and
                // marked initialised.
                CheckConnection();
            }
            catch (UnsupportedSchemaVersionException)
            {

            }


            // finish any transaction
            if (m_transaction != null)
            {
                // The pending transaction is committed rather than rolled back, because SQLite
                // refuses to run VACUUM inside an open transaction.
                m_transaction.Commit();
                m_transaction.Dispose();
                m_transaction = null;
            }

            // Enable database reset
            m_connection!.SetConfigurationOption(SQLiteConfigDbOpsEnum.SQLITE_DBCONFIG_RESET_DATABASE, true);

            // Clear Database
            using (var command = m_connection.CreateCommand())
            {
                // With SQLITE_DBCONFIG_RESET_DATABASE enabled, SQLite's VACUUM empties the
                // database instead of compacting it; the option is switched off again afterwards
                // so later VACUUMs behave normally.
                command.CommandType = System.Data.CommandType.Text;
                command.CommandText = "VACUUM";
                command.ExecuteNonQuery();
            }

            // Disable database reset
            m_connection.SetConfigurationOption(SQLiteConfigDbOpsEnum.SQLITE_DBCONFIG_RESET_DATABASE, false);

            // Init Database
            var init = new SQLiteDbInitializer();
            // The emptied database has no migration history, so the initializer rebuilds the
            // schema for m_initVersion, and the stored version is then read again.
            init.InitializeDatabase(m_connection!, m_initVersion);

            var schemaVersion = GetSchemaVersion(m_connection!);
            // new Version throws when no version row exists, because schemaVersion is then null.
            m_schemaVersion = new Version(schemaVersion!);

            // start a new transaction
            if (UseTransaction)
            {
                m_transaction = m_connection.BeginTransaction();
            }
        }

        public void Rollback()
        {
            // Discards everything since the last commit and begins a new transaction. With no
            // transaction open, because KeepUncommitted is set or nothing is connected yet,
            // nothing happens.
            if (m_transaction != null)
            {
                m_transaction.Rollback();
                m_transaction.Dispose();
                m_transaction = m_connection!.BeginTransaction();
            }
        }


        /// <summary>
        /// Removes Objects rows flagged IsDeleted, then Tags no longer linked through Objects2Tags,
        /// then the mesh rows below. Any SQL error is swallowed, so Close still goes on to dispose
        /// the connection.
        /// </summary>
        private void PermanentDeleteStorageObjects(SQLiteConnection connection, IProgress<string>? progress)
        {
            try
            {
                // Delete Objects that have been deleted
                var sqlCommand = "DELETE FROM [Objects] WHERE([IsDeleted] = 1);";
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText = sqlCommand;
                    command.ExecuteNonQuery();

                    // Clear Tags
                    if (!HasFlag(CreateFactoryFlags.DisableDeleteOptimization))
                    {
                        sqlCommand = @"DELETE FROM Tags WHERE NOT EXISTS(SELECT 1 FROM Objects2Tags AS O2T WHERE O2T.Tag_Id = Tags.Id);";
                        command.CommandText = sqlCommand;
                        command.ExecuteNonQuery();
                    }

                    // Clear Meshes and the TrackLayouts
                    progress?.Report("Clearing Meshes from Objects. This may take a while.");
                    // A mesh row is kept only when an object with the same Id has Type_Id 70;
                    // every other mesh row is deleted.
                    sqlCommand = @"DELETE FROM Meshes WHERE Id NOT IN (SELECT o.Id FROM Objects o WHERE o.Type_Id IS 70);";
                    command.CommandText = sqlCommand;
                    command.ExecuteNonQuery();

                }
            }
            catch
            {
            }

        }

        #region Create Connection
        private void CheckConnection()
        {
            // Fast path without locking once initialised. The check is repeated inside the lock so
            // that concurrent first callers initialise only once.
            if (m_initialized)
            {
                return;
            }

            lock (m_syncRoot)
            {
                if (m_initialized)
                {
                    return;
                }

                // A connection left over from an earlier attempt is neither reopened nor
                // reinitialised.
                if (m_connection != null)
                {
                    return;
                }

                m_initialized = false;

                m_connection = InternalCreateConnection();
                m_connection.Open();


                bool isReadonly = m_connection.IsReadOnly(null);
                using (var command = m_connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;

                    var sqlInit = "";
                    var needsAutoVacuum = false;

                    if (!isReadonly)
                    {
                        command.CommandText = @"PRAGMA auto_vacuum";
                        var autoVacuumScalar = command.ExecuteScalar() as long?;
                        needsAutoVacuum = autoVacuumScalar != 1;
                    }

                    if (needsAutoVacuum)
                    {
                        sqlInit += @"PRAGMA auto_vacuum = FULL;";
                    }

                    sqlInit += @"PRAGMA foreign_keys = ON;";
                    sqlInit += @"PRAGMA recursive_triggers = ON;";
                    // A negative cache_size is counted in KiB, so -200000 asks for about 200,000
                    // KiB (roughly 195 MiB) of page cache.
                    sqlInit += @"PRAGMA cache_size = -200000;";

                    command.CommandText = sqlInit;
                    command.ExecuteNonQuery();

                    // Limit the depth of nested triggers
                    m_connection.SetLimitOption(SQLiteLimitOpsEnum.SQLITE_LIMIT_TRIGGER_DEPTH, 2);
                }

                // The finally block starts the transaction and marks the factory initialised even
                // when migration or version parsing throws, so the exception reaches the caller
                // with the connection still open.
                try
                {
                    // Initialize Database
                    var db = new SQLiteDbInitializer();
                    db.InitializeDatabase(m_connection, m_initVersion);


                    // Get Schema
                    var schemaVersion = GetSchemaVersion(m_connection);
                    m_schemaVersion = new Version(schemaVersion!);
                }
                finally
                {
                    // Start transaction
                    if (UseTransaction)
                    {
                        m_transaction = m_connection.BeginTransaction();
                    }

                    m_initialized = true;
                }
            }
        }


        /// <summary>
        /// In filename mode the connection string allows nested transactions and takes ReadOnly
        /// from the flag; for a non-null path, the Create flag makes SQLiteConnection.CreateFile
        /// create the file before connecting. In connection-string mode the string is used
        /// unchanged, and the ReadOnly and Create flags have no effect here.
        /// </summary>
        private SQLiteConnection InternalCreateConnection()
        {
            string connectionString;

            if (m_isFilename)
            {
                var builder = new SQLiteConnectionStringBuilder();
                builder.Flags |= SQLiteConnectionFlags.AllowNestedTransactions;
                builder.ReadOnly = HasFlag(CreateFactoryFlags.ReadOnly);

                if (m_filenameOrConnectionString != null)
                {

                    builder.DataSource = m_filenameOrConnectionString;

                    if (HasFlag(CreateFactoryFlags.Create))
                    {
                        SQLiteConnection.CreateFile(m_filenameOrConnectionString);
                    }
                }
                else
                {
                    builder.FullUri = "file:"; // force temp-file
                }

                connectionString = builder.ConnectionString;
            }
            else
            {
                connectionString = m_filenameOrConnectionString;
            }

            return new SQLiteConnection(connectionString, true);
        }
        #endregion Create Connection

        /// <summary>
        /// True unless KeepUncommitted is set; in that mode no transaction is opened and
        /// SaveChanged does nothing.
        /// </summary>
        private bool UseTransaction => !HasFlag(CreateFactoryFlags.KeepUncommitted);

        #region Metadata
        /// <summary>
        /// Gets the latest revision id (timestamp)
        /// </summary>
        /// <value>The latest revision.</value>
        public long LatestRevision
        {
            get
            {
                // Returns 0 when not connected, when the revisions table is absent, or when it is
                // empty, because MAX over no rows gives DBNull, which fails the long pattern.
                if (m_connection == null)
                {
                    return 0;
                }

                if (!MigrationHelper.HasTable(m_connection, "__revisions__"))
                {
                    return 0;
                }

                using (var dbCommand = m_connection.CreateCommand())
                {
                    dbCommand.CommandText = "SELECT MAX(Id) FROM __revisions__;";

                    return dbCommand.ExecuteScalar() is long revision
                        ? revision
                        : 0;
                }
            }
        }

        /// <summary>
        /// Gets all stored revisions.
        /// </summary>
        /// <value>The revisions.</value>
        public IEnumerable<Revision> Revisions
        {
            get
            {
                // Empty when not connected or when there is no revisions table. Columns are read
                // by position in the order of the SELECT.
                if (m_connection == null)
                {
                    return Array.Empty<Revision>();
                }

                if (!MigrationHelper.HasTable(m_connection, "__revisions__"))
                {
                    return Array.Empty<Revision>();
                }


                const string sqlCommand = @"SELECT [Id], [Timestamp], [Application], [MajorVersion], [MinorVersion], [PatchVersion] FROM __revisions__;";
                return m_connection.SqlQuery(sqlCommand, record =>
                {
                    return new Revision
                    (
                        record.GetInt64(0),
                        record.GetInt64(1),
                        record.GetString(2),
                        record.GetInt64(3),
                        record.GetInt64(4),
                        record.GetInt64(5)
                    );
                });
            }
        }


        /// <summary>
        /// True only when every bit of frag is also set in m_flags; for example, with m_flags =
        /// Create | ReadOnly, HasFlag(Create) is true.
        /// </summary>
        private bool HasFlag(CreateFactoryFlags frag)
        {
            return (m_flags & frag) == frag;
        }


        private void UpdateRevisions()
        {
            // Silently skipped for databases without the revisions table.
            if(!MigrationHelper.HasTable(m_connection!, "__revisions__"))
            {
                return;
            }

            var appInfo = GetApplicationInfo();

            using (var dbCommand = m_connection!.CreateCommand())
            {
                dbCommand.CommandText = $"INSERT INTO __revisions__(\"Timestamp\", Application, MajorVersion, MinorVersion, PatchVersion) VALUES ({DateTimeOffset.Now.ToUnixTimeSeconds()}, @application, {appInfo.majorVersion}, {appInfo.minorVersion}, {appInfo.patchVersion});";
                dbCommand.Parameters.AddWithValue("@application", appInfo.Name ?? string.Empty);

                dbCommand.ExecuteNonQuery();

            }
        }

        /// <summary>
        /// The name comes from the assembly's AssemblyProductAttribute, with a fixed fallback name;
        /// major, minor and patch come from the assembly version's Major, Minor and Build. If
        /// reading fails, the partly filled struct is returned, so any unread numbers stay 0.
        /// </summary>
        private static AppInfo GetApplicationInfo()
        {
            var app = new AppInfo();

            try
            {
                var assembly = typeof(SQLiteDbConnectionFactory).Assembly;
                var attribute = assembly.GetCustomAttribute<AssemblyProductAttribute>();
                app.Name = attribute?.Product ?? "Vision4D";
                app.majorVersion = assembly.GetName().Version!.Major;
                app.minorVersion = assembly.GetName().Version!.Minor;
                app.patchVersion = assembly.GetName().Version!.Build;

                return app;
            }
            catch
            {
                return app;
            }
        }

        private record struct AppInfo
        {
            public string? Name;
            public int majorVersion;
            public int minorVersion;
            public int patchVersion;
        }

        /// <summary>
        /// Gets the database model version.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>
        /// Schema version of the datasource.
        /// </returns>
        private static string? GetSchemaVersion(SQLiteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                // Takes the most recently inserted row by rowid. The result is null when the table
                // is empty or the value is not text, and the query throws if the table does not
                // exist.
                const string query = "SELECT [Version] FROM [__calnera__] ORDER BY rowid DESC LIMIT 1";
                command.CommandText = query;
                return command.ExecuteScalar() as string;
            }
        }

        #endregion

        /// <summary>
        /// Both store factories force initialisation first, then share the single connection and
        /// the schema version read at that time.
        /// </summary>
        IAggregationStore IAggregationStoreFactory.CreateStore()
        {
            CheckConnection();

            return new AggregationStore(m_connection!, m_schemaVersion);
        }

        IAggregationStoreCommands IAggregationStoreFactory.CreateCommands()
        {
            CheckConnection();

            return new AggregationStoreCommands(m_connection!, m_schemaVersion);
        }

        #region IDisposable
        /// <summary>
        /// Unlike Close, this rolls back pending changes, writes no revision and purges nothing. It
        /// runs once; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    if (m_transaction != null)
                    {
                        m_transaction.Rollback();
                        m_transaction.Dispose();
                        m_transaction = null;
                    }

                    if (m_connection != null)
                    {
                        m_connection.Close();
                        m_connection.Dispose();
                        m_connection = null;
                    }
                }

                m_isDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
        #endregion
    }

}
