/*
 * Resolves an extracted package file to the agent-root paths it should overwrite. Matching uses
 * only the file name, so the file's folder inside the extraction directory does not matter, and
 * names not in the table resolve to nothing.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Zenlelio.PA.TWX.Shared;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class OTACFileMap : IOTACFileMap
    {
        /// <summary>
        /// A list of pairs rather than a dictionary, so one key may appear several times, and every
        /// lookup scans the whole list. Implementing IEnumerable together with Add is what lets the
        /// collection-initializer syntax below fill it.
        /// </summary>
        private class MultiKeyDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
        {
            private readonly List<KeyValuePair<TKey, TValue>> _entries = new List<KeyValuePair<TKey, TValue>>();

            public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
            {
                return _entries.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(TKey key, TValue value)
            {
                _entries.Add(new KeyValuePair<TKey, TValue>(key, value));
            }
        }

        private static readonly ILogger Log = LogManager.GetLogger("OTACFileMap");

        /// <summary>
        /// Maps a configuration update package file to its target location(s)
        /// (key, value) := (filename, childFilepath)
        /// </summary>

        private static readonly MultiKeyDictionary<string, string> _fileDict =
            new MultiKeyDictionary<string, string>
                {
                    {"LogFileHistory.json", "LogFileHistory.json"},
                    {"LogFileHistory.json", "LogFileHistory.json.back"},
                    {"NLog.Service.config", "NLog.Service.config"},
                    {"NLog.UI.config", "NLog.UI.config"},
                    {"Zenlelio Predictive Service Agent.exe.config", "Zenlelio Predictive Service Agent.exe.config"},
                    {"ZenlelioPredictiveServiceAgentTrayIcon.exe.config", "ZenlelioPredictiveServiceAgentTrayIcon.exe.config"},
                    {"EDD_Text_Driver.xml", "config\\EDD_Text_Driver.xml"},
                    {"EDD_XML.xml", "config\\EDD_XML.xml"},
                };


        public IEnumerable<string> GetTargetsForFile(string file)
        {
            Log.Debug("retrieving target file paths for file " + file);
            // The comparison is ordinal and case-sensitive. Example: ...\OTAC\EDD_XML.xml has Name
            // EDD_XML.xml and yields <root>\config\EDD_XML.xml, while LogFileHistory.json yields
            // two paths. The query is deferred, so it runs again on every enumeration.
            return from valuePair in _fileDict where string.Equals(valuePair.Key, new System.IO.FileInfo(file).Name) select System.IO.Path.Combine(AgentPathHelper.GetAgentRootDirectory(), valuePair.Value);
        }
    }
}
