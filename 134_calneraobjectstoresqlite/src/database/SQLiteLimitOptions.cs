using System;
using System.Data.SQLite;
using System.Reflection;
using System.Runtime.InteropServices;

namespace calnera.objectstore.sqlite.database
{
    /// <summary>
    /// Run-time limits of a connection (sqlite3_limit). System.Data.SQLite 1.0.111, the version
    /// the package feed restores, has no SetLimitOption yet, so the limit is set on the
    /// connection's native handle in the provider's own SQLite.Interop library.
    /// </summary>
    internal enum SQLiteLimitOpsEnum
    {
        SQLITE_LIMIT_TRIGGER_DEPTH = 10,
    }

    internal static class SQLiteLimitOptions
    {
        [DllImport("SQLite.Interop.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_limit(IntPtr db, int id, int newVal);

        /// <summary>
        /// Sets the limit on an open connection and returns its previous value.
        /// </summary>
        public static int SetLimitOption(this SQLiteConnection connection, SQLiteLimitOpsEnum option, int value)
        {
            const BindingFlags Instance = BindingFlags.Instance | BindingFlags.NonPublic;
            object sql = typeof(SQLiteConnection).GetField("_sql", Instance).GetValue(connection);
            object handle = sql.GetType().GetField("_sql", Instance).GetValue(sql);
            IntPtr db = (IntPtr)typeof(CriticalHandle).GetField("handle", Instance).GetValue(handle);
            return sqlite3_limit(db, (int)option, value);
        }
    }
}
