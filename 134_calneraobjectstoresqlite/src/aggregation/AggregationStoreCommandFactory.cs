/*
 * Builds and caches the parameterised SQLite commands for the aggregation tables and turns their
 * result rows into run, feature, region and statistics objects. GetCommand creates a command on
 * first request through CreateCommand and CreateDbCommand, then keeps returning that same
 * instance, so callers overwrite its parameter values before each execution. The Select methods
 * take such a command once its parameters are set; three of them map rows through
 * SQLiteRawSqlQuery.SelectIterator, while the statistics reader rebuilds shared region and feature
 * objects from joined columns itself. Dispose releases every cached command and empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using calnera.objectstore.aggregation;
using calnera.objectstore.sqlite.database;

namespace calnera.objectstore.sqlite.aggregation
{
    internal class AggregationStoreCommandFactory : IDisposable
    {
        private readonly DbConnection m_connection;
        /// <summary>
        /// At most one command per id lives here, and it keeps the parameter values of its last use
        /// until they are overwritten.
        /// </summary>
        private readonly SortedDictionary<AggregationCommandId, DbCommand> m_commands;

        public AggregationStoreCommandFactory(DbConnection connection)
        {
            m_connection = connection;
            m_commands = [];
        }

        /// <summary>
        /// Creates the command for an id on first request; later calls return the cached instance
        /// with whatever values the previous caller left in its parameters.
        /// </summary>
        public DbCommand GetCommand(AggregationCommandId commandId)
        {
            DbCommand dbCommand;
            if (!m_commands.TryGetValue(commandId, out dbCommand))
                m_commands[commandId] = dbCommand = CreateCommand(commandId);

            return dbCommand;
        }

        /// <summary>
        /// After disposing and clearing, a later GetCommand would create fresh commands on the same
        /// connection.
        /// </summary>
        public void Dispose()
        {
            foreach(DbCommand c in m_commands.Values)
                c.Dispose();
            m_commands.Clear();
        }

        /// <summary>
        /// Maps rows in column order Id, Identifier, Configuration, Setup, matching the Run_Get,
        /// Run_GetAll and Run_GetAllForIdentifier selects; only Setup may be NULL.
        /// </summary>
        public IEnumerable<AggregationRun> SelectAggregationRun(DbCommand cmd)
        {
            return SQLiteRawSqlQuery.SelectIterator(cmd, (IDataRecord record) =>
            {
                return new AggregationRun
                {
                    Id = record.GetInt64(0), // Id
                    Identifier = record.GetString(1), // Identifier
                    Configuration = record.GetString(2), // Configuration
                    Setup = record.GetStringOrNull(3) // Setup
                };
            });
        }

        /// <summary>
        /// Maps Feature_GetAllForRun rows in column order Id, Identifier, Value.
        /// </summary>
        public IEnumerable<AggregationFeature> SelectAggregationFeature(DbCommand cmd)
        {
            return SQLiteRawSqlQuery.SelectIterator(cmd, (IDataRecord record) =>
            {
                return new AggregationFeature
                {
                    Id = record.GetInt64(0), // Id
                    Identifier = record.GetString(1), // Identifier
                    Value = record.GetString(2) // Value
                };
            });
        }

        /// <summary>
        /// The Region_GetAllForRun select returns no run columns, so the given run is attached to
        /// every region built here.
        /// </summary>
        public IEnumerable<AggregationRegion> SelectAggregationRegion(DbCommand cmd, AggregationRun run)
        {
            return SQLiteRawSqlQuery.SelectIterator(cmd, (IDataRecord record) =>
            {
                return new AggregationRegion
                {
                    Id = record.GetInt64(0), // Id
                    Region = record.GetString(1), // Region
                    Data = record.GetStringOrNull(2), // Data
                    Run = run,
                };
            });
        }

        /// <summary>
        /// Regions and features are cached by id, so rows that share them reference one object;
        /// e.g. two statistics rows for region 5 both point to the same AggregationRegion instance.
        /// </summary>
        public IEnumerable<AggregationStatistics> SelectAggregationStatistics(DbCommand cmd, AggregationRun run)
        {
            var regions = new Dictionary<long, AggregationRegion>();
            var features = new Dictionary<long, AggregationFeature>();
            // Because this method yields, the reader opens only when the result is enumerated and
            // closes when enumeration ends or the enumerator is disposed; the runId used is
            // whatever the shared command holds at that moment.
            using (var reader = cmd.ExecuteReader())
            {
                foreach (IDataRecord record in reader)
                {
                    // Columns 0 to 2 carry the region, 3 to 5 the feature and 6 to 12 the
                    // statistics, in the order of the Statistics_GetAllForRun select.
                    var regionId = record.GetInt64(0);
                    if (!regions.TryGetValue(regionId, out var region))
                    {
                        region = new AggregationRegion
                        {
                            Id = regionId,
                            Region = record.GetString(1), // Region
                            Data = record.GetStringOrNull(2), // Data
                            Run = run,
                        };
                        regions[regionId] = region;
                    }

                    var featureId = record.GetInt64(3);
                    if (!features.TryGetValue(featureId, out var feature))
                    {
                        feature = new AggregationFeature
                        {
                            Id = featureId,
                            Identifier = record.GetString(4),
                            Value = record.GetString(5)
                        };
                        features[featureId] = feature;
                    }

                    // Columns 6 to 12 follow Tag, Count, Min, Max, Mean, Sum, Var in the select,
                    // and the Var column fills VarianceNumerator.
                    yield return new AggregationStatistics
                    {
                        Region = region,
                        Feature = feature,
                        Tag = record.GetString(6),
                        Count = record.GetInt64(7),
                        Min = record.GetDoubleOrNaN(8),
                        Max = record.GetDoubleOrNaN(9),
                        Mean = record.GetDoubleOrNaN(10),
                        Sum = record.GetDouble(11),
                        VarianceNumerator = record.GetDouble(12),
                    };
                }
            }
        }

        /// <summary>
        /// Maps each id to its SQL text and a typed parameter list whose names the callers later
        /// fill through SetValue.
        /// </summary>
        private DbCommand CreateCommand(AggregationCommandId commandId)
        {
            switch (commandId)
            {
                // DISTINCT collapses a feature that is used by several regions or tags of the run
                // into one row.
                case AggregationCommandId.Feature_GetAllForRun:
                    // Inner joins from regions mean a region without statistics yields no
                    // feature row.
                    return CreateDbCommand("SELECT DISTINCT [F].[Id],[F].[Identifier],[F].[VALUE] FROM [AggregationRegions] AS [R] INNER JOIN [AggregationStatistics] AS [S] ON [R].[Id] = [S].[Region_Id] INNER JOIN [AggregationFeatures] AS [F] ON [F].[Id] = [S].[Feature_Id] WHERE [R].[Run_Id]=@runId",
                        ["@runId"], [DbType.Int64]);
                // Two statements in one command: the insert is skipped when it violates a
                // constraint, and the following select then supplies the id of the existing or
                // newly added row, which ExecuteScalar reads.
                case AggregationCommandId.Feature_GetOrCreate:
                    return CreateDbCommand("INSERT OR IGNORE INTO [AggregationFeatures] ([Identifier],[Value]) VALUES (@identifier,@value);" +
                        "SELECT [ID] FROM [AggregationFeatures] WHERE [Identifier]=@identifier AND [Value]=@value LIMIT 1;",
                        ["@identifier", "@value"], [DbType.String, DbType.String]);
                case AggregationCommandId.Feature_Remove:
                    return CreateDbCommand("DELETE FROM [AggregationFeatures] WHERE [Id]=@id", ["@id"], [DbType.Int64]);
                case AggregationCommandId.Run_Get:
                    return CreateDbCommand("SELECT [Id],[Identifier],[Configuration],[Setup] FROM [AggregationRuns] WHERE [Id]=@id LIMIT 1",
                        ["@id"], [DbType.Int64]);
                // Same insert-then-select pattern as features, but the lookup matches only
                // Identifier and Configuration; when the insert is ignored, the stored Setup is
                // kept and @setup has no effect.
                case AggregationCommandId.Run_GetOrCreate:
                    return CreateDbCommand("INSERT OR IGNORE INTO [AggregationRuns] ([Identifier],[Configuration],[Setup]) VALUES (@identifier,@configuration,@setup);" +
                        "SELECT [ID] FROM [AggregationRuns] WHERE [Identifier]=@identifier AND [Configuration]=@configuration LIMIT 1;",
                        ["@identifier", "@configuration", "@setup"], [DbType.String, DbType.String, DbType.String]);
                // Newest runs first by descending Id; this command takes no parameters.
                case AggregationCommandId.Run_GetAll:
                    return CreateDbCommand("SELECT [Id],[Identifier],[Configuration],[Setup] FROM [AggregationRuns] ORDER BY [Id] DESC",
                        [], []);
                case AggregationCommandId.Run_GetAllForIdentifier:
                    return CreateDbCommand("SELECT [Id],[Identifier],[Configuration],[Setup] FROM [AggregationRuns] WHERE [Identifier]=@identifier ORDER BY [Id] DESC",
                        ["@identifier"], [DbType.String]);
                case AggregationCommandId.Run_Remove:
                    return CreateDbCommand("DELETE FROM [AggregationRuns] WHERE [Id]=@id", ["@id"], [DbType.Int64]);
                // The name and type arrays only pair each name with its type by index; values are
                // later assigned by name, so their order here does not matter.
                case AggregationCommandId.Run_UpdateSetup:
                    return CreateDbCommand("UPDATE [AggregationRuns] SET [Setup]=@setup WHERE [Id]=@id", ["@id", "@setup"], [DbType.Int64, DbType.String]);

                case AggregationCommandId.Region_GetAllForRun:
                    return CreateDbCommand("SELECT [Id],[Region],[Data] FROM [AggregationRegions] WHERE [Run_Id] = @runId", ["@runId"], [DbType.Int64]);
                // On a conflict only Data is replaced, and RETURNING yields the row id whether the
                // row was inserted or updated, which lets GetOrCreateRegion read it with
                // ExecuteScalar.
                case AggregationCommandId.Region_InsertOrUpdate:
                    return CreateDbCommand("INSERT INTO [AggregationRegions] ([Run_Id],[Region],[Data]) VALUES (@runId,@region,@data) ON CONFLICT DO UPDATE SET [Data]=@data RETURNING [Id]",
                        ["@runId", "@region", "@data"], [DbType.String, DbType.String, DbType.String]);
                case AggregationCommandId.Region_Remove:
                    return CreateDbCommand("DELETE FROM [AggregationRegions] WHERE [Id]=@id", ["@id"], [DbType.Int64]);

                // INSERT OR REPLACE removes a conflicting row and inserts the new one, so writing
                // statistics again for the same key overwrites all of its numbers.
                case AggregationCommandId.Statistics_InsertOrUpdate:
                    return CreateDbCommand("INSERT OR REPLACE INTO [AggregationStatistics] ([Region_Id],[Feature_Id],[Tag],[Count],[Min],[Max],[Mean],[Sum],[Var])" +
                        " VALUES (@regionId,@featureId,@tag,@count,@min,@max,@mean,@sum,@var)",
                        ["@regionId", "@featureId", "@tag", "@count", "@min", "@max", "@mean", "@sum", "@var"],
                        [DbType.Int64, DbType.Int64, DbType.String, DbType.Int64, DbType.Double, DbType.Double, DbType.Double, DbType.Double, DbType.Double]);
                // Filtering on the region's Run_Id keeps only statistics whose region belongs to
                // the requested run.
                case AggregationCommandId.Statistics_GetAllForRun:
                    return CreateDbCommand("SELECT [R].[Id],[R].[Region],[R].Data,[F].[Id],[F].[Identifier],[F].[Value],[S].[Tag],[S].[Count],[S].[Min],[S].[Max],[S].[Mean],[S].[Sum],[S].[Var]" +
                        " FROM [AggregationStatistics] AS [S] LEFT JOIN [AggregationRegions] AS [R] ON [R].[Id] = [S].[Region_Id] LEFT JOIN [AggregationFeatures] AS [F] ON [F].[Id] = [S].[Feature_Id]" +
                        " WHERE [R].[Run_Id]=@runId",
                        ["@runId"], [DbType.Int64]);
            }
            throw new ArgumentOutOfRangeException(nameof(commandId), commandId, null);
        }

        private DbCommand CreateDbCommand(string text, string[] names, DbType[] values)
        {
            var dbCommand = m_connection.CreateCommand();
            dbCommand.CommandText = text;
            for (int i = 0; i < names.Length; i++)
            {
                var parameter = dbCommand.CreateParameter();
                parameter.ParameterName = names[i];
                parameter.DbType = values[i];
                dbCommand.Parameters.Add(parameter);
            }
            return dbCommand;
        }
    }
}
