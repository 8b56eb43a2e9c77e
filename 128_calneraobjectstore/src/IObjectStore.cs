/*
 * Declares a disposable store handle that exposes its database connection and the factory it came
 * from, and hands out command and query objects.
 */
using System;
using System.Data.Common;

namespace calnera.objectstore;

public interface IObjectStore : IDisposable
{
    DbConnection DbConnection { get; }
    IObjectStoreFactory Factory { get; }
    bool IsDisposed { get; }

    IObjectStoreCommands CreateCommands();
    IQueryableObjectStore AsQueryable();
}
