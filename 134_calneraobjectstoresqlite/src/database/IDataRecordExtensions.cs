/*
 * Null-tolerant column readers: a database NULL yields double.NaN or null instead of the typed
 * getter throwing.
 */
using System.Data;

namespace calnera.objectstore.sqlite.database;

internal static class IDataRecordExtensions
{
    public static double GetDoubleOrNaN(this IDataRecord record, int i) =>
        record.IsDBNull(i) ? double.NaN : record.GetDouble(i);

    public static string GetStringOrNull(this IDataRecord record, int i) =>
        record.IsDBNull(i) ? null : record.GetString(i);
}
