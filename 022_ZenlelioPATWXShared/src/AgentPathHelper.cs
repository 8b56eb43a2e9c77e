using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NLog;

namespace Zenlelio.PA.TWX.Shared
{
    public class AgentPathHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger("AgentPathHelper");

        /// <summary>
        /// Determines path to all relevant agent sub paths, i.e. AgentLogs, updates etc.
        /// </summary>
        /// <returns>Dictionary of all virtual paths.</returns>
        public static Dictionary<string, string> GetBaseVirtualDirectories()
        {
            var virtualDirectories = new Dictionary<string, string>();
            try
            {
                // The config and updates entries hang off the folder of the executing assembly,
                // the same root as InstallDir.
                var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // AgentLog is the folder holding the log file, not the file itself.
                virtualDirectories["AgentLog"] = Path.GetDirectoryName(GetAgentLogPath());
                virtualDirectories["updates"] = Path.Combine(directory + "\\updates");
                virtualDirectories["config"] = Path.Combine(directory + "\\config");
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to set virtual agent log or updates or config path: " + e.Message);
            }
            return virtualDirectories;
        }

        public static string GetAgentRootDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// path to "Zenlelio TWX/Agent/updates"
        /// </summary>
        /// <returns>path to update directory</returns>
        public static string GetUpdateDirectory()
        {
            // Created on first request, so callers can rely on the folder existing.
            var updatePath = Path.Combine(AppSettings.InstallDir(), "updates");
            if (!Directory.Exists(updatePath)) Directory.CreateDirectory(updatePath);
            return updatePath;
        }

        /// <summary>
        /// Get path to the public agent log file
        /// </summary>
        public static string GetAgentLogPath()
        {
            //Log needs to be in seperate folder to not allow external uploads to fiddle around!
            var publicLogFolder = Path.Combine(GetAgentRootDirectory(),"logs", "ZenlelioTWXAgent.log");
            Log.Trace("Returning {PublicLogFolder} as the public log folder for transmissions", publicLogFolder);
            return publicLogFolder;
        }
    }
}
