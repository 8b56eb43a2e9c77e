/*
 * Creates new database connections and reports the schema version; disposable.
 */
using System;
using System.Data.Common;

namespace calnera.objectstore.sqlite.database
{
    internal interface IDbConnectionFactory : IDisposable
    {
        Version SchemaVersion { get; }
        DbConnection CreateConnection();
    }
}
