/*
 * Runs the 1.12 script inside a transaction and raises schema_version by one so the schema is read
 * again. It turns writable_schema off, commits, and only then records version 1.12.
 */
using System.Data.Common;
using System.Linq;

namespace calnera.objectstore.sqlite.database
{
  internal class Migration_1_12 : IMigrationStep
  {
    public string Version => "1.12";
    public bool Required => false;

    public void Execute(DbConnection db)
    {
      using var t = db.BeginTransaction();
      var version = db.SqlQueryInt("PRAGMA schema_version;").First();
      db.ExecuteSqlCommand(Resources.migrate_1_12);
      version++;
      db.ExecuteSqlCommand($"PRAGMA schema_version={version};");
      db.ExecuteSqlCommand("PRAGMA writable_schema=OFF;");
      t.Commit();
      MigrationHelper.UpdateSchemaVersion(db, Version);
    }
  }
}
