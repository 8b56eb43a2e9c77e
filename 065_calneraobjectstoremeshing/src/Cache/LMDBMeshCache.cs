/*
 * Stores triangle meshes in an LMDB key-value store, indexed per object id. Key "{id}" holds a
 * binary list of entry infos, and "{id}_{quality}" holds one serialized mesh. Ids passed to
 * PushTemp get keys prefixed with "t", so their data goes to staging keys until Save moves it to
 * plain keys or Shutdown deletes it. Each guarded call registers on a CountdownEvent that starts
 * at one. Shutdown writes metadata, releases that base count, waits for calls in flight and closes
 * storage; after that, guarded calls return early with empty results. Extensions encodes and
 * decodes the index lists.
 */
using calnera.objectstore.meshing.Service;

using LightningDB;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;

namespace calnera.objectstore.meshing.Cache
{
    internal class LMDBMeshCache : IMeshCache
    {
        private const string versionKey = "version";
        private const string objectstoreRevisionKey = "objectstoreRevision";
        private const string cacheInfoKey = "cacheinfo";
        private const string etfKey = "etf";
        private const string lssiKey = "lssi";

        /// <summary>
        /// Version written into the store at Shutdown; ReadVersion reports what an earlier shutdown
        /// stored.
        /// </summary>
        public static Version WriteVersion { get => new(1, 0); }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(LMDBMeshCache));

        private readonly LMDBStorage storage;
        /// <summary>
        /// Ids whose keys carry the "t" staging prefix, for reads as well as writes.
        /// </summary>
        private readonly HashSet<long> tempIds = [];
        /// <summary>
        /// Tracks operations in flight so Shutdown can wait for them before closing storage.
        /// </summary>
        private readonly CountdownEvent syncCounter;
        private bool shutdown = false;

        public LMDBMeshCache(string file)
        {
            Log.Debug("Initializing LMDB MeshCache.");
            storage = new LMDBStorage(file);
            // The initial count of one keeps IsSet false while the cache is open. Operations add
            // and signal on top of it, and only Shutdown signals this base count.
            syncCounter = new CountdownEvent(1);
            var version = storage.Get(versionKey);
            if (!version.IsEmpty)
            {
                try
                {
                    // Stored as UTF-8 text such as "1.0". A missing key leaves ReadVersion null,
                    // and so does text that fails to parse.
                    ReadVersion = Version.Parse(Encoding.UTF8.GetString(version));
                }
                catch { }
            }
        }

        public Version ReadVersion { get; }

