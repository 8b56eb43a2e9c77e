using calnera.objectstore.features;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading;

namespace calnera.objectstore.sqlite.features
{
    /// <summary>Implementation of the <see cref="IFeatureStoreFactory" /> sitting on top of an external sqlite database</summary>
    public class ExternalFeatureStoreFactory : IFeatureStoreFactory
    {
      /// <summary>Name of Table with cached features values</summary>
      private const string Table_CachedFeatureValues = "CachedFeatureValues";
      /// <summary>Name of Table with registered features</summary>
      private const string Table_Features = "Features";

      /// <summary>Feature cache to use for generating features</summary>
      private readonly IFeatureCache m_featureCache;
      /// <summary>Transaction for database actions</summary>
      private SQLiteTransaction? m_transaction;
      /// <summary>Connection to sqlite database</summary>
      private SQLiteConnection? m_connection;
      /// <summary>Sqlite specific implementation of the <see cref="IFeatureStore" /></summary>
      private DbFeatureStore? m_featureStore;
      /// <summary>Filename of the external database</summary>
      private string? m_fileName;
      /// <summary>Synchronization object</summary>
      private readonly object m_syncRoot = new();

      /// <summary>Creates an instance of <see cref="ExternalFeatureStoreFactory" /></summary>
      /// <param name="featureCache">feature cache to use for generating features</param>
      /// <param name="fileName">The file of the sqlite database to use as external feature store, or null for a temporary database</param>
      public ExternalFeatureStoreFactory(IFeatureCache featureCache, string? fileName)
      {
        m_featureCache = featureCache;
        m_fileName = fileName;
      }

      /// <inheritdoc />
      public IFeatureStore FeatureStore
      {
        get
        {
          // The connection opens on first access to FeatureStore; the version argument is not
          // used.
          CheckConnection(null);
          return m_featureStore!;
        }
      }

      public bool IsTemporary => m_fileName is null;

      /// <inheritdoc />
      public void Save()
      {
        if (null == m_transaction)
        {
          return;
        }

        m_transaction.Commit();
        m_transaction.Dispose();
        // A new transaction starts straight after the commit, so the connection always works
        // inside an open transaction between Save calls.
        m_transaction = m_connection!.BeginTransaction();
      }

      /// <inheritdoc />
      public void Close(bool saveChanges)
      {
        if (null == m_connection)
        {
          return;
        }
        // The cache is told the store is closing before the transaction ends, so it can still
        // write pending values that then get committed or rolled back.
        m_featureCache?.FeatureStoreClosing(m_featureStore!);
        if (saveChanges)
        {
          m_transaction!.Commit();
        }
        else
        {
          m_transaction!.Rollback();
        }
        m_transaction.Dispose();
        m_transaction = null;

        m_featureStore!.Dispose();
        m_connection.Close();
        m_connection.Dispose();
        m_connection = null;

        // Forcing collection and finalizers releases pooled SQLite handles, so the database file
        // is no longer held after closing.
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }

      private void CheckConnection(string? version)
      {
        // The null check outside the lock is a fast path; it is repeated inside the lock so that
        // only one thread opens the connection.
        if (null != m_connection)
        { // local check (not thread safe)
          return;
        }

        lock (m_syncRoot)
        {
          if (null != m_connection)
          { // global save check (exclusive for threads)
            return;
          }

          // https://www.sqlite.org/wal.html
          SQLiteConnectionStringBuilder connectionStringBuilder = new(); ;
          connectionStringBuilder.Flags |= SQLiteConnectionFlags.AllowNestedTransactions;
          connectionStringBuilder.JournalMode = SQLiteJournalModeEnum.Wal;
          connectionStringBuilder.SyncMode = SynchronizationModes.Off;

          if (null == m_fileName)
          {
            // A URI of "file:" with no name opens a temporary database that is not tied to a named
            // file.
            connectionStringBuilder.FullUri = "file:";
          }
          else
          {
            connectionStringBuilder.DataSource = m_fileName;
          }

          SQLiteConnection? connection = new(connectionStringBuilder.ConnectionString, true);
          try
          {
            connection.Open();
          }
          catch
          {
            // If the configured file cannot be opened, the factory falls back to a temporary
            // database and stays temporary afterwards. If a temporary database itself fails to
            // open, the failure is swallowed here.
            if (!IsTemporary)
            {
              FeatureRegistry.Instance.LoggerFactory.CreateLogger<ExternalFeatureStoreFactory>().LogWarning($"Cannot create feature cache file '{m_fileName}'. Switching to temporary feature cache.");
              m_fileName = null;
              connectionStringBuilder.DataSource = null;
              connectionStringBuilder.FullUri = "file:";
              connection = new(connectionStringBuilder.ConnectionString, true);
              connection.Open();
            }
          }

          using (var cmdSetPragma = connection.CreateCommand())
          {
            cmdSetPragma.CommandType = CommandType.Text;
            // A negative cache_size is given in KiB, so -200000 allows about 200 MB of page cache.
            cmdSetPragma.CommandText = "PRAGMA auto_vacuum = FULL;PRAGMA foreign_keys = ON;PRAGMA cache_size = -200000;";
            cmdSetPragma.ExecuteNonQuery();
          }

          DbFeatureStore fs = new(null, connection, Table_Features, Table_CachedFeatureValues);
          bool tableExists = false;
          using (SQLiteCommand cmdCheckTable = connection.CreateCommand())
          {
            cmdCheckTable.CommandType = CommandType.Text;
            // The schema script runs only when the marker table __calnera__ is absent, so an
            // existing cache file is reused as it is.
            cmdCheckTable.CommandText = "SELECT count(1) FROM sqlite_master WHERE type='table' AND name='__calnera__';";
            tableExists = ((long)cmdCheckTable.ExecuteScalar()) > 0;
          }
          if (!tableExists)
          {
            using (SQLiteCommand cmdCreateTables = connection.CreateCommand())
            {
              cmdCreateTables.CommandType = CommandType.Text;
              cmdCreateTables.CommandText = Resources.ExternalFeatureStore;
              cmdCreateTables.ExecuteNonQuery();
            }
          }

          // The connection is published only after the transaction exists, so the fast-path check
          // never sees a connection without a transaction.
          m_transaction = connection.BeginTransaction();
          m_featureStore = fs;
          Volatile.Write(ref m_connection, connection);
        }
      }
    }
}
