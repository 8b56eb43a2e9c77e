/*
 * Builds export settings from a platform info table, turning each row into one filter. An empty
 * table gives settings with no filters. The range is checked on the raw values before
 * ExportSettings widens it to whole days. The field name constants are the column names each row
 * is read by.
 */
using System;
using System.IO.Abstractions;
using NLog;
using com.quararex.types;
using Zenlelio.PA.TWX.Shared.Extensions;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public static class ExportSettingsFactory
    {
        private static readonly NLog.ILogger Log = LogManager.GetLogger("ExportSettingsFactory");
        public const string FieldNamePath = "path";
        public const string FieldNameCensor = "includeCensoring";
        public const string FieldNameTimeFilter = "includeTimeFilter";

        /// <summary>
        /// The path field is required in every row, and a missing path aborts the whole build. Both
        /// flags are optional and default to true.
        /// </summary>
        public static ExportSettings FromThingworks(DateTime @from, DateTime to, InfoTable infoTable, string jobFileName)
        {
            if (infoTable == null)
            {
                throw new ArgumentNullException(nameof(infoTable));
            }

            // Equal values pass this check, and ExportSettings then stretches the end to the last
            // second of that day.
            if (@from > to)
            {
                throw new ArgumentOutOfRangeException("from must be smaller than to.");
            }

            var exportSettings = new ExportSettings(from, to, jobFileName);

            Log.Debug("Walking rows of infoTable");

            foreach (var row in infoTable.getRows())
            {
                var path = row.getStringValue(FieldNamePath);
                // A missing path throws a plain Exception, so no settings are returned even if
                // earlier rows were valid.
                if (null == path)
                {
                    Log.Error("infoTable row is expected to contain a field called {FieldNamePath} which is not present.", FieldNamePath);
                    throw new Exception(
                        "infoTable row is expected to contain a field called \"path\" which is not present.");
                }

                //Censor Flag (IncludeCensoring)
                if (!row.TryGetBoolean(FieldNameCensor, out bool censorFilter))
                {
                    // When TryGetBoolean yields no value, the row is censored by default.
                    censorFilter = true;
                    Log.Trace("infoTable row is expected to contain a field called {FieldNameCensor}, of type bool, which is not present. Setting to {CensorFilter} by default.", FieldNameCensor, censorFilter);
                }

                //TryGet TimeFilter (IncludeTimeFilter)
                if (!row.TryGetBoolean(FieldNameTimeFilter, out bool timeFilter))
                {
                    // Likewise the date filter applies unless the row turns it off explicitly.
                    timeFilter = true;
                    Log.Trace("infoTable row is expected to contain a field called {FieldNameTimeFilter}, of type bool, which is not present. Setting to {TimeFilter} by default.", FieldNameTimeFilter, timeFilter);
                }

                Log.Debug("Adding filter path: {Path}, censor: {CensorFilter}, timeFilter: {TimeFilter}", path, censorFilter, timeFilter);
                // Argument order follows the Filter constructor (path, date filter, censorship),
                // which is the reverse of the order the flags are read above. Filter does not
                // override equality, so two identical rows still produce two entries.
                exportSettings.Filters.Add(new Filter(path, timeFilter, censorFilter));
            }

            return exportSettings;
        }
    }
}
