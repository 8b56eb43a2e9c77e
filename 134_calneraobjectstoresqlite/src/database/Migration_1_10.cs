/*
 * Turns the per-tag styles in TagStyles into StyleRules rows, one rule for each scope whose
 * objects carry the tag. Execute first creates TagStyles and ObjectStyles if they are absent and
 * runs the 1.10 schema script. It then reads every tag style in Id order. For each tag it asks for
 * the distinct scopes of the objects linked to it and inserts one rule per scope. Each rule's
 * Order comes from a counter kept separately for each scope. If requested, it then adds the
 * restore point tables, and it drops TagStyles last.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
  internal class Migration_1_10 : IMigrationStep
  {
    const string SQL_SELECT_TAGSTYLES =
      "SELECT [Id],[Value] FROM [TagStyles] ORDER BY [Id]";
    /// <summary>
    /// IF NOT EXISTS leaves databases that already have these tables untouched, and ensures the
    /// SELECT and DROP on TagStyles below always find a table.
    /// </summary>
    const string SQL_FIX_1_9 = @"
CREATE TABLE IF NOT EXISTS [TagStyles] (
	[Id] INTEGER PRIMARY KEY NOT NULL,
	[Value] TEXT NULL,
	FOREIGN KEY([Id]) REFERENCES [Tags]([Id]) ON DELETE CASCADE
);
CREATE TABLE IF NOT EXISTS [ObjectStyles] (
	[Id] INTEGER PRIMARY KEY NOT NULL,
	[Value] TEXT NULL,
	FOREIGN KEY([Id]) REFERENCES [Objects]([Id]) ON DELETE CASCADE
);
";
    const string SQL_DROP_TAGSTYLES = "DROP TABLE [TagStyles]";
    const string SQL_SELECT_SCOPES = @"
SELECT DISTINCT [OBJ].[Scope_Id] FROM [Objects2Tags] AS [O2T] INNER JOIN [Objects] AS [OBJ] ON ([O2T].[Object_Id] = [OBJ].[Id])
WHERE [O2T].[Tag_Id] = @p0
ORDER BY [OBJ].[Scope_Id]
";
    const string SQL_INSERT_STYLERULE =
      "INSERT INTO [StyleRules] ([Tag_Id],[Order],[Scope],[Value]) VALUES(@p0, @p1, @p2, @p3);";

    public string Version => "1.10";

    public bool Required => true;

    public bool CreateRestorePointTables { get; internal set; }

    public void Execute(DbConnection db)
    {
      // Maps each scope id to the last Order given out in that scope and is shared across all
      // tags, so rules in a scope are numbered by ascending tag id: tags 3 and 5 both used in
      // scope 7 get Order 1 and 2 there.
      var orderPerScope = new System.Collections.Generic.Dictionary<long, int>();

      // fix broken database
      db.ExecuteSqlCommand(SQL_FIX_1_9);

      // create new tables
      db.ExecuteSqlCommand(Resources.migrate_1_10);

      // read tag styles
      var tagStyles = GetTagStyles(db);

      // create scope/tag rules
      var factory = new SQLiteDbCommandFactory(db);
      using (var command = factory.GetCommand(11))
      {
        foreach (var tagStyle in tagStyles)
        {
          var scopes = db.SqlQueryLong(SQL_SELECT_SCOPES, tagStyle.Id).ToArray();
          // A tag that no object carries gets no rule, so its style is gone once TagStyles is
          // dropped below.
          if (scopes.Length == 0)
            continue;

          foreach (var scopeId in scopes)
          {
            if (!orderPerScope.TryGetValue(scopeId, out var order))
              order = 0;
            orderPerScope[scopeId] = ++order;
            db.ExecuteSqlCommand(SQL_INSERT_STYLERULE, tagStyle.Id,
              order, scopeId, tagStyle.Value);
          }
        }
      }

      // Set through the internal setter before Execute runs; when false, no restore point tables
      // or triggers are created.
      if (CreateRestorePointTables)
      {
        // create restore point tables and triggers
        db.ExecuteSqlCommand(Resources.migrate_1_10_restorepoint);
      }

      // remove old tables
      db.ExecuteSqlCommand(SQL_DROP_TAGSTYLES);
    }

    static TagStyle[] GetTagStyles(DbConnection db)
    {
      using (var command = db.CreateCommand())
      {
        command.CommandType = CommandType.Text;
        command.CommandText = SQL_SELECT_TAGSTYLES;
        // The styles are copied into an array, so the reader is finished before the insert loop
        // issues its own commands on the connection.
        return SQLiteRawSqlQuery.SelectIterator(command, (IDataRecord record) => new TagStyle
        {
          Id = record.GetInt64(0),
          Value = record.GetStringOrNull(1),
        }).ToArray();
      }
    }

    private class TagStyle
    {
      public long Id { get; set; }
      public string Value { get; set; }
    }
  }
}
