/*
 * One schema migration step, labelled by version, run against a connection.
 */
using System;
using System.Data.Common;

namespace calnera.objectstore.sqlite.database
{
    internal interface IMigrationStep
    {
        string Version { get; }
        bool Required { get; }
        void Execute(DbConnection db);
    }
}
