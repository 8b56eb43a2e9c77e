using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.aggregation;
using calnera.objectstore.sqlite.database;
using calnera.objectstore.sqlite.queries;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace calnera.objectstore.sqlite
{
    /// <summary>
    /// Wraps one connection factory and hands out stores, command sets and queryable stores that
    /// all share it; revision and save operations apply only when that factory is the SQLite one.
    /// </summary>
    public class ObjectStoreFactory : IObjectStoreFactory, IHasAggregationStoreFactory
    {
        private IDbConnectionFactory m_connectionFactory;
        private IAggregationStoreFactory m_aggregationStoreFactory;
        private CreateFactoryFlags m_flags;

        private ObjectStoreFactory(IDbConnectionFactory connectionFactory, CreateFactoryFlags flags)
        {
            m_connectionFactory = connectionFactory;
            // Null when the connection factory does not also build aggregation stores;
            // AggregationStoreFactory then returns null.
            m_aggregationStoreFactory = connectionFactory as IAggregationStoreFactory;
            m_flags = flags;
        }

        public CreateFactoryFlags Flags
        {
            get
            {
                return m_flags;
            }
        }

        public bool UseAnalysis
        {
            get { return (m_flags & CreateFactoryFlags.UseAnalysis) == CreateFactoryFlags.UseAnalysis; }
        }

        public Version SchemaVersion
        {
            get
            {
                return m_connectionFactory.SchemaVersion;
            }
        }

        /// <summary>
        /// Each call opens a new connection from the shared factory.
        /// </summary>
        public IObjectStore CreateStore()
        {
            return new ObjectStore(this, m_connectionFactory.CreateConnection());
        }

        public IObjectStoreCommands CreateCommands()
        {
            // The commands object receives the new store together with a true flag.
            return new ObjectStoreCommands(CreateStore(), true);
        }

        /// <summary>
        /// Get the schemaversion for the given filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>A schemaversion if successful, nullptr if an error happened</returns>
        public static Version GetSchemaVersion(string filename)
        {
            // Any failure, including a missing or unreadable file or a malformed version string,
            // is reported as null rather than thrown.
            try 
            {
                // Opened read-only so that asking for the version cannot change the file.
                using (var factory = new SQLiteDbConnectionFactory(filename, null, CreateFactoryFlags.ReadOnly, true))
                {
                    string versionString = factory.GetSchemaVersionNoInitialize();
                    // A file without a stored version string yields null.
                    return versionString != null ? new Version(versionString) : null;
                }
            }
            catch 
            {
                return null;
            }
        }

		/// <summary>
		/// Create an objectstore-Factory from the given filename. If the file exists it will be opened with read/write access and
		/// loaded into memory.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
        public static ObjectStoreFactory FromSQLiteFile(string filename, CreateFactoryFlags flags = CreateFactoryFlags.None)
        {
            if (filename == null) throw new ArgumentNullException("filename");
            if (filename.Length == 0) throw new ArgumentException("filename must not be empty");
            // The final true marks the first argument as a file name, as opposed to a full
            // connection string.
            return new ObjectStoreFactory(new SQLiteDbConnectionFactory(filename, null, flags, true), flags);
        }

		/// <summary>
		/// Create an objectstore-Factory from the given SQLite-Connection-String.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
        public static ObjectStoreFactory FromSQLiteConnectionString(string connectionString, CreateFactoryFlags flags = CreateFactoryFlags.None)
        {
            if (connectionString == null) throw new ArgumentNullException("connectionString");
            if (connectionString.Length == 0) throw new ArgumentException("filename must not be empty");
            // Same factory as for files, but false makes the string be used as a connection
            // string.
            return new ObjectStoreFactory(new SQLiteDbConnectionFactory(connectionString, null, flags, false), flags);
        }


		/// <summary>
		/// Create a new and in memory SQLite database, that stores all data in a temporary file.
		/// </summary>
		/// <param name="flags"></param>
		/// <returns></returns>
        public static ObjectStoreFactory FromTempSQLiteFile(CreateFactoryFlags flags = CreateFactoryFlags.None)
        {
            // A null file name with the file flag set asks the connection factory for a temporary
            // file.
            return new ObjectStoreFactory(new SQLiteDbConnectionFactory(null, null, flags, true), flags);
        }

		/// <summary>
		/// Create a new SQLite datastore that resides purely in memory.
		/// </summary>
		/// <returns></returns>
        public static ObjectStoreFactory FromMemory()
        {
            // ":memory:" is SQLite's name for a database held only in memory, so nothing is
            // written to disk.
            return FromSQLiteFile(":memory:");
        }

		/// <summary>
		/// Create a new versioned SQLite database that stores all data in an object store of the given version.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="version"></param>
		/// <param name="flags"></param>
		/// <returns></returns>
        public static ObjectStoreFactory CreateVersionedSQLiteFile(string filename, string version, CreateFactoryFlags flags = CreateFactoryFlags.None)
        {
            // Versioning is forced on here whatever the caller passed.
            var factory = new SQLiteDbConnectionFactory(filename, version, flags | CreateFactoryFlags.Versioning, true);
            // The connection is opened at once so the file and its schema exist before the factory
            // is returned.
            factory.CreateConnection();
            // The returned factory's own flags are None, so UseAnalysis and Flags do not reflect
            // the flags passed in.
            return new ObjectStoreFactory(factory, CreateFactoryFlags.None); 
        }

        /// <summary>
        /// Open a new versioned SQLite database that stores all data in an object store of the given version.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="version"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static ObjectStoreFactory OpenVersionedSQLiteFile(string filename, string version, CreateFactoryFlags flags = CreateFactoryFlags.None)
        {
            var factory = new SQLiteDbConnectionFactory(filename, version, flags, true);
            // Opening a connection now surfaces a missing or incompatible file before the factory
            // is handed out.
            factory.CreateConnection();
            return new ObjectStoreFactory(factory, flags);
        }

        public static string LatestDBVersion
        {
            // Newest schema version this code knows; it matches the last migration resources,
            // which run up to 2.7.
            get { return "2.7"; }
        }

		#region IVersionedObjectStoreFactory Members

        public long LatestRevision
        {
            get 
            {
                SQLiteDbConnectionFactory connectionFactory = m_connectionFactory as SQLiteDbConnectionFactory;
                if (connectionFactory != null)
                {
                    return connectionFactory.LatestRevision;
                }
                // Non-SQLite factories keep no revisions and report 0.
                return 0;
            }
        }

        public IEnumerable<Revision> Revisions
        {
            get 
            {
                SQLiteDbConnectionFactory connectionFactory = m_connectionFactory as SQLiteDbConnectionFactory;
                if (connectionFactory != null)
                {
                    return connectionFactory.Revisions;
                }
                return Enumerable.Empty<Revision>();
            }
        }

		#region IObjectStoreFactory Members

		/// <summary>
		/// Save the changes to the file. This method is critical as only this method actually saves a new "Revision" of the loaded objectstore file.
		/// </summary>
        public void SaveChanges()
        {
            SQLiteDbConnectionFactory connectionFactory = m_connectionFactory as SQLiteDbConnectionFactory;
            if (connectionFactory != null)
            {
                connectionFactory.SaveChanged();
            }
        }

		/// <summary>
		/// Close the Objectstore-file and release all resources that were needed.
		/// </summary>
		/// <param name="saveChanges"></param>
		/// <param name="progress"></param>
		public void Close(bool saveChanges, IProgress<string> progress = null)
        {
            SQLiteDbConnectionFactory connectionFactory = m_connectionFactory as SQLiteDbConnectionFactory;
            if (connectionFactory != null)
            {
                connectionFactory.Close(saveChanges, progress);
            }
        }

		/// <summary>
		/// Reset the factory and release all loaded objects and connections.
		///
		/// Unsaved changes will be lost!
		/// </summary>
		public void Reset()
        {
            SQLiteDbConnectionFactory connectionFactory = m_connectionFactory as SQLiteDbConnectionFactory;
            if (connectionFactory != null)
            {
                connectionFactory.Reset();
            }
        }

		/// <summary>
		/// Rollback to the last saved revision.
		/// </summary>
		public void Rollback()
        {
            SQLiteDbConnectionFactory connectionFactory = m_connectionFactory as SQLiteDbConnectionFactory;
            if (connectionFactory != null)
            {
                connectionFactory.Rollback();
            }
        }

		/// <summary>
		/// Close and dispose the objectstore.
		/// </summary>
		/// <remarks>
		/// Starting with version 2.4 this method no longer stores the changes to the objectstore. Please use the "Close"-Method. instead
		/// </remarks>
		public void Dispose()
        {
            // Safe to call twice: the field is cleared after the first dispose. Later calls that
            // need the connection factory will then fail.
            if (m_connectionFactory != null)
            {
                m_connectionFactory.Dispose();
                m_connectionFactory = null;
            }
        }

		#endregion IObjectStoreFactory Members

		#endregion IVersionedObjectStoreFactory Members
        #region IObjectStoreFactory2 Members

        public IAggregationStoreFactory AggregationStoreFactory
        {
            get { return m_aggregationStoreFactory; }
        }

        public IQueryableObjectStore CreateQueryableObjectStore()
        {
            return new NativeQueries(this, m_connectionFactory.CreateConnection());
        }


        #endregion
    }
}
