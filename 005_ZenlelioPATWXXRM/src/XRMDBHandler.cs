/*
 * Reads batches of parameter rows from a SQLite database file and marks them as read.
 * GetParameterLoggingData opens a new connection for each call. It selects up to _resultsPerQuery
 * rows, either the unread ones or, when asked, by offset, and turns each into a PropertyUpdate. It
 * then sets read to 'true' for exactly the ids it collected, in one transaction that is retried
 * while the database is busy. Errors are logged, not thrown, so callers get whatever rows were
 * read.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Data;
using System.Threading;
using System.Security;

using Zenlelio.PA.TWX.Shared.Domain;
using Zenlelio.PA.Infrastructure.DriveInfo;

namespace Zenlelio.PA.TWX.XRM
{
    class XRMDBHandler
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("XRMDBHandler");

        private string _dbPath;
        /// <summary>
        /// Holds the id of the last row converted, kept between calls. The offset query uses it as
        /// its OFFSET value.
        /// </summary>
        private int _lastReadRowId;
        private int _resultsPerQuery = 1000;

        public XRMDBHandler(string dbPath)
        {
            _dbPath = dbPath;
        }

        public List<PropertyUpdate> GetParameterLoggingData(bool ignoreReadFlag = false)
        {
            List<PropertyUpdate> result = new List<PropertyUpdate>();
            try
            {
                List<long> readIds = new List<long>();

                // Prepare DB connection
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + _dbPath + ";Version=3;"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        if (ignoreReadFlag)
                        {
                            // Only integers are concatenated into this text.
                            cmd.CommandText = "SELECT id,* FROM parameters LIMIT " + _resultsPerQuery.ToString() + " OFFSET " + _lastReadRowId.ToString();
                        }
                        else
                        {
                            // The read column is compared as the text 'false', so rows holding any
                            // other value are never returned here.
                            cmd.CommandText = "SELECT id,* FROM parameters WHERE read == 'false' LIMIT " + _resultsPerQuery.ToString();
                        }
                        cmd.CommandType = CommandType.Text;
                        SQLiteDataReader r = cmd.ExecuteReader();
                        while (r.Read())
                        {
                            try
                            {
                                // The id is recorded before the other columns convert. If name or
                                // time fails to convert, the row is still marked read but is
                                // missing from the result.
                                readIds.Add(Convert.ToInt64(r["id"]));
                                PropertyUpdate result_item = new PropertyUpdate();
                                result_item.Name = Convert.ToString(r["name"]);
                                // The raw reader object is kept, so Value can be a number, a
                                // string or DBNull.
                                result_item.Value = r["value"];
                                // DateTime.Parse uses the current culture to read the stored time
                                // text.
                                result_item.Time = DateTime.Parse(Convert.ToString(r["time"]));
                                result.Add(result_item);

                                _lastReadRowId = Convert.ToInt32(r["id"]);
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Error reading SQL query result: " + ex);
                            }
                        }

                        Log.Debug("Read " + result.Count.ToString() + " entries from DB in GetParameterLoggingData");
                    }

                    // Set the read flag for the queried rows
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Set rows to read even if we ignore the read flag, so we don't retransmit things.
                        // Marks only the ids that were read above, so rows inserted meanwhile
                        // stay unread.
                        cmd.CommandText = "UPDATE parameters SET read = 'true' WHERE id = @id";
                        // One parameter object is reused, and only its value changes for each id.
                        SQLiteParameter idParameter = cmd.Parameters.Add("@id", DbType.Int64);

                        bool writeSucceeded = false;
                        // Each busy attempt is followed by a 100 ms sleep, so four busy results
                        // wait about 400 ms in total.
                        for (int i = 0; i < 4; i++)
                        {
                            // Try executing 4 times, DB might be locked by another writer at the same time
                            try
                            {
                                // One transaction, so a busy retry marks the rows again from the start.
                                using (SQLiteTransaction transaction = conn.BeginTransaction())
                                {
                                    foreach (long id in readIds)
                                    {
                                        idParameter.Value = id;
                                        cmd.ExecuteNonQuery();
                                    }
                                    // A transaction disposed without Commit rolls back, so a
                                    // failed attempt leaves no rows half marked.
                                    transaction.Commit();
                                }
                                writeSucceeded = true;
                                break;
                            }
                            catch (SQLiteException ex)
                            {
                                if (ex.ErrorCode == 5)
                                {
                                    // DB is busy, try again in a very short moment
                                    Log.Debug("DB write returned code 5 - SQLITE_BUSY. Retrying.");
                                    Thread.Sleep(100);
                                }
                                else
                                {
                                    // Any other SQLite error reaches the outer catch. The rows are
                                    // still returned but stay unread, so the next unread query
                                    // returns them again.
                                    throw;
                                }
                            }
                        }

                        if (!writeSucceeded)
                        {
                            // The rows read are returned anyway but remain unread.
                            Log.Error("Failed to write to DB after 4 tries.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before the failure are still in result.
                Log.Error("Error getting data from database: " + ex);
            }
            
            return result;
        }
    }
}