        public void Put(MeshEntry entry)
        {
            // Entries without a mesh are dropped, as are puts after shutdown.
            if (shutdown || entry.Mesh is null || syncCounter.IsSet)
            {
                return;
            }

            syncCounter.AddCount();

            // Serialization and the storage writes both sit inside the OutOfMemoryException
            // handler, which logs the mesh as too large and drops it.
            try
            {
                var serializedMesh = TriangleMeshIO.SerializeDataToBytes(entry.Mesh);

                Log.Debug($"Put for Id: {entry.Id}, Quality: {entry.Quality}");
                var existingEntries = storage.Get(KeyFor(entry.Id)).ToMeshEntryInfos();
                using LightningTransaction? transaction = storage.CreateWriteTransaction();
                if (transaction == null)
                {
                    Log.Warn("Failed to create transaction.");
                    // The finally block still signals on this early return.
                    return;
                }

                // The index gains an entry only for a new quality. Example: id 42 already holds
                // qualities 2 and 4 and gets another put with 4. The index stays as it is, and
                // only mesh key "42_4" is overwritten.
                if (existingEntries.All(existing => existing.Quality != entry.Quality))
                {
                    Log.Debug("Adding new entry.");
                    List<MeshEntryInfo> newEntry = [.. existingEntries, entry.ToMeshEntryInfo()];
                    storage.Put(KeyFor(entry.Id), newEntry.ToArray().ToBytes(), transaction);
                }

                Log.Debug("Saving Mesh.");
                // The index update and the mesh bytes go into one transaction, so they commit
                // together.
                storage.Put(KeyFor(entry.ToMeshEntryInfo()), entry.Mesh is null ? [] : serializedMesh, transaction);

                transaction.Commit();
                transaction.Dispose();
            }
            catch (OutOfMemoryException)
            {
                Log.Error($"Mesh for Id {entry.Id} and Quality {entry.Quality} exceeded storage limits and was not saved.");
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        public MeshEntry? Get(long id, SurfaceQuality quality = SurfaceQuality.Default)
        {
            if (shutdown || syncCounter.IsSet)
            {
                return null;
            }

            syncCounter.AddCount();

            try
            {
                Log.Debug($"Get for Id {id}, Quality {quality}");
                var entryInfo = EntriesForId(id).FirstOrDefault(entry => entry.Quality == quality);

                // No index entry for the quality yields the default value.
                if (entryInfo == default)
                {
                    Log.Debug("No entry found.");
                    return null;
                }

                Log.Debug("Returning entry.");

                // The key resolves through tempIds, so a temp id reads its "t" staging key.
                var rawMesh = storage.Get(KeyFor(id, quality));
                TriangleMesh? mesh = null;
                if (rawMesh.Length != 0)
                {
                    mesh = TriangleMesh.FromSpan(rawMesh);
                }
                else
                {
                    // An index entry with no mesh bytes is dropped from the index. The call still
                    // returns a MeshEntry built from the index info, with a null mesh. The nested
                    // Remove adds its own count while this call holds one.
                    Log.Debug("Broken Index found, removing entry.");
                    Remove(id, quality);
                }

                return new MeshEntry(entryInfo.Id, entryInfo.Quality, entryInfo.Faces, mesh);
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        public MeshEntryInfo[] EntriesForId(long id)
        {
            if (shutdown || syncCounter.IsSet)
            {
                return [];
            }

            syncCounter.AddCount();

            try
            {
                // A missing key gives an empty span, which decodes to an empty array.
                return storage.Get(KeyFor(id)).ToMeshEntryInfos();
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        public bool ContainsAny(long id)
        {
            // False after shutdown. Also false for an id whose index Remove rewrote to zero
            // entries.
            return EntriesForId(id).Any();
        }

        public void Remove(long id, SurfaceQuality quality)
        {
            if (shutdown || syncCounter.IsSet)
            {
                return;
            }

            syncCounter.AddCount();
            try
            {
                Log.Debug($"Remove for Id:{id} Quality:{quality}");
                var existingEntries = EntriesForId(id);

                var entryToDelete = existingEntries.FirstOrDefault(entry => entry.Quality == quality);
                if (entryToDelete == default)
                {
                    Log.Warn($"Remove for Id:{id} Quality:{quality}: No entry found.");
                    return;
                }

                // The index is rewritten without the quality, not deleted. Removing the last
                // quality therefore leaves key "{id}" holding a zero-count list of 8 bytes.
                storage.Put(KeyFor(entryToDelete.Id), existingEntries.Where(e => e.Quality != quality).ToArray().ToBytes());
                storage.Remove(KeyFor(id, quality));
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        public void RemoveAll(IEnumerable<long> ids)
        {
            if (shutdown || syncCounter.IsSet)
            {
                return;
            }

            syncCounter.AddCount();
            try
            {
                foreach (var id in ids)
                {
                    // The private overload deletes the index key and every mesh key listed in it.
                    Remove(id);
                }
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        public void Clear()
        {
            if (shutdown || syncCounter.IsSet)
            {
                return;
            }

            syncCounter.AddCount();
            try
            {
                // Temp ids are forgotten along with the data, so later keys for those ids have no
                // prefix.
                tempIds.Clear();
                storage.Reset();
            }
            catch (IOException e)
            {
                Log.Error("Failed to reset 3DCache.", e);
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        public void LiveClear()
        {
            if (shutdown || syncCounter.IsSet)
            {
                return;
            }

            syncCounter.AddCount();
            try
            {
                tempIds.Clear();
                storage.LiveReset();
            }
            catch (IOException e)
            {
                Log.Error("Failed to live reset 3DCache.", e);
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        public void Save()
        {
            if (shutdown || syncCounter.IsSet)
            {
                return;
            }

            syncCounter.AddCount();
            try
            {
                foreach (var tempId in tempIds)
                {
                    // The entry list is read while the id is still temp, so it comes from the "t"
                    // index. Removing the id afterwards makes KeyFor(entry) give the plain key,
                    // while forceTemp still gives the staging key. Example: temp id 7 with quality
                    // value 3 moves "t7_3" to "7_3", then "t7" to "7".
                    var entries = EntriesForId(tempId);
                    tempIds.Remove(tempId);

                    foreach (var entry in entries)
                    {
                        storage.Put(KeyFor(entry), storage.Get(KeyFor(entry, true)));
                        storage.Remove(KeyFor(entry, true));
                    }
                    storage.Put(KeyFor(tempId), storage.Get(KeyFor(tempId, true)));
                    storage.Remove(KeyFor(tempId, true));
                }

                // Flushes the promoted keys to disk.
                storage.Save();
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        public bool Empty
        {
            get
            {
                if (shutdown || syncCounter.IsSet)
                {
                    return false;
                }

                syncCounter.AddCount();
                try
                {
                    // True when the store reports at most two entries. Returns false, not true,
                    // once shut down.
                    return storage.EntryCount <= 2;
                }
                finally
                {
                    syncCounter.Signal();
                }
            }
        }

        public long Revision
        {
            get
            {
                if (shutdown || syncCounter.IsSet)
                {
                    return 0;
                }

                syncCounter.AddCount();
                try
                {
                    var value = storage.Get(objectstoreRevisionKey);

                    // Stored as the eight BitConverter bytes of a long in machine byte order. A
                    // missing key reads as 0, and so does any read after shutdown.
                    return value.IsEmpty ? 0 : BitConverter.ToInt64(value.ToArray());
                }
                finally
                {
                    syncCounter.Signal();
                }
            }
            set
            {
                if (shutdown || syncCounter.IsSet)
                {
                    return;
                }

                syncCounter.AddCount();
                try
                {
                    storage.Put(objectstoreRevisionKey, BitConverter.GetBytes(value));
                }
                finally
                {
                    syncCounter.Signal();
                }
            }
        }

        public float ErrorToleranceFactor
        {
            get
            {
                if (shutdown || syncCounter.IsSet)
                {
                    return 0;
                }

                syncCounter.AddCount();
                try
                {
                    var value = storage.Get(etfKey);
                    // Four BitConverter bytes of a float. Missing or shut down reads as 0.
                    return value.IsEmpty ? 0 : BitConverter.ToSingle(value.ToArray());
                }
                finally
                {
                    syncCounter.Signal();
                }
            }
            set
            {
                if (shutdown || syncCounter.IsSet)
                {
                    return;
                }

                syncCounter.AddCount();
                try
                {
                    storage.Put(etfKey, BitConverter.GetBytes(value));
                }
                finally
                {
                    syncCounter.Signal();
                }
            }
        }

        public int LiveSurfaceSmoothingIterations
        {
            get
            {
                if (shutdown || syncCounter.IsSet)
                {
                    return 0;
                }

                syncCounter.AddCount();
                try
                {
                    var value = storage.Get(lssiKey);
                    // Four BitConverter bytes of an int. Missing or shut down reads as 0.
                    return value.IsEmpty ? 0 : BitConverter.ToInt32(value.ToArray());
                }
                finally
                {
                    syncCounter.Signal();
                }
            }
            set
            {
                if (shutdown || syncCounter.IsSet)
                {
                    return;
                }

                syncCounter.AddCount();
                try
                {
                    storage.Put(lssiKey, BitConverter.GetBytes(value));
                }
                finally
                {
                    syncCounter.Signal();
                }
            }
        }

        public void Shutdown(long lastRevision, float lastEtf, int lastLssi)
        {
            if (shutdown || syncCounter.IsSet)
            {
                return;
            }

            Log.Debug("Shutdown received.");

            // Staged data of temp ids is discarded, not promoted. Iterating a copy lets the set
            // change inside the loop.
            foreach (var tempId in tempIds.ToArray())
            {
                var entries = EntriesForId(tempId);
                tempIds.Remove(tempId);

                foreach (var entry in entries)
                {
                    storage.Remove(KeyFor(entry, true));
                }
                storage.Remove(KeyFor(tempId, true));
            }

            storage.Put(versionKey, Encoding.UTF8.GetBytes(WriteVersion.ToString()));
            storage.Put(cacheInfoKey, BitConverter.GetBytes(long.MaxValue));

            // These setters run while the base count is still held. After the Signal below they
            // could find IsSet true and skip the write.
            Revision = lastRevision;

            ErrorToleranceFactor = lastEtf;
            LiveSurfaceSmoothingIterations = lastLssi;

            storage.Save();

            // Releases the base count. Wait then blocks until every call that already added a
            // count has signalled, so storage is closed with no guarded call still running.
            syncCounter.Signal();
            syncCounter.Wait();
            storage.Close();

            shutdown = true;
            Log.Debug("Shutdown complete.");
        }

        public void PushTemp(long[] ids)
        {
            // Not guarded by shutdown, and UnionWith ignores duplicates. From now on every key for
            // these ids gets the "t" prefix, so plain data stored earlier for them is not seen
            // until Save.
            Log.Debug("Push Temp for " + string.Join(',', ids));
            tempIds.UnionWith(ids);
        }

        public void Close(bool deleteOnClose)
        {
            // Storage is deleted only on request. An IOException is logged, not thrown.
            if (deleteOnClose)
            {
                try
                {
                    storage.Delete();
                }
                catch (IOException e)
                {
                    Log.Error("Failed to delete 3DCache.", e);
                }
            }
            Log.Debug("Closed.");
        }

        private void Remove(long id)
        {
            if (shutdown || syncCounter.IsSet)
            {
                return;
            }

            syncCounter.AddCount();
            try
            {
                Log.Debug($"Remove for Id:{id}");
                var existingEntries = EntriesForId(id);
                if (existingEntries.Length == 0)
                {
                    return;
                }

                // Deletes the index key first, then the mesh key of every quality it listed.
                storage.Remove(KeyFor(id));
                foreach (var entry in existingEntries)
                {
                    storage.Remove(KeyFor(entry.Id, entry.Quality));
                }
            }
            finally
            {
                syncCounter.Signal();
            }
        }

        private string KeyFor(MeshEntryInfo entry, bool forceTemp = false)
        {
            // Example: id 42 with quality value 3 gives "42_3", or "t42_3" when forced or when 42
            // is temp.
            return $"{(forceTemp || tempIds.Contains(entry.Id) ? "t" : "")}{entry.Id}_{(int)entry.Quality}";
        }

        private string KeyFor(long id, SurfaceQuality quality)
        {
            // Same mesh key as the entry overload, but only tempIds decides the prefix.
            return $"{(tempIds.Contains(id) ? "t" : "")}{id}_{(int)quality}";
        }

        private string KeyFor(long id, bool forceTemp = false)
        {
            // Index key: "42", or "t42" when forced or temp.
            return $"{(forceTemp || tempIds.Contains(id) ? "t" : "")}{id}";
        }
    }

    internal static class Extensions
    {
        /// <summary>
        /// Layout: an Int64 count, then three Int64 values per entry (id, quality, faces). Two
        /// entries read 8 + 2 × 24 = 56 bytes.
        /// </summary>
        internal static unsafe MeshEntryInfo[] ToMeshEntryInfos(this ReadOnlySpan<byte> raw)
        {
            if (raw.IsEmpty)
            {
                return [];
            }

            // Pinning the span lets an UnmanagedMemoryStream wrap it, so BinaryReader reads it in
            // place.
            fixed (byte* ptr = &raw.GetPinnableReference())
            {
                using var stream = new UnmanagedMemoryStream(ptr, raw.Length);
                using var reader = new BinaryReader(stream);

                var size = (int)reader.ReadInt64();
                var entries = new MeshEntryInfo[size];
                for (int i = 0; i < size; ++i)
                {
                    entries[i] = new MeshEntryInfo(
                        reader.ReadInt64(),
                        (SurfaceQuality)reader.ReadInt64(),
                        reader.ReadInt64()
                    );
                }

                return entries;
            }
        }

        /// <summary>
        /// Writes the layout ToMeshEntryInfos reads, with the count and quality widened to long.
        /// </summary>
        internal static byte[] ToBytes(this MeshEntryInfo[] entries)
        {
            using var stream = new MemoryStream();

            using var writer = new BinaryWriter(stream);
            writer.Write((long)entries.Length);
            foreach (var entry in entries)
            {
                writer.Write(entry.Id);
                writer.Write((long)entry.Quality);
                writer.Write(entry.Faces);
            }

            return stream.ToArray();
        }
    }
}
