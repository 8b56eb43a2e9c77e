using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.quararex.communications.client;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.XRM
{
    /// <summary>
    /// The thing of an XRM system. Its directories come from the "XRM" entry of the log history
    /// settings (LogFileSettings.XRM: InstallDirectory, LogDirectories). On every device scan the
    /// parameter-logging databases (*.db with a "parameters" table) in those directories are read
    /// through XRMDBHandler and each new value is published as a platform property. Log files are
    /// parsed only when ParseLogFiles is set; uploaded copies are cleaned with LogFileCleaner.
    /// </summary>
    public class XRMThing : ZenlelioThingBase
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("XRMThing");

        private readonly Dictionary<string, XRMDBHandler> _dbHandlers = new Dictionary<string, XRMDBHandler>(StringComparer.OrdinalIgnoreCase);

        public XRMThing(AssetType assetType, string name, string description, string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories)
            : base(assetType, name, description, identifier, client, virtualDirectories)
        {
            LogFileDirectories = GetLogFileDirectories();
        }

        /// <summary>When false (the default) the XRM log files are not parsed, only the parameter databases.</summary>
        public bool ParseLogFiles { get; set; }

        public static Dictionary<string, string> GetVirtualDirectories()
        {
            return GetVirtualDirectories("XRM");
        }

        /// <summary>Install directory + each log subdirectory of the "XRM" log file settings, when it exists.</summary>
        public static Dictionary<string, string> GetLogFileDirectories(string type = "XRM")
        {
            var result = new Dictionary<string, string>();
            var json = GlobalHost.DependencyResolver.Resolve<ILogHistoryManager>().ReadLogHistoryFile();
            try
            {
                var settings = JObject.Parse(json)["LogFileSettings"]?[type];
                if (settings == null) return result;
                foreach (var installDirectory in settings["InstallDirectory"]?.Values<string>() ?? Enumerable.Empty<string>())
                {
                    if (!Directory.Exists(installDirectory)) continue;
                    foreach (var logDirectory in settings["LogDirectories"]?.Values<string>() ?? Enumerable.Empty<string>())
                    {
                        var path = Path.Combine(installDirectory, logDirectory);
                        if (Directory.Exists(path) && !result.ContainsValue(path))
                            result[type + result.Count] = path;
                    }
                }
            }
            catch (JsonException ex)
            {
                Log.Error(ex, "Failed to read XRM log directories: {Message}", ex.Message);
            }
            return result;
        }

        protected override bool CheckIfFileToBeParsed(string filePath)
        {
            return ParseLogFiles && string.Equals(Path.GetExtension(filePath), ".log", StringComparison.OrdinalIgnoreCase);
        }

        public override void scanDevice()
        {
            base.scanDevice();
            foreach (var update in ReadParameterDatabases())
                setProperty(update.Name, update.Value, update.Time);
        }

        /// <summary>New rows of every parameter database in the log directories.</summary>
        internal List<PropertyUpdate> ReadParameterDatabases()
        {
            var updates = new List<PropertyUpdate>();
            foreach (var directory in LogFileDirectories.Values.Where(Directory.Exists))
            {
                foreach (var db in Directory.GetFiles(directory, "*.db"))
                {
                    if (!_dbHandlers.TryGetValue(db, out var handler))
                        _dbHandlers[db] = handler = new XRMDBHandler(db);
                    updates.AddRange(handler.GetParameterLoggingData());
                }
            }
            return updates;
        }

        /// <summary>The parameter database records local times; the platform gets them in UTC.</summary>
        protected override DateTime GetDateTime(DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        protected override bool CleanLogFile(string inputFile, string outputFile)
        {
            return LogFileCleaner.Clean(inputFile, outputFile);
        }
    }
}
