/*
 * Thin helpers over IDbConnection that build a text command, run it, and either stream column
 * values from a reader, return one scalar, or return an affected-row count. The query methods are
 * iterators, so nothing runs until the result is enumerated, and the command and reader stay open
 * until enumeration ends or the enumerator is disposed. Parameters are bound by the names p0, p1
 * and so on.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace calnera.objectstore.sqlite.database;

internal static class DbConnectionExtensions
{
    /// <summary>
    /// The same reader object is handed to map for every row, so map must copy values out rather
    /// than keep the record.
    /// </summary>
    public static IEnumerable<T> SqlQuery<T>(this IDbConnection db, string sql, Func<IDataRecord, T> map)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandType = CommandType.Text;
        cmd.CommandText = sql;
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
            yield return map(reader);
    }

    public static T ExecuteScalar<T>(this IDbConnection db, string sql)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandType = CommandType.Text;
        cmd.CommandText = sql;
        // For a value type this cast unboxes, so T must be exactly the type the provider returns;
        // unboxing a boxed long as int throws InvalidCastException.
        return (T) cmd.ExecuteScalar();
    }

    public static IEnumerable<int> SqlQueryInt(this IDbConnection connection, string sql)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        using var r = cmd.ExecuteReader();
        while (r.Read())
            yield return (int) r.GetInt64(0);
    }

    public static IEnumerable<int> SqlQueryInt(this IDbConnection connection, string sql, string p0)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        // The SQL text must refer to this value through the p0 parameter name.
        cmd.AddParam("p0", DbType.String).Value = p0;
        using var r = cmd.ExecuteReader();
        while (r.Read())
            yield return (int) r.GetInt64(0);
    }

    public static IEnumerable<long> SqlQueryLong(this IDbConnection connection, string sql)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        using var r = cmd.ExecuteReader();
        while (r.Read())
            yield return r.GetInt64(0);
    }

    public static IEnumerable<long> SqlQueryLong(this IDbConnection connection, string sql, long p0)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.AddParam("p0", DbType.Int64).Value = p0;
        using var r = cmd.ExecuteReader();
        while (r.Read())
            yield return r.GetInt64(0);
    }

    public static IEnumerable<string> SqlQueryString(this IDbConnection connection, string sql)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        using var r = cmd.ExecuteReader();
        while (r.Read())
            yield return r.IsDBNull(0) ? null : r.GetString(0);
    }

    public static int ExecuteSqlCommand(this IDbConnection connection, string sql)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteNonQuery();
    }

    public static int ExecuteSqlCommand(this IDbConnection connection, string sql, params object[] parameter)
    {
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;

        // Each argument binds to the name of its position: with arguments "a" and 5, p0 is "a" and
        // p1 is 5; no DbType is set, so the provider infers it from the value.
        for (var i = 0; i < parameter.Length; i++)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = $"p{i}";
            p.Value = parameter[i];

            cmd.Parameters.Add(p);
        }

        return cmd.ExecuteNonQuery();
    }

    private static IDbDataParameter AddParam(this IDbCommand cmd, string name, DbType type)
    {
        var p = cmd.CreateParameter();
        p.ParameterName = name;
        p.DbType = type;
        cmd.Parameters.Add(p);

        return p;
    }
}
