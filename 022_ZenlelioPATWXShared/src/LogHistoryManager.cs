/*
 * Keeps per-file read and upload positions in LogFileHistory.json, whose "LogFileHistory" property
 * maps each log path to a LastFileState or, in older files, to a plain number. Each update reads
 * the whole map, changes one entry and writes the map back under historyFileLock. C# locks are
 * re-entrant on one thread, so the nested lock taken by WriteLogHistoryFile does not block. A read
 * that finds invalid JSON first restores the file from LogFileHistory.json.back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace Zenlelio.PA.TWX.Shared
{
    public class LogHistoryManager : ILogHistoryManager
    {
        /// <summary>
        /// Per instance, so two LogHistoryManager objects do not exclude each other.
        /// </summary>
        private readonly object historyFileLock = new object();
        private static readonly ILogger Log = LogManager.GetLogger("LogHistoryManager");

        public LogHistoryManager()
        {

        }

        public JObject GetLogFileHistoryJson()
        {
            var json = ReadLogHistoryFile();
            // For a JSON object root, Newtonsoft yields a JObject, which the return type requires;
            // any other root fails the conversion.
            return JsonConvert.DeserializeObject<dynamic>(json);
        }

        public string ReadLogHistoryFile()
        {
            lock (historyFileLock)
            {
                string json;

                try
                {
                    json = File.ReadAllText("LogFileHistory.json");
                    // Malformed content is replaced by the backup and then read again. A missing
                    // backup makes the restore throw FileNotFoundException, which the catch below
                    // logs and rethrows.
                    if (!IsValidJsonObject(json))
                    {
                        RestoreLogFileHistoryJson();
                        json = File.ReadAllText("LogFileHistory.json");
                    }
                }
                catch (FileNotFoundException e)
                {
                    Log.Error(e, "Failed to open LogFileHistory file: " + e.Message);
                    throw;
                }

                return json;
            }
        }


        public void  UpdateLogFileParseHistory(string path, long position = 0)
        {
            lock (historyFileLock)
            {
                // Reading the map, changing it and writing it back all happen under the lock, so
                // no other update on this instance can write in between.
                var historyItems = GetHistoryLogFilePositions();
                if (!historyItems.TryGetValue(path, out var historyItem))
                {
                    historyItem = new LastFileState();
                    historyItems[path] = historyItem;
                }

                // Only the read position changes; a new entry starts with upload position 0 and
                // the 1970 upload date.
                historyItem.LastFileReadPosition = position;

                WriteLogHistoryFile(historyItems);
            }
        }

        public void WriteLogHistoryFile(Dictionary<string, LastFileState> logFileHistoryPositions)
        {
            lock (historyFileLock)
            {
                try
                {
                    var json = GetLogFileHistoryJson();
                    // Only the LogFileHistory property is replaced; other top-level properties
                    // already in the file are kept.
                    json["LogFileHistory"] = JObject.FromObject(logFileHistoryPositions);

                    File.WriteAllText("LogFileHistory.json", json.ToString(Formatting.Indented));
                }
                catch (FileNotFoundException e)
                {
                    Log.Error(e, "Failed to write LogFileHistory file: " + e.Message);
                    throw;
                }
            }
        }

        public Dictionary<string, LastFileState> GetHistoryLogFilePositions()
        {
            var result = new Dictionary<string, LastFileState>();

            // Goes through strings so each entry can be parsed on its own below.
            var jsonContent = GetLogFileHistoryJson()["LogFileHistory"].ToString();
            var transformedContent = JObject.Parse(jsonContent).ToObject<Dictionary<string, object>>();
            foreach (var keyValuePair in transformedContent)
            {
                var lastFileState = new LastFileState();
                try
                {
                    // A legacy entry such as 1234 is not an object, so parsing it throws. The
                    // catch then turns it into a state with read position 1234, upload position 0
                    // and the 1970 date.
                    lastFileState = JObject.Parse(keyValuePair.Value.ToString()).ToObject<LastFileState>();
                }
                catch (JsonReaderException)
                {
                    //Not break bcz of backward compatibility with LastFileState
                    lastFileState.LastFileReadPosition = Convert.ToInt64(keyValuePair.Value);
                }

                result.Add(keyValuePair.Key, lastFileState);
            }

            return result;
        }

        /// <summary>
        /// Writes an empty map, clearing all positions while keeping any other top-level
        /// properties.
        /// </summary>
        public virtual void ResetLogFileHistoryFile()
        {
            var history = new Dictionary<string, LastFileState>();
            WriteLogHistoryFile(history);
        }

        public void UpdateLogFileUploadHistory(string path, long lastFileUploadPosition, DateTime lastFileUploadDate)
        {
            lock (historyFileLock)
            {
                var historyItems = GetHistoryLogFilePositions();
                if (!historyItems.TryGetValue(path, out var historyItem))
                {
                    historyItem = new LastFileState();
                    historyItems[path] = historyItem;
                }

                // Leaves the read position as stored; a new entry starts at read position 0.
                historyItem.LastFileUploadPosition = lastFileUploadPosition;
                historyItem.LastFileUploadDate = lastFileUploadDate;

                WriteLogHistoryFile(historyItems);
            }
        }

        private bool IsValidJsonObject(string json)
        {
            var isJsonValid = false;

            try
            {
                // Any JSON value passes, including an array or a bare number, so this checks
                // syntax only.
                JToken.Parse(json);
                isJsonValid = true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to parse json: " + e.Message);
            }

            return isJsonValid;
        }

        private void RestoreLogFileHistoryJson()
        {
            Log.Info("Attempting to restore LogFileHistory.json after the file got corrupted...");
            var json = File.ReadAllText("LogFileHistory.json.back");
            File.WriteAllText("LogFileHistory.json", json);
            Log.Info("Successfully restored LogFileHistory.json");
        }
    }
}
