/*
 * Holds one connection and schema version and hands out a new command set on each CreateCommands
 * call; every set shares that connection, and Dispose here does nothing to it.
 */
using System;
using System.Data.Common;

using calnera.objectstore.aggregation;

namespace calnera.objectstore.sqlite.aggregation
{
    internal class AggregationStore : IAggregationStore, IDisposable
    {
        private readonly DbConnection m_connection;
        private readonly Version m_schemaVersion;

        public AggregationStore(DbConnection connection, Version schemaVersion)
        {
            m_connection = connection;
            m_schemaVersion = schemaVersion;
        }

        /// <summary>
        /// Each call builds a separate command cache, so the caller owns the returned object and
        /// disposes its commands.
        /// </summary>
        public IAggregationStoreCommands CreateCommands()
        {
            return new AggregationStoreCommands(m_connection, m_schemaVersion);
        }

        public void Dispose()
        {
        }
    }
}
