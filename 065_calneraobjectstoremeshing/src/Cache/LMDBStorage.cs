/*
 * Stores byte values under UTF-8 string keys in a single-file LightningDB (LMDB) environment. Each
 * read, write, delete and count waits on a 64-slot semaphore and checks that the environment is
 * open; if it is not, it logs a warning and returns an empty or zero result. Several puts can
 * share one commit through a transaction from CreateWriteTransaction. Reset recreates the file,
 * while LiveReset empties it in place.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using LightningDB;
using Microsoft.Extensions.Logging;

namespace calnera.objectstore.meshing.Cache;

internal class LMDBStorage {
  
  /// <summary>
  /// Path of the LMDB data file itself; with NoSubDir the lock file sits beside it at this path
  /// plus "-lock".
  /// </summary>
  private readonly string file;
  private LightningEnvironment environment;
  private readonly SemaphoreSlim concurrentAccessLimit;
  private static readonly ILogger Log =
    Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(LMDBStorage));

  public LMDBStorage(string file) {
    this.file = file;
    Open();
    // Limit the number of concurrent transactions.
    concurrentAccessLimit = new SemaphoreSlim(64);
  }

  // A counter of each cache entry
  public long EntryCount {
    get {
      concurrentAccessLimit.Wait();
      if (!environment.IsOpened) {
        Log.LogWarning("EntryCount failed: environment is not opened.");
        // The early exit sits outside the try, so the slot taken by Wait has to be released by
        // hand here.
        concurrentAccessLimit.Release();
        return 0;
      }

      try {
        using (var tx = environment.BeginTransaction(
                 TransactionBeginFlags.ReadOnly)) {
          using (var db = tx.OpenDatabase()) {
            // Counts entries in the unnamed default database inside a read-only transaction.
            return tx.GetEntriesCount(db);
          }
        }
      } finally {
        concurrentAccessLimit.Release();
      }
    }
  }

  public ReadOnlySpan<byte> Get(string key) {
    concurrentAccessLimit.Wait();
    if (!environment.IsOpened) {
      Log.LogWarning("Get failed: environment is not opened.");
      concurrentAccessLimit.Release();
      return ReadOnlySpan<byte>.Empty;
    }

    try {
      using (var tx = environment.BeginTransaction(
               TransactionBeginFlags.ReadOnly)) {
        using (var db = tx.OpenDatabase()) {
          (MDBResultCode, MDBValue, MDBValue) result =
            tx.Get(db, Encoding.UTF8.GetBytes(key));
          // The value is copied because the span points into memory owned by the read transaction,
          // which is disposed before the caller reads it.
          return result.Item3.AsSpan().ToArray();
        }
      }
    } finally {
      concurrentAccessLimit.Release();
    }
  }

  public void Put(string key, byte[] data,
                  LightningTransaction tx = null) {
    concurrentAccessLimit.Wait();
    if (!environment.IsOpened) {
      Log.LogWarning("Put failed: environment is not opened.");
      concurrentAccessLimit.Release();
      return;
    }

    LightningTransaction writeTransaction = null;
    try {
      writeTransaction = tx ?? environment.BeginTransaction();
      using (var database = writeTransaction.OpenDatabase()) {
        writeTransaction.Put(database, Encoding.UTF8.GetBytes(key), data);
        // With a caller-supplied transaction the put stays uncommitted and undisposed; whoever
        // obtained it from CreateWriteTransaction must commit and dispose it.
        if (tx != null) {
          return;
        }

        writeTransaction.Commit();
        writeTransaction.Dispose();
      }
    } finally {
      if (tx == null) {
        writeTransaction?.Dispose();
      }
      concurrentAccessLimit.Release();
    }
  }

  public void Reset() {
    // The environment is disposed before its files are deleted, and Open then creates an empty
    // file at the same path.
    Close();
    Delete();
    Open();
  }

  public void LiveReset() {
    concurrentAccessLimit.Wait();
    if (!environment.IsOpened) {
      Log.LogWarning("LiveReset failed: environment is not opened.");
      concurrentAccessLimit.Release();
      return;
    }

    try {
      using (var tx = environment.BeginTransaction()) {
        using (var db = tx.OpenDatabase()) {
          // Truncate drops every entry but keeps the environment and file open, unlike Reset.
          db.Truncate(tx);
          tx.Commit();
        }
      }
    } finally {
      concurrentAccessLimit.Release();
    }
  }

  public void Save() {
    // Not required, we default to "NoSync" mode. The OS is in charge of persisting the data to disk.
  }

  public void Close() {
    environment.Dispose();
  }

  public void Remove(string key) {
    concurrentAccessLimit.Wait();
    if (!environment.IsOpened) {
      Log.LogWarning("Remove failed: environment is not opened.");
      concurrentAccessLimit.Release();
      return;
    }

    try {
      using (var txt = environment.BeginTransaction()) {
        using (var db = txt.OpenDatabase()) {
          txt.Delete(db, Encoding.UTF8.GetBytes(key));
          txt.Commit();
        }
      }
    } finally {
      concurrentAccessLimit.Release();
    }
  }

  public void Delete() {
    // File.Delete ignores a missing file, so the data file needs no existence check.
    File.Delete(file);

    if (File.Exists(file + "-lock")) {
      File.Delete(file + "-lock");
    }
  }

  private void Open() {
    try {
      // MapSize 2147483648000 bytes is 1000 times 2^31, the largest size the database may grow to.
      environment = new LightningEnvironment(file, new EnvironmentConfiguration {
        MapSize = 2147483648000L,
        // AutoResizeWindows = true (Windows-only file growth; LightningDB 0.23 has no such setting)
      });
      // NoSync skips flushing on commit, which is why Save does nothing; NoThreadLocalStorage ties
      // reader slots to transactions rather than threads.
      environment.Open(EnvironmentOpenFlags.NoSubDir | EnvironmentOpenFlags.NoSync |
                       EnvironmentOpenFlags.NoThreadLocalStorage,
                       UnixAccessMode.OwnerRead | UnixAccessMode.OwnerWrite |
                       UnixAccessMode.GroupRead | UnixAccessMode.GroupWrite |
                       UnixAccessMode.OtherRead | UnixAccessMode.OtherWrite);
    } catch (LightningException e) {
      Log.LogWarning(e, "Open failed.");
      environment.Dispose();
      throw;
    }
  }

  public void Put(string key, ReadOnlySpan<byte> data) {
    Put(key, data.ToArray());
  }

  public LightningTransaction CreateWriteTransaction() {
    // Takes no semaphore slot and returns null when the environment is closed, so callers must
    // check before passing it to Put.
    if (!environment.IsOpened) {
      Log.LogWarning(
        "CreateWriteTransaction failed: environment is not opened.");
      return null;
    }
    return environment.BeginTransaction();
  }
}
