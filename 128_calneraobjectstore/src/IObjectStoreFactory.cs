/*
 * Declares the factory that opens an object store under creation flags and produces stores,
 * command objects and query objects. It controls the lifetime of changes through save, reset,
 * rollback and close, and it reports the schema version and revisions.
 */
using System;
using System.Collections.Generic;

namespace calnera.objectstore;

public enum CreateFactoryFlags
{
    Default = 0,
    /// <summary>
    /// Each value is a distinct power of two, so several can be OR-ed into one Flags value.
    /// </summary>
    ReadOnly = 1,
    Overwrite = 2,
    NoMasterTransaction = 4,
    IsAnalysis = 8,
    NoPermaDelete = 16,
    NoGCOnClose = 32,
    ResetExisting = 64,
    Versioning = 128,
    // The names the SQLite store uses for the values above.
    None = Default,
    Create = Overwrite,
    KeepUncommitted = NoMasterTransaction,
    UseAnalysis = IsAnalysis,
    DisableDeleteOptimization = NoPermaDelete,
    DisableCleanup = NoGCOnClose
}

public interface IObjectStoreFactory : IDisposable
{
    CreateFactoryFlags Flags { get; }
    bool UseAnalysis { get; }
    long LatestRevision { get; }
    Version SchemaVersion { get; }
    IEnumerable<Revision> Revisions { get; }

    IObjectStore CreateStore();

    IObjectStoreCommands CreateCommands();

    IQueryableObjectStore CreateQueryableObjectStore();

    void Close(bool saveChanges, IProgress<string>? progress = null);
    void SaveChanges();
    void Reset();
    void Rollback();
}
