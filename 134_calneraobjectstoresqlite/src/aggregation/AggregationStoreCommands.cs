/*
 * Implements the aggregation store operations on top of one command factory: each method checks
 * the schema version, fetches the cached command for its id, sets parameters by name and executes
 * it. Write and remove operations throw InvalidOperationException when the schema is older than
 * AggregationStoreVersions.Initial, while read operations return null or an empty sequence
 * instead. Because commands are reused across calls, parameters set by one method stay on its
 * command until the next call to that method. Dispose releases the factory's commands but not the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using calnera.objectstore.aggregation;
using calnera.objectstore.sqlite.database;

namespace calnera.objectstore.sqlite.aggregation
{
    internal class AggregationStoreCommands : IAggregationStoreCommands
    {
        private readonly AggregationStoreCommandFactory m_commandFactory;
        private readonly Version m_schemaVersion;

        internal AggregationStoreCommands(DbConnection connection, Version schemaVersion)
        {
            m_commandFactory = new AggregationStoreCommandFactory(connection);
            m_schemaVersion = schemaVersion;
        }

        /// <summary>
        /// Gives other code in the assembly access to the same command cache and its Select
        /// helpers.
        /// </summary>
        internal AggregationStoreCommandFactory CommandFactory => m_commandFactory;

        public void AddOrUpdateStatistics(long regionId, long featureId, string tag, AggregationStatisticsValues statistics)
        {
            ThrowIfVersionLessThan(AggregationStoreVersions.Initial);

            var command = m_commandFactory.GetCommand(AggregationCommandId.Statistics_InsertOrUpdate);
            command.Parameters.SetValue(regionId, nameof(regionId));
            command.Parameters.SetValue(featureId, nameof(featureId));
            command.Parameters.SetValue(tag, nameof(tag));
            command.Parameters.SetValue(statistics.Count, "count");
            command.Parameters.SetValue(statistics.Min, "min");
            command.Parameters.SetValue(statistics.Max, "max");
            command.Parameters.SetValue(statistics.Sum, "sum");
            command.Parameters.SetValue(statistics.Mean, "mean");
            command.Parameters.SetValue(statistics.VarianceNumerator, "var");
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            m_commandFactory.Dispose();
        }

        /// <summary>
        /// If the select returns nothing, or a value that is not a long, the result is 0.
        /// </summary>
        public long GetOrCreateFeature(string identifier, string value)
        {
            ThrowIfVersionLessThan(AggregationStoreVersions.Initial);

            var command = m_commandFactory.GetCommand(AggregationCommandId.Feature_GetOrCreate);
            command.Parameters.SetValue(identifier, nameof(identifier));
            command.Parameters.SetValue(value, nameof(value));

            return (command.ExecuteScalar() as long?).GetValueOrDefault();
        }

        /// <summary>
        /// Unlike the run and feature lookups, a missing id raises an exception here instead of
        /// returning 0.
        /// </summary>
        public long GetOrCreateRegion(long runId, string region, string data)
        {
            ThrowIfVersionLessThan(AggregationStoreVersions.Initial);

            var command = m_commandFactory.GetCommand(AggregationCommandId.Region_InsertOrUpdate);
            command.Parameters.SetValue(runId, nameof(runId));
            command.Parameters.SetValue(region, nameof(region));
            command.Parameters.SetValue(data, nameof(data));

            var result = command.ExecuteScalar() as long?;
            if (result != null)
                return result.Value;

            throw new Exception("GetOrCreateRegion failed");
        }

        /// <summary>
        /// Setup is stored only when a new run row is inserted; UpdateRunSetup changes it on an
        /// existing run. A missing id comes back as 0.
        /// </summary>
        public long GetOrCreateRun(string identifier, string configuration, string setup)
        {
            ThrowIfVersionLessThan(AggregationStoreVersions.Initial);

            var command = m_commandFactory.GetCommand(AggregationCommandId.Run_GetOrCreate);
            command.Parameters.SetValue(identifier, nameof(identifier));
            command.Parameters.SetValue(configuration, nameof(configuration));
            command.Parameters.SetValue(setup, nameof(setup));

            return (command.ExecuteScalar() as long?).GetValueOrDefault();
        }

        /// <summary>
        /// Returns null both for a schema older than Initial and for an unknown id.
        /// </summary>
        public AggregationRun? GetRun(long id)
        {
            if (HasVersionLessThen(AggregationStoreVersions.Initial))
                return null;

            var command = m_commandFactory.GetCommand(AggregationCommandId.Run_Get);
            command.Parameters.SetValue(id, nameof(id));

            return m_commandFactory.SelectAggregationRun(command).FirstOrDefault();
        }

        /// <summary>
        /// Runs come newest first; an older schema yields an empty sequence rather than an error.
        /// </summary>
        public IEnumerable<AggregationRun> GetRuns()
        {
            if (HasVersionLessThen(AggregationStoreVersions.Initial))
                return [];

            var command = m_commandFactory.GetCommand(AggregationCommandId.Run_GetAll);

            return m_commandFactory.SelectAggregationRun(command);
        }

        public IEnumerable<AggregationRun> GetRuns(string identifier)
        {
            if (HasVersionLessThen(AggregationStoreVersions.Initial))
                return [];

            var command = m_commandFactory.GetCommand(AggregationCommandId.Run_GetAllForIdentifier);
            command.Parameters.SetValue(identifier, nameof(identifier));

            return m_commandFactory.SelectAggregationRun(command);
        }

        /// <summary>
        /// Only features referenced by statistics of the run's regions are returned.
        /// </summary>
        public IEnumerable<AggregationFeature> GetFeatures(AggregationRun run)
        {
            if (HasVersionLessThen(AggregationStoreVersions.Initial))
                return [];

            var command = m_commandFactory.GetCommand(AggregationCommandId.Feature_GetAllForRun);
            command.Parameters.SetValue(run.Id, "runId");

            return m_commandFactory.SelectAggregationFeature(command);
        }

        public IEnumerable<AggregationRegion> GetRegions(AggregationRun run)
        {
            if (HasVersionLessThen(AggregationStoreVersions.Initial))
                return [];

            var command = m_commandFactory.GetCommand(AggregationCommandId.Region_GetAllForRun);
            command.Parameters.SetValue(run.Id, "runId");

            return m_commandFactory.SelectAggregationRegion(command, run);
        }

        /// <summary>
        /// The factory's reader runs its query only when this sequence is enumerated, reading runId
        /// from the shared command at that time, so enumerate it before another GetStatistics call
        /// overwrites the parameter.
        /// </summary>
        public IEnumerable<AggregationStatistics> GetStatistics(AggregationRun run)
        {
            if (HasVersionLessThen(AggregationStoreVersions.Initial))
                return [];

            var command = m_commandFactory.GetCommand(AggregationCommandId.Statistics_GetAllForRun);
            command.Parameters.SetValue(run.Id, "runId");

            return m_commandFactory.SelectAggregationStatistics(command, run);
        }

        public void RemoveFeature(long id)
        {
            ThrowIfVersionLessThan(AggregationStoreVersions.Initial);

            var command = m_commandFactory.GetCommand(AggregationCommandId.Feature_Remove);
            command.Parameters.SetValue(id, nameof(id));
            command.ExecuteNonQuery();
        }

        public void RemoveRegion(long id)
        {
            ThrowIfVersionLessThan(AggregationStoreVersions.Initial);

            var command = m_commandFactory.GetCommand(AggregationCommandId.Region_Remove);
            command.Parameters.SetValue(id, nameof(id));
            command.ExecuteNonQuery();
        }

        public void RemoveRun(long id)
        {
            ThrowIfVersionLessThan(AggregationStoreVersions.Initial);

            var command = m_commandFactory.GetCommand(AggregationCommandId.Run_Remove);
            command.Parameters.SetValue(id, nameof(id));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// A null setup is written as NULL, since SetValue maps null to DBNull.
        /// </summary>
        public void UpdateRunSetup(long id, string? setup)
        {
            ThrowIfVersionLessThan(AggregationStoreVersions.Initial);

            var command = m_commandFactory.GetCommand(AggregationCommandId.Run_UpdateSetup);
            command.Parameters.SetValue(id, nameof(id));
            command.Parameters.SetValue(setup, nameof(setup));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Guards writes against old schemas: e.g. version 2.5 is below Initial and throws, while
        /// 2.6 or later passes.
        /// </summary>
        private void ThrowIfVersionLessThan(Version version)
        {
            if (m_schemaVersion < version)
                throw new InvalidOperationException("Invalid aggregation store version");
        }

        /// <summary>
        /// Read-side counterpart of ThrowIfVersionLessThan, letting queries fall back to null or
        /// empty results.
        /// </summary>
        private bool HasVersionLessThen(Version version) => m_schemaVersion < version;
    }
}
