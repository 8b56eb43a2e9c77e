/*
 * Persists a job list as indented JSON in one file and reads it back, creating the folder when
 * saving. Save replaces the file with the full list each time, while Load logs a missing,
 * unreadable or malformed file and returns an empty list. With TypeNameHandling.None no type names
 * are written or read, so each element is rebuilt as T itself.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using NLog;

namespace Zenlelio.PA.TWX.Shared.Domain.ZDTModels
{
    public class JobPersistenceManager<T> : IJobPersistenceManager<T> where T : IApplicationJob
    {
        private readonly string storageFilePath;
        private readonly string storageDirectory;
        private static readonly ILogger Log = LogManager.GetLogger("JobPersistenceManager");

        /// <summary>
        /// Only derives the folder from the path; nothing touches the disk until Save or Load.
        /// </summary>
        public JobPersistenceManager(string storageFilePath)
        {
            storageDirectory = Path.GetDirectoryName(storageFilePath);
            this.storageFilePath = storageFilePath;
        }

        /// <summary>
        /// Errors while creating the folder or writing the file reach the caller, unlike in Load.
        /// </summary>
        public void Save(IList<T> jobs)
        {
            if (!Directory.Exists(storageDirectory))
            {
                Directory.CreateDirectory(storageDirectory);
            }
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None
            };
            var itemsAsJson = JsonConvert.SerializeObject(jobs, Formatting.Indented, jsonSerializerSettings);
            // Write the data to the file, overwriting any previous contents.
            using (StreamWriter writer = new StreamWriter(storageFilePath))
            {
                writer.Write(itemsAsJson);
            }
        }

        public IList<T> Load()
        {
            var items = new List<T>();
            if (File.Exists(storageFilePath))
            {
                Log.Info($"Loading job persistent file from: {storageFilePath} ");
            }
            else
            {
                Log.Info($"Can't load job persistent file from: {storageFilePath} ");
                return items;
            }

            string itemsAsJson = string.Empty;

            try
            {
                using (StreamReader reader = new StreamReader(storageFilePath))
                {
                    itemsAsJson = reader.ReadToEnd();
                }
                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                };
                var readJobs = JsonConvert.DeserializeObject<List<T>>(itemsAsJson, jsonSerializerSettings);
                // A file holding a JSON null deserializes to null, so the empty list is returned
                // instead.
                return readJobs ?? items;
            }
            catch (System.Exception e)
            {

                // The failure is logged and swallowed; ApplicationQueue then starts empty, and its
                // next Save overwrites the unreadable file.
                Log.Error(e, "Load jobs fail", e.Message);
            }
            return items;
        }
    }
}
