/*
 * Sets or clears the IsDeleted flag on rows of the Objects table for a list of IDs. A null or
 * empty list does nothing, and lists longer than 100000 IDs are split into batches so each UPDATE
 * stays bounded. Each batch runs as its own command.
 */
using System;
using System.Data.Common;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
    internal static class SoftDeleteCommand
    {
        private const int SQLITE_MAX_IN_PARAMETER_COUNT = 100000;

        public static void SetDeletedStorageObjects(DbConnection dbConnection, bool isDeleted, long[] ids)
        {
            if (ids == null || ids.Length == 0) return;

            if (ids.Length <= SQLITE_MAX_IN_PARAMETER_COUNT)
            {
                SetDeletedCore(dbConnection, isDeleted, ids);
            }
            else
            {
                // Example: 250000 IDs give batches of 100000 and 100000, then a freshly sized
                // buffer of 50000 for the tail; i advances by the buffer length on each pass.
                var i = 0;
                var buffer = new long[SQLITE_MAX_IN_PARAMETER_COUNT];
                while (i < ids.Length)
                {
                    if (ids.Length - i < buffer.Length)
                    {
                        buffer = new long[ids.Length - i];
                    }
                    Array.Copy(ids, i, buffer, 0, buffer.Length);

                    SetDeletedCore(dbConnection, isDeleted, buffer);
                    i += buffer.Length;
                }
            }
        }

        /// <summary>
        /// The flag and the IDs are written into the SQL text as numbers, not bound as parameters,
        /// and a single ID uses equality instead of IN. Returns the affected row count, which the
        /// caller does not use.
        /// </summary>
        private static int SetDeletedCore(DbConnection dbConnection, bool isDeleted, long[] ids)
        {
            int intDel = isDeleted ? 1 : 0;

            string commandText;
            if (ids.Length == 1)
            {
                commandText = $"UPDATE [Objects] SET [IsDeleted] = {intDel} WHERE ID = {ids.First()};";
            }
            else
            {
                commandText = $"UPDATE [Objects] SET [IsDeleted] = {intDel} WHERE ID IN ({String.Join(",", ids)});";
            }

            using (var command = dbConnection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.Text;
                command.CommandText = commandText;

                return command.ExecuteNonQuery();
            }
        }
    }
}
