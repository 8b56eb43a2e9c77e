using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace calnera.objectstore.sqlite.database;

internal static class MigrationHelper
{
    private const string SQL_GetMigrationHistory = "SELECT * FROM [__calnera__]";

    public static IEnumerable<MigrationHistory> GetMigrations(this IDbConnection db)
    {
        // Columns are read by position from SELECT *, so Id must be the first column and Version
        // the second; the query only runs when the result is enumerated.
        return db.SqlQuery(SQL_GetMigrationHistory, reader => new MigrationHistory
        {
            Id = reader.GetInt64(0),
            Version = reader.GetString(1)
        });
    }

    public static bool HasForeignKeys(DbConnection db, string tableName)
    {
        var query = $"SELECT count(*) FROM pragma_foreign_key_list('{EscapeLiteral(tableName)}');";
        return db.SqlQueryLong(query).FirstOrDefault() > 0;
    }

    /// <summary>
    /// Returns only the SQL text; the caller runs it and compares the count.
    /// </summary>
    public static string HasIndexQuery(string indexName, string tableName) =>
        $"SELECT count(*) FROM sqlite_master WHERE type='index' AND name='{EscapeLiteral(indexName)}' AND tbl_name='{EscapeLiteral(tableName)}';";

    public static bool HasMigrationHistory(DbConnection db)
    {
        var q = "SELECT count(name) FROM sqlite_master WHERE type='table' AND name='__calnera__';";

        return db.SqlQueryInt(q).FirstOrDefault() > 0;
    }

    public static bool HasTable(DbConnection db, string tableName)
    {
        var query = HasTableQuery(tableName);

        return db.SqlQueryLong(query).FirstOrDefault() > 0;
    }

    public static bool HasTableColumn(DbConnection db, string tableName, string columnName)
    {
        var query = $"SELECT count(*) FROM pragma_table_info('{EscapeLiteral(tableName)}') WHERE name = '{EscapeLiteral(columnName)}';";

        return db.SqlQueryLong(query).FirstOrDefault() > 0;
    }

    public static string HasTableQuery(string tableName) =>
        $"SELECT count(*) FROM sqlite_master WHERE type='table' AND name='{EscapeLiteral(tableName)}';";

    /// <summary>
    /// Adds one history row holding the given version and the label built by GetApplication.
    /// </summary>
    public static void UpdateSchemaVersion(DbConnection db, string version)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = "INSERT INTO [__calnera__] ([Version],[Application]) VALUES (@p0,@p1);";
        var parameter = cmd.CreateParameter();
        parameter.ParameterName = "p0";
        parameter.DbType = DbType.String;
        parameter.Value = version;
        cmd.Parameters.Add(parameter);

        var app = typeof(SQLiteDbInitializer).Assembly.GetName();
        parameter = cmd.CreateParameter();
        parameter.ParameterName = "p1";
        parameter.DbType = DbType.String;
        parameter.Value = GetApplication();
        cmd.Parameters.Add(parameter);

        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Doubling each single quote keeps the value inside its literal, so a'b becomes a''b; null
    /// stays null.
    /// </summary>
    private static string EscapeLiteral(string value) => value?.Replace("'", "''");

    private static string GetApplication()
    {
        try
        {
            var assembly = typeof(SQLiteDbInitializer).Assembly;
            var application = assembly.GetCustomAttribute<AssemblyProductAttribute>();
            var revision = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            // Product name or a fixed label, followed by a space and the informational version
            // when that attribute exists.
            var result = application?.Product ?? "calnera ObjectStore";
            if (revision != null)
            result += " " + revision.InformationalVersion;
            return result;
        }
        catch
        {
            return "calnera ObjectStore";
        }
    }
}

/// <summary>
/// One row of the migration history table as read by GetMigrations.
/// </summary>
internal class MigrationHistory
{
    public long Id { get; set; }
    public string Version { get; set; }
}
