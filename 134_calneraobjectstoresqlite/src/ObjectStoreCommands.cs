/*
 * Maps object-store operations onto database commands. Each public method gets a command from a
 * factory built over the store's connection by command id, fills its positional parameters, and
 * runs it as a scalar, a non-query or a reader. Batch methods fetch one command and rebind only
 * the changing slots per item, so values bound before the loop stay in place for every execution.
 * Reads go through extension helpers that turn rows into objects, and several lazy iterators issue
 * one query per item only when they are enumerated. The factory field is shared by every method,
 * so calls must come before Dispose, which clears it and also disposes the store when this
 * instance owns it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System;
using System.Linq;

using calnera.objectstore.geometry;

using Microsoft.Extensions.Logging;

using calnera.objectstore.sqlite.database;


namespace calnera.objectstore.sqlite
{
    /// <summary>
    /// Holds one command factory for its whole lifetime, and each method resolves its command id
    /// through it. The instance works from construction until Dispose sets the factory to null.
    /// After that, any method that reaches the factory throws NullReferenceException.
    /// </summary>
    public class ObjectStoreCommands : IObjectStoreCommands, IDisposable
    {
        /// <summary>
        /// Store whose connection the factory was built on. Store returns it, Dispose disposes it
        /// only when it is owned, and Dispose always sets it to null.
        /// </summary>
        IObjectStore m_objectStore;
        /// <summary>
        /// Source of every command except the one used by SetDeletedObjects. A null value marks the
        /// instance as disposed; see IsDisposed.
        /// </summary>
        DbCommandFactory m_factory;
        /// <summary>
        /// When true, Dispose also disposes the store. The one-argument constructor passes false,
        /// so in that case the caller keeps ownership.
        /// </summary>
        private readonly bool m_ownsStore;

        public ObjectStoreCommands(IObjectStore store)
            : this(store, false) { }

        /// <summary>
        /// Builds the factory from store.DbConnection straight away, so a null store throws here
        /// rather than on first use.
        /// </summary>
        public ObjectStoreCommands(IObjectStore store, bool ownsStore)
        {
            m_ownsStore = ownsStore;
            m_objectStore = store;
            m_factory = new SQLiteDbCommandFactory(store.DbConnection);
        }

        /// <summary>
        /// Returns null after Dispose, because Dispose clears the store reference whether or not it
        /// was owned.
        /// </summary>
        public IObjectStore Store
        {
            get
            {
                return m_objectStore;
            }
        }

        #region object stuff

        /// <summary>
        /// Inserts a given <see cref="StorageObject"/>.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>The lastInsertId, in this case this is the Id of the object.</returns>
        public long InsertObject(StorageObject obj)
        {
            // The slots are positional and must follow the command's placeholder order: name
            // first, then the bounds as X1, X2, Y1, Y2, Z1, Z2, T1, T2, then color, internal scope
            // id and numeric type id, twelve in all.
            DbCommand insert = m_factory.GetCommand((int)DbCommandID.ObjectInsert);
            insert.Parameters[0].Value = obj.Name;
            ObjectBounds b = obj.Bounds;
            insert.Parameters[1].Value = b.X1;
            insert.Parameters[2].Value = b.X2;
            insert.Parameters[3].Value = b.Y1;
            insert.Parameters[4].Value = b.Y2;
            insert.Parameters[5].Value = b.Z1;
            insert.Parameters[6].Value = b.Z2;
            insert.Parameters[7].Value = b.T1;
            insert.Parameters[8].Value = b.T2;
            insert.Parameters[9].Value = obj.Color;
            insert.Parameters[10].Value = obj.InternalScopeId;
            insert.Parameters[11].Value = obj.NumericTypeId;

            // The scalar is taken as the new id. If the command yields no row or a non-long value,
            // the as-cast gives null and the method returns 0, so a caller can treat 0 as no id.
            return (insert.ExecuteScalar() as long?) ?? 0;
        }

        public void InsertObjectWithId(StorageObject obj)
        {
            // Uses the same layout as InsertObject shifted one slot to the right, because the
            // caller's Id takes slot 0. Nothing is read back, so the row carries obj.Id exactly as
            // given.
            var cmd = m_factory.GetCommand((int)DbCommandID.ObjectInsertWithId);
            cmd.Parameters[0].Value = obj.Id;
            cmd.Parameters[1].Value = obj.Name;
            ObjectBounds b = obj.Bounds;
            cmd.Parameters[2].Value = b.X1;
            cmd.Parameters[3].Value = b.X2;
            cmd.Parameters[4].Value = b.Y1;
            cmd.Parameters[5].Value = b.Y2;
            cmd.Parameters[6].Value = b.Z1;
            cmd.Parameters[7].Value = b.Z2;
            cmd.Parameters[8].Value = b.T1;
            cmd.Parameters[9].Value = b.T2;
            cmd.Parameters[10].Value = obj.Color;
            cmd.Parameters[11].Value = obj.InternalScopeId;
            cmd.Parameters[12].Value = obj.NumericTypeId;

            cmd.ExecuteNonQuery();
        }

        public long InsertGeometry(Geometry geometry)
        {

            // Geometry bounds bind no T pair, so this command has six bound slots before the data,
            // parent id and type, nine in all.
            var insert = m_factory.GetCommand((int)DbCommandID.InsertGeometry);

            var bounds = geometry.Bounds;
            insert.Parameters[0].Value = bounds.X1;
            insert.Parameters[1].Value = bounds.X2;
            insert.Parameters[2].Value = bounds.Y1;
            insert.Parameters[3].Value = bounds.Y2;
            insert.Parameters[4].Value = bounds.Z1;
            insert.Parameters[5].Value = bounds.Z2;
            insert.Parameters[6].Value = geometry.Data;
            // The parent comes from geometry.Parent, so a geometry without a parent throws
            // NullReferenceException here. The BulkInsertGeometry overload that takes parentId
            // does not read Parent.
            insert.Parameters[7].Value = geometry.Parent.Id;
            insert.Parameters[8].Value = geometry.NumericTypeId;

            return (insert.ExecuteScalar() as long?) ?? 0;

        }

        /// <summary>
        /// Insert a segment mesh into the storage.
        /// </summary>
        /// <param name="objectId">The Id of the Segment</param>
        /// <param name="mesh">The segment mesh data.</param>
        /// <remarks>
        /// Only use this when using segment-specific meshes instead of object-based meshes.
        /// </remarks>
        [Obsolete("Direct interaction with Segment Meshes is deprecated. Use MeshService instead.")]
        public void InternalInsertOrReplaceSegmentMesh(long objectId, Mesh mesh)
        {
            // Forwards to the shared private writer without the segment-type check that
            // InsertOrReplaceSurfaceMesh performs.
            InsertOrReplaceMesh(objectId, mesh);
        }

        public void InsertOrReplaceSurfaceMesh(long objectId, Mesh mesh)
        {
            // Costs one extra type query per call. Segment ids are refused here, which leaves
            // InternalInsertOrReplaceSegmentMesh as this class's path for writing their meshes.
            if (GetObjectType(objectId) == ObjectTypes.Segment)
            {
                throw new ArgumentException("Access Segment Meshes via the MeshService.", nameof(objectId));
            }
            InsertOrReplaceMesh(objectId, mesh);
        }

        private void InsertOrReplaceMesh(long parentId, Mesh mesh)
        {

            // One command serves both insert and replace. The parent id goes in slot 0, followed
            // by data, transformation, materials and metadata.
            var replaceCmd = m_factory.GetCommand((int)DbCommandID.ReplaceMesh);
            replaceCmd.Parameters[0].Value = parentId;
            replaceCmd.Parameters[1].Value = mesh.Data;
            replaceCmd.Parameters[2].Value = mesh.Transformation;
            replaceCmd.Parameters[3].Value = mesh.Materials;
            replaceCmd.Parameters[4].Value = mesh.Metadata;

            replaceCmd.ExecuteNonQuery();

        }

        public void InsertOrReplaceTraceLayout(long traceId, TraceLayout layout)
        {
            // Only the trace id and the layout's Data bytes are bound. No other field of the
            // layout object is written.
            var insertLayout = m_factory.GetCommand((int)DbCommandID.InsertOrReplaceTraceLayout);
            insertLayout.Parameters[0].Value = traceId;
            insertLayout.Parameters[1].Value = layout.Data;
            insertLayout.ExecuteNonQuery();
        }

        public void BulkInsertGeometry(IEnumerable<Geometry> geometries)
        {

            // Fetched once and rebound for each geometry. It runs as a non-query, so no generated
            // ids are read back and the passed geometries keep their Id values.
            var insert = m_factory.GetCommand((int)DbCommandID.BulkInsertGeometry);

            // Each geometry is its own statement. An empty sequence runs nothing, and a failure
            // partway through leaves the earlier rows written unless an enclosing transaction
            // rolls them back.
            foreach (var geometry in geometries)
            {

                var bounds = geometry.Bounds;
                insert.Parameters[0].Value = bounds.X1;
                insert.Parameters[1].Value = bounds.X2;
                insert.Parameters[2].Value = bounds.Y1;
                insert.Parameters[3].Value = bounds.Y2;
                insert.Parameters[4].Value = bounds.Z1;
                insert.Parameters[5].Value = bounds.Z2;
                insert.Parameters[6].Value = geometry.Data;
                insert.Parameters[7].Value = geometry.Parent.Id;
                insert.Parameters[8].Value = geometry.NumericTypeId;

                insert.ExecuteNonQuery();

            }
        }

        public void BulkInsertGeometry(long parentId, IEnumerable<Geometry> geometries, bool updateIds)
        {

            // When updateIds is true this picks the single-insert command, whose scalar
            // InsertGeometry also reads as the new id, instead of the bulk command. That choice is
            // what allows the id write-back below.
            var insert = m_factory.GetCommand(updateIds ?
                (int)DbCommandID.InsertGeometry : (int)DbCommandID.BulkInsertGeometry);

            foreach (var geometry in geometries)
            {

                var bounds = geometry.Bounds;
                insert.Parameters[0].Value = bounds.X1;
                insert.Parameters[1].Value = bounds.X2;
                insert.Parameters[2].Value = bounds.Y1;
                insert.Parameters[3].Value = bounds.Y2;
                insert.Parameters[4].Value = bounds.Z1;
                insert.Parameters[5].Value = bounds.Z2;
                insert.Parameters[6].Value = geometry.Data;
                // Every row gets the parentId argument. geometry.Parent is never read in this
                // overload, so it may be null.
                insert.Parameters[7].Value = parentId;
                insert.Parameters[8].Value = geometry.NumericTypeId;

                if (updateIds)
                {
                    // Writes the new id back onto the caller's object. The scalar is unboxed
                    // directly, so a null result throws NullReferenceException and a non-long one
                    // throws InvalidCastException, unlike the ?? 0 fallback used elsewhere in this
                    // class.
                    geometry.Id = (long)insert.ExecuteScalar();
                }
                else
                {
                    insert.ExecuteNonQuery();
                }

            }
        }

        public void InsertTrackLayout(long trackId, TrackLayout trackLayout)
        {
            // Binds only the track id and the layout bytes. UpdateTrackLayout later rewrites the
            // same data keyed by the layout's own Id instead of a track id.
            var insertLayout = m_factory.GetCommand((int)DbCommandID.InsertTrackLayout);
            insertLayout.Parameters[0].Value = trackId;
            insertLayout.Parameters[1].Value = trackLayout.Data;
            insertLayout.ExecuteNonQuery();
        }

        public void InsertTrackSpots(long trackId, long[] spots)
        {
            // Spots go through the group-member command with the track as the group.
            // RemoveTrackSpots undoes this with the matching group-member delete.
            var insert = m_factory.GetCommand((int)DbCommandID.InsertGroupMember);
            // Bound once before the loop, so only the spot slot changes between executions.
            insert.Parameters[0].Value = trackId;
            foreach (var spot in spots)
            {
                insert.Parameters[1].Value = spot;
                insert.ExecuteNonQuery();
            }
        }

        public void RemoveGeometries(long objectId)
        {
            // Deletes by parent id, so one statement covers all geometry rows of the object.
            // DeleteGeomtries, by contrast, removes rows one id at a time.
            var delete = m_factory.GetCommand((int)DbCommandID.DeleteGeometryParent);
            delete.Parameters[0].Value = objectId;
            delete.ExecuteNonQuery();
        }

        public void RemoveGroupChildren(long groupId, long[] children)
        {
            // Uses the same delete command as RemoveTrackSpots. The group id stays bound and each
            // child runs one statement, so an empty array deletes nothing.
            var delete = m_factory.GetCommand((int)DbCommandID.DeleteGroupMember);
            delete.Parameters[0].Value = groupId;
            foreach (var child in children)
            {
                delete.Parameters[1].Value = child;
                delete.ExecuteNonQuery();
            }
        }

        public void RemoveTrackSpots(long trackId, long[] spots)
        {
            var delete = m_factory.GetCommand((int)DbCommandID.DeleteGroupMember);
            delete.Parameters[0].Value = trackId;
            foreach (var spot in spots)
            {
                delete.Parameters[1].Value = spot;
                delete.ExecuteNonQuery();
            }
        }

        public void ResetAll()
        {
            var reset = m_factory.GetCommand((int)DbCommandID.Reset);
            reset.ExecuteNonQuery();
        }

        public void UpdateTrackLayout(TrackLayout trackLayout)
        {
            // Keyed by trackLayout.Id rather than a track id, so the layout must already carry the
            // id of its stored row.
            var insertLayout = m_factory.GetCommand((int)DbCommandID.ReplaceTrackLayout);
            insertLayout.Parameters[0].Value = trackLayout.Id;
            insertLayout.Parameters[1].Value = trackLayout.Data;
            insertLayout.ExecuteNonQuery();
        }

        public void InsertGroupChildren(long groupId, IEnumerable<long> children)
        {

            // Here groupId is rebound on every pass, while the StorageObject overload binds it
            // once before the loop. Both produce the same parameter values for each child.
            var insert = m_factory.GetCommand((int)DbCommandID.InsertGroupMember);

            foreach (var childId in children)
            {

                insert.Parameters[0].Value = groupId;
                insert.Parameters[1].Value = childId;

                insert.ExecuteNonQuery();

            }

        }

        public void InsertGroupChildren(long groupId, IEnumerable<StorageObject> children)
        {

            var insert = m_factory.GetCommand((int)DbCommandID.InsertGroupMember);

            insert.Parameters[0].Value = groupId;
            foreach (StorageObject storageObject in children)
            {

                // Only the child's Id is read, so children must already be stored with their ids
                // set.
                insert.Parameters[1].Value = storageObject.Id;

                insert.ExecuteNonQuery();

            }

        }

        public void SetTags(long objectId, long[] tags)
        {
            // Runs only inserts, one per tag, with no delete step. In that it matches AddTags: the
            // object id is bound once and only the tag slot changes.
            var insert = m_factory.GetCommand((int)DbCommandID.Map_Object_Tag_Insert);
            insert.Parameters[0].Value = objectId;
            foreach (var tag in tags)
            {
                insert.Parameters[1].Value = tag;
                insert.ExecuteNonQuery();
            }
        }

        public void SetTags(long objectId, IEnumerable<ObjectTag> tags)
        {
            var insert = m_factory.GetCommand((int)DbCommandID.Map_Object_Tag_Insert);
            insert.Parameters[0].Value = objectId;
            foreach (var tag in tags)
            {
                // Null entries are skipped instead of being dereferenced, so a sequence with gaps
                // still links the remaining tags.
                if (tag != null)
                {
                    insert.Parameters[1].Value = tag.Id;
                    insert.ExecuteNonQuery();
                }
            }
        }

        public void DeleteGeomtries(long[] geometryIds)
        {

            var delete = m_factory.GetCommand((int)DbCommandID.DeleteGeometry);

            foreach (var geometryId in geometryIds)
            {
                delete.Parameters[0].Value = geometryId;
                delete.ExecuteNonQuery();
            }
        }

        public void DeleteObject(long objectId)
        {
            // Runs the DeleteObject command directly. SetDeletedObjects is the variant that goes
            // through SoftDeleteCommand instead.
            var delete = m_factory.GetCommand((int)DbCommandID.DeleteObject);
            delete.Parameters[0].Value = objectId;
            delete.ExecuteNonQuery();
        }

        public void DeleteObjects(long[] objectIds)
        {
            // Runs one statement per id, so an empty array does nothing.
            var delete = m_factory.GetCommand((int)DbCommandID.DeleteObject);
            foreach (var objectId in objectIds)
            {
                delete.Parameters[0].Value = objectId;
                delete.ExecuteNonQuery();
            }
        }

        public void AddTag(long[] objectIds, long tagId)
        {
            var insert = m_factory.GetCommand((int)DbCommandID.Map_Object_Tag_Insert);
            // The tag slot is fixed for the whole batch while the object slot varies. AddTags
            // below is the mirror image: one object and many tags.
            insert.Parameters[1].Value = tagId;
            foreach (var objectId in objectIds)
            {
                insert.Parameters[0].Value = objectId;
                insert.ExecuteNonQuery();
            }
        }

        public void AddTags(long objectId, long[] tagIds)
        {
            var insert = m_factory.GetCommand((int) DbCommandID.Map_Object_Tag_Insert);
            insert.Parameters[0].Value = objectId;
            foreach(var tagId in tagIds)
            {
                insert.Parameters[1].Value = tagId;
                insert.ExecuteNonQuery();
            }
        }

        [Obsolete("Direct interaction with Segment Meshes is deprecated. Use MeshService instead.")]
        public void InternalRemoveSegmentMesh(long objectId)
        {
            RemoveMesh(objectId);
        }

        /// <summary>
        /// Shared by the surface path and the deprecated segment path. It deletes by the id alone,
        /// with no type check.
        /// </summary>
        private void RemoveMesh(long objectId)
        {

            var delete = m_factory.GetCommand((int)DbCommandID.DeleteMesh);
            delete.Parameters[0].Value = objectId;
            delete.ExecuteNonQuery();

        }

        /// <summary>
        /// Unlike InsertOrReplaceSurfaceMesh and GetSurfaceMesh, this makes no segment check, so
        /// the mesh stored for a segment id is removed here too.
        /// </summary>
        public void RemoveSurfaceMesh(long surfaceId)
        {
            RemoveMesh(surfaceId);
        }

        public void RemoveTag(long objectId, long tagId)
        {
            var delete = m_factory.GetCommand((int)DbCommandID.Map_Object_Tag_Remove);
            delete.Parameters[0].Value = objectId;
            delete.Parameters[1].Value = tagId;
            delete.ExecuteNonQuery();
        }

        public void RemoveTag(long[] objectIds, long tagId)
        {
            var delete = m_factory.GetCommand((int)DbCommandID.Map_Object_Tag_Remove);
            // Mirrors AddTag: the tag is bound once and each object id runs one delete.
            delete.Parameters[1].Value = tagId;
            foreach (var objectId in objectIds)
            {
                delete.Parameters[0].Value = objectId;
                delete.ExecuteNonQuery();
            }
        }

        public void RemoveTags(long objectId, long[] tagIds)
        {
            // The object is bound once and each tag id runs one delete; an empty array does
            // nothing.
            var delete = m_factory.GetCommand((int)DbCommandID.Map_Object_Tag_Remove);
            delete.Parameters[0].Value = objectId;
            foreach (var tagId in tagIds)
            {
                delete.Parameters[1].Value = tagId;
                delete.ExecuteNonQuery();
            }
        }

        public void UpdateMeshTransformation(long meshId, byte[] transformation)
        {
            // Binds only the key and the new transformation bytes, so data, materials and metadata
            // are not passed in. The key is named meshId here, while the other mesh methods take
            // an object or parent id.
            var cmd = m_factory.GetCommand((int)DbCommandID.ReplaceMeshTransformation);
            cmd.Parameters[0].Value = meshId;
            cmd.Parameters[1].Value = transformation;
            cmd.ExecuteNonQuery();
        }

        public void UpdateGeometryBounds(long objectId)
        {
            // Only the object id is bound, so the command must derive the new bounds itself.
            // SetBounds, by contrast, passes explicit values.
            var cmd = m_factory.GetCommand((int)DbCommandID.ReplaceGeometryBoundsForParentId);
            cmd.Parameters[0].Value = objectId;

            cmd.ExecuteNonQuery();
        }

        public void UpdateParentBounds(long parentId)
        {
            // Same pattern for the parent object: only its id is supplied and the command works
            // out the bounds.
            var cmd = m_factory.GetCommand((int)DbCommandID.UpdateStorageObjectBoundsFromChildren);
            cmd.Parameters[0].Value = parentId;
            cmd.ExecuteNonQuery();
        }

        public void UpdateParentBounds(long[] parentIds)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.UpdateStorageObjectBoundsFromChildren);
            // Runs the command once per parent id, in array order.
            foreach (var parentId in parentIds)
            {
                cmd.Parameters[0].Value = parentId;
                cmd.ExecuteNonQuery();
            }
        }

        public int GetObjectType(long objectId)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectObjectType);
            cmd.Parameters[0].Value = objectId;
            // Falls back to 0 when there is no row or the value is not a long. For example, an
            // unknown id gives null, the fallback turns it into 0, and the long is then narrowed
            // to int.
            return (int)((cmd.ExecuteScalar() as long?) ?? 0);
        }

        public int[] GetObjectTypes(long[] objectIds)
        {
            // Results line up with the input by index, so types[i] belongs to objectIds[i]. An
            // unknown id leaves 0 at its position, and an empty input gives an empty array.
            int [] types = new int[objectIds.Length];
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectObjectType);
            for (int i = 0; i < objectIds.Length; i++)
            {
                cmd.Parameters[0].Value = objectIds[i];
                long? id = cmd.ExecuteScalar() as long?;
                types[i] = (int)(id ?? 0);
            }
            return types;
        }

        public IEnumerable<long> GetParentIds(long childId)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectParentId);
            cmd.Parameters[0].Value = childId;

            return cmd.SelectObjectId();
        }

        public ISet<long> GetParentIds(long[] children)
        {
            // A SortedSet merges results across children, so a parent shared by several children
            // appears once and ids come out in ascending order. For example, children with parents
            // {10} and {10, 3} give {3, 10}.
            var ids = new SortedSet<long>();
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectParentId);
            foreach (var childId in children)
            {
                cmd.Parameters[0].Value = childId;
                var set = cmd.SelectObjectId();
                ids.UnionWith(set);
            }

            return ids;
        }

        public ISet<long> GetGroupParentIds(long[] children)
        {
            var ids = new SortedSet<long>();

            // Merges results the same way as GetParentIds but runs the SelectGroupId command
            // instead of SelectParentId.
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGroupId);
            foreach (var childId in children)
            {
                cmd.Parameters[0].Value = childId;
                var set = cmd.SelectObjectId();
                ids.UnionWith(set);
            }

            return ids;
        }

        /// <summary>
        /// Lazy iterator: nothing runs until enumeration, and each step issues one query. A missing
        /// name reaches apply as null because of the as-cast, so apply decides how to map it.
        /// </summary>
        public IEnumerable<T> SelectName<T>(IEnumerable<long> objectIds, Func<long, string, T> apply)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectObjectName);
            foreach (var id in objectIds)
            {
                cmd.Parameters[0].Value = id;
                var queryResult = cmd.ExecuteScalar();
                yield return apply(id, queryResult as string);
            }
        }

        public IEnumerable<long> SelectObjectTypes(IEnumerable<long> objectIds)
        {
            // Lazy counterpart of GetObjectTypes. It yields 0 for ids without a long value, and
            // each int is widened to long by the return type.
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectObjectType);
            foreach (var id in objectIds)
            {
                cmd.Parameters[0].Value = id;
                yield return (int)((cmd.ExecuteScalar() as long?) ?? 0);
            }
        }

        public Mesh GetSurfaceMesh(long objectId)
        {
            // The same segment guard as InsertOrReplaceSurfaceMesh, costing one type query before
            // the mesh query.
            if (GetObjectType(objectId) == ObjectTypes.Segment)
            {
                throw new ArgumentException("Access Segment Meshes via the MeshService.", nameof(objectId));
            }
            return GetMesh(objectId);
        }

        public bool HasSegmentMesh()
        {
            // True only when the scalar is exactly 1; a null result compares false. The explicit
            // cast accepts only a boxed long or null.
            return (long?)m_factory.GetCommand((int)DbCommandID.ExistsSegmentMesh).ExecuteScalar() == 1;
        }

        private Mesh GetMesh(long objectId)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectMesh);
            cmd.Parameters[0].Value = objectId;
            // Returns null when the object has no stored mesh; only the first row is used.
            return cmd.SelectMesh().FirstOrDefault();
        }

        public StorageObject GetObject(long objectId)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectStorageObject);
            cmd.Parameters[0].Value = objectId;
            // Returns the first matching row or null. GetObjects with ids reuses the same command
            // for each id.
            return cmd.SelectObject().FirstOrDefault();
        }

        public IEnumerable<StorageObject> GetObjects()
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectAllObject);
            return cmd.SelectObject();
        }

        public IEnumerable<StorageObject> GetObjects(IEnumerable<long> objectIds)
        {
            // Missing ids are dropped, so the output can be shorter than the input and positions
            // do not line up. GetGeometryForId, GetObjectStyles and GetStyleRules with ids yield
            // null instead and keep alignment.
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectStorageObject);
            foreach (var id in objectIds)
            {
                cmd.Parameters[0].Value = id;
                var obj = cmd.SelectObject().FirstOrDefault();
                if (obj != null)
                    yield return obj;
            }
        }

        public TraceLayout GetTraceLayout(long objectId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.SelectTraceLayout);
            cmd.Parameters[0].Value = objectId;
            // Returns null when the object has no trace layout row.
            return cmd.SelectTraceLayout().FirstOrDefault();
        }

        public IEnumerable<Geometry> GetGeometry(long objectId)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGeometry);
            cmd.Parameters[0].Value = objectId;
            return cmd.SelectGeometry();
        }

        public IEnumerable<Geometry> GetGeometry(long objectId, GeometryBounds bounds)
        {
            // A null bounds means no spatial filter, so the call falls back to the plain
            // per-object query.
            if (bounds == null)
            {
                return GetGeometry(objectId);
            }

            // The parent id goes first, then the six box edges in X1, X2, Y1, Y2, Z1, Z2 order.
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGeometryForParentIdWithBounds);
            cmd.Parameters[0].Value = objectId;
            cmd.Parameters[1].Value = bounds.X1;
            cmd.Parameters[2].Value = bounds.X2;
            cmd.Parameters[3].Value = bounds.Y1;
            cmd.Parameters[4].Value = bounds.Y2;
            cmd.Parameters[5].Value = bounds.Z1;
            cmd.Parameters[6].Value = bounds.Z2;

            return cmd.SelectGeometry();
        }

        public IEnumerable<Geometry> GetGeometry(long objectId, int z1, int z2)
        {
            // A narrower form of the bounds overload: only the Z pair is bound after the parent
            // id, both passed through as given.
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGeometryForParentIdWithBoundsZ);
            cmd.Parameters[0].Value = objectId;
            cmd.Parameters[1].Value = z1;
            cmd.Parameters[2].Value = z2;

            return cmd.SelectGeometry();
        }

        public IEnumerable<Geometry> GetGeometry()
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGeometryAll);
            return cmd.SelectGeometry();
        }

        public Geometry GetGeometryForId(long geometryId)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGeometryForGeometryId);
            cmd.Parameters[0].Value = geometryId;
            // Returns null when no geometry has this id. Rows are turned into objects by the
            // shared CreateGeometry mapper.
            return cmd.SelectFirstOrDefault(r => SQLiteRawSqlQuery.CreateGeometry(r));
        }

        public IEnumerable<Geometry> GetGeometryForId(IEnumerable<long> geometryIds)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGeometryForGeometryId);
            foreach (var id in geometryIds)
            {
                cmd.Parameters[0].Value = id;
                // Yields null for a missing id, so there is one output per input id, in the same
                // order.
                yield return cmd.SelectFirstOrDefault(r => SQLiteRawSqlQuery.CreateGeometry(r));
            }
        }

        public TrackLayout GetTrackLayout(long objectId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.SelectTrackLayout);
            cmd.Parameters[0].Value = objectId;
            // Returns null when the object has no track layout row.
            return cmd.SelectTrackLayout().FirstOrDefault();
        }

        public IEnumerable<long> GetTrackParents(long objectId)
        {
            // Runs the SelectGroupParentId command rather than SelectParentId, so this differs
            // from GetParentIds only in which command answers.
            var cmd = m_factory.GetCommand((int)DbCommandID.SelectGroupParentId);
            cmd.Parameters[0].Value = objectId;

            return cmd.SelectObjectId();
        }

        public IEnumerable<long> GetChildrenIds(long parentId)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGroupChildrenId);
            cmd.Parameters[0].Value = parentId;

            return cmd.SelectObjectId();
        }

        public ISet<long> GetChildrenIds(long[] parentIds)
        {

            // Builds an ascending, duplicate-free union across all parents, as GetParentIds does
            // for children.
            SortedSet<long> children = new SortedSet<long>();

            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGroupChildrenId);

            foreach (var parentId in parentIds)
            {
                cmd.Parameters[0].Value = parentId;

                var set = cmd.SelectObjectId();
                children.UnionWith(set);

            }

            return children;
        }

        public IEnumerable<long> GetChildrenIdsRaw(long parentId)
        {
            // Differs from GetChildrenIds only in the command id it runs,
            // SelectGroupChildrenIdRaw.
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectGroupChildrenIdRaw);
            cmd.Parameters[0].Value = parentId;
            return cmd.SelectObjectId();
        }

        public int GetColor(long objectId)
        {
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectObjectColor);
            cmd.Parameters[0].Value = objectId;
            // A result of 0 stands for both a missing object and a stored color of 0, since the ??
            // fallback cannot tell them apart.
            return (int)((cmd.ExecuteScalar() as long?) ?? 0);
        }

        public int[] GetColors(long[] objectIds)
        {
            int count = objectIds.Length;
            // Produces one color per input id, in input order; unknown ids leave 0.
            int[] colors = new int[count];
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectObjectColor);

            for (int i = 0; i < count; i++)
            {
                cmd.Parameters[0].Value = objectIds[i];
                colors[i] = (int)((cmd.ExecuteScalar() as long?) ?? 0);
            }
            return colors;
        }

        public void SetColor(long objectId, int color)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Map_Object_Color_Insert);

            // The slot index matters, not the order of assignment. Color is written to slot 1
            // before the id goes to slot 0, which is fine because both are set before execution.
            cmd.Parameters[1].Value = color;
            cmd.Parameters[0].Value = objectId;

            cmd.ExecuteNonQuery();
        }

        public void SetColor(long[] objectIds, int color)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Map_Object_Color_Insert);

            // The color stays bound for all ids; only the id slot changes between executions.
            cmd.Parameters[1].Value = color;
            foreach (var objectId in objectIds)
            {
                cmd.Parameters[0].Value = objectId;
                cmd.ExecuteNonQuery();
            }
        }

        public void SetColors(long[] objectIds, int[] colors)
        {

            var cmd = m_factory.GetCommand((int)DbCommandID.Map_Object_Color_Insert);
            // Pairs entries by index up to the shorter array. With 3 ids and 2 colors, only the
            // first two ids are updated and the third is not touched.
            int count = Math.Min(objectIds.Length, colors.Length);
            for (int i = 0; i < count; i++)
            {
                cmd.Parameters[0].Value = objectIds[i];
                cmd.Parameters[1].Value = colors[i];
                cmd.ExecuteNonQuery();
            }
        }

        public void SetName(long[] objectIds, string name)
        {

            var cmd = m_factory.GetCommand((int)DbCommandID.UpdateObjectName);

            // One name is bound once and written to every id in the array.
            cmd.Parameters[1].Value = name;
            foreach (var objectId in objectIds)
            {
                cmd.Parameters[0].Value = objectId;

                cmd.ExecuteNonQuery();
            }
        }

        public void SetNames(long[] objectIds, string[] names)
        {

            var cmd = m_factory.GetCommand((int)DbCommandID.UpdateObjectName);
            // As in SetColors, ids or names past the shorter length are ignored.
            int count = Math.Min(objectIds.Length, names.Length);
            for (int i = 0; i < count; i++)
            {
                cmd.Parameters[0].Value = objectIds[i];
                cmd.Parameters[1].Value = names[i];
                cmd.ExecuteNonQuery();
            }
        }

        public void UpdateGeometry(IEnumerable<Geometry> geometries)
        {

            // Bounds, data and type come first, and the geometry Id goes last in slot 8. No parent
            // id is bound, so this overload cannot move a geometry to another object.
            var cmd = m_factory.GetCommand((int)DbCommandID.UpdateGeometry);

            foreach (var geo in geometries)
            {
                var bounds = geo.Bounds;
                cmd.Parameters[0].Value = bounds.X1;
                cmd.Parameters[1].Value = bounds.X2;
                cmd.Parameters[2].Value = bounds.Y1;
                cmd.Parameters[3].Value = bounds.Y2;
                cmd.Parameters[4].Value = bounds.Z1;
                cmd.Parameters[5].Value = bounds.Z2;
                cmd.Parameters[6].Value = geo.Data;
                cmd.Parameters[7].Value = geo.NumericTypeId;
                cmd.Parameters[8].Value = geo.Id;
                cmd.ExecuteNonQuery();
            }
        }

        public IEnumerable<long> GetRawObjectsForTag(long tagId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Map_ObjectId_TagId_Select);
            cmd.Parameters[0].Value = tagId;

            return cmd.SelectObjectId();
        }

        public ScopeID? GetScope(long objectId)
        {

            var cmd = m_factory.GetCommand((int)DbCommandID.SelectStorageObjectScope);
            cmd.Parameters[0].Value = objectId;

            var queryResult = cmd.ExecuteScalar();
            // Only a long result becomes a ScopeID. No row or a non-long value gives null, which
            // lets callers tell a missing scope apart from any real value.
            if (queryResult is long resultId)
            {
                return new ScopeID(resultId);
            }
            return null;
        }

        public void SetScope(long objectId, ScopeID scopeId)
        {
            var update = m_factory.GetCommand((int)DbCommandID.UpdateObjectScopeId);
            update.Parameters[0].Value = objectId;
            update.Parameters[1].Value = scopeId.Value;
            update.ExecuteNonQuery();
        }

        public void SetBounds(long objectId, ObjectBounds bounds)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.UpdateStorageObjectBounds);
            // All eight edges, including the T pair, come first and the object id goes last in
            // slot 8. InsertObject, by contrast, starts with the name.
            cmd.Parameters[0].Value = bounds.X1;
            cmd.Parameters[1].Value = bounds.X2;
            cmd.Parameters[2].Value = bounds.Y1;
            cmd.Parameters[3].Value = bounds.Y2;
            cmd.Parameters[4].Value = bounds.Z1;
            cmd.Parameters[5].Value = bounds.Z2;
            cmd.Parameters[6].Value = bounds.T1;
            cmd.Parameters[7].Value = bounds.T2;
            cmd.Parameters[8].Value = objectId;
            cmd.ExecuteNonQuery();
        }

        public IEnumerable<string> GetObjectNames(IEnumerable<long> objectIds)
        {
            // Lazy; yields null for an id without a name, keeping one entry per input id.
            // SelectName runs a different command, SelectObjectName, and hands both the id and the
            // name to a projection.
            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.SelectStorageObjectName);

            foreach (var id in objectIds)
            {
                cmd.Parameters[0].Value = id;
                yield return cmd.ExecuteScalar() as string;
            }
        }

        public IEnumerable<long> GetObjectIdsByTagId(long tagId)
        {

            var cmd = m_factory.GetCommand((int)DbCommandID.SelectStorageObjectIdForTagId);

            cmd.Parameters[0].Value = tagId;
            return cmd.SelectObjectId();
        }

        public IEnumerable<long> GetObjectIdsForScopeId(ScopeID scopeId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.SelectStorageObjectIdFromScopeId);
            cmd.Parameters[0].Value = scopeId.Value;
            return cmd.SelectObjectId();
        }

        public void SetDeletedObjects(bool isDeleted, params long[] ids)
        {
            // Bypasses the command factory and passes the store's connection to SoftDeleteCommand.
            // Through params, callers can list ids inline, and the signature allows zero ids.
            SoftDeleteCommand.SetDeletedStorageObjects(m_objectStore.DbConnection, isDeleted, ids);
        }

        #endregion

        public bool IsDisposed
        {
            get
            {
                // Disposed state is defined only by the factory being null, which Dispose sets.
                return m_factory == null;
            }
        }

        public void Dispose()
        {
            // The null checks make repeated calls harmless: on a second call both fields are
            // already null, so both disposals are skipped.
            if (m_factory != null)
            {
                m_factory.Dispose();
                m_factory = null;
            }
            // A store passed through the one-argument constructor is never disposed here.
            if (m_ownsStore && m_objectStore != null)
            {
                ((IDisposable)m_objectStore).Dispose();
            }
            // Cleared even when the store is not owned, so Store returns null afterwards.
            m_objectStore = null;
        }


        #region persistent features

        public long GetOrCreatePersistentFeature(string identifier, string factoryId, string parameter)
        {
            // The scalar is taken as the feature id; a null or non-long result gives 0.
            var cmd = m_factory.GetCommand((int)DbCommandID.Insert_Persistent_Feature_IfNotExist);
            cmd.Parameters[0].Value = identifier;
            cmd.Parameters[1].Value = factoryId;
            cmd.Parameters[2].Value = parameter;

            return (cmd.ExecuteScalar() as long?) ?? 0;
        }


        public PersistentFeatureDefinition GetPersistentFeature(string identifier)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Select_Persistent_Feature_From_Identifier);
            cmd.Parameters[0].Value = identifier;

            // Returns null either when the table is missing or when no feature has this
            // identifier, because the helper returns an empty list in both cases.
            return SelectPersistentFeatureDefinition(cmd).FirstOrDefault();
        }

        public PersistentFeatureDefinition[] GetPersistentFeatureDefinitions()
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Select_Persistent_Feature);
            // Returns an empty array when the persistent-feature table does not exist.
            return SelectPersistentFeatureDefinition(cmd).ToArray();
        }

        public byte[] GetPersistentValue(long objectId, long featureId)
        {
            // Checks for the table first, so a store without it reads as empty instead of failing.
            // This costs one extra query per call.
            if (!PersistentFeatureTableExists())
            {
                return Array.Empty<byte>();
            }
            var cmd = m_factory.GetCommand((int)DbCommandID.Select_Persistent_Value);
            cmd.Parameters[0].Value = objectId;
            cmd.Parameters[1].Value = featureId;

            var queryResult = cmd.ExecuteScalar();
            // The two empty outcomes differ: a missing table gives an empty array above, while a
            // missing row or a non-blob value gives null here.
            return queryResult as byte[];
        }

        public IEnumerable<Tuple<long, byte[]>> GetPersistentValues(long identifier, ScopeID scopeId, int z, int t)
        {
            if (!PersistentFeatureTableExists())
            {
                return Array.Empty<Tuple<long, byte[]>>();
            }
            var cmd = m_factory.GetCommand((int)DbCommandID.Select_Persistent_Values);
            cmd.Parameters[0].Value = identifier;
            cmd.Parameters[1].Value = scopeId.Value;
            cmd.Parameters[2].Value = z;
            cmd.Parameters[3].Value = t;

            // ToList runs inside the using block on purpose. Select is lazy, and without
            // materializing here the rows would be read after the reader is disposed.
            using (var reader = cmd.ExecuteReader())
            {
                // Column 0 must be an integer, because it is read with GetInt64. Column 1 becomes
                // a byte array, or null through the as-cast when it holds anything else.
                return reader.Cast<IDataRecord>()
                    .Select(record => new Tuple<long, byte[]>(record.GetInt64(0), record[1] as byte[]))
                    .ToList();
            }
        }

        public IEnumerable<Tuple<long, byte[]>> GetPersistentValues(long identifier, ScopeID scopeId, int t)
        {
            if (!PersistentFeatureTableExists())
            {
                return Array.Empty<Tuple<long, byte[]>>();
            }
            // Same shape as the z overload, with only identifier, scope value and t bound, three
            // slots instead of four.
            var cmd = m_factory.GetCommand((int)DbCommandID.Select_Persistent_Values_Only_t);
            cmd.Parameters[0].Value = identifier;
            cmd.Parameters[1].Value = scopeId.Value;
            cmd.Parameters[2].Value = t;

            using (var reader = cmd.ExecuteReader())
            {
                return reader.Cast<IDataRecord>()
                    .Select(record => new Tuple<long, byte[]>(record.GetInt64(0), record[1] as byte[]))
                    .ToList();
            }
        }

        public bool RemovePersistentFeature(string identifier)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Delete_Persistent_Feature);
            cmd.Parameters[0].Value = identifier;

            // True only when exactly one row was deleted; an identifier with no match affects 0
            // rows and gives false.
            return 1 == cmd.ExecuteNonQuery();
        }

        public void SavePersistentValue(long objectId, long featureId, byte[] data)
        {
            // Unlike the reads above, this write is not preceded by a table-existence check.
            var cmd = m_factory.GetCommand((int)DbCommandID.Insert_Persistent_Value);
            cmd.Parameters[0].Value = objectId;
            cmd.Parameters[1].Value = featureId;
            cmd.Parameters[2].Value = data;

            cmd.ExecuteNonQuery();
        }

        public bool UpdatePersistentFeatureIdentifier(long id, string identifier)
        {

            var cmd = m_factory.GetCommand((int)DbCommandID.Update_Persistent_Feature_Identifier);
            cmd.Parameters[0].Value = id;
            cmd.Parameters[1].Value = identifier;

            // True only when exactly one row changed. An unknown id returns false instead of
            // throwing, unlike UpdateTagData.
            return 1 == cmd.ExecuteNonQuery();
        }

        private IEnumerable<PersistentFeatureDefinition> SelectPersistentFeatureDefinition(DbCommand command)
        {
            // Shared by both feature-definition reads so that each gets the table check; it
            // returns an empty sequence when the table is missing.
            if (!PersistentFeatureTableExists())
            {
                return Enumerable.Empty<PersistentFeatureDefinition>();
            }

            using (var reader = command.ExecuteReader())
            {
                return reader.Cast<IDataRecord>()
                    .Select(record => CreatePersistentFeatureDefinition(record))
                    .ToList();
            }
        }

        private bool PersistentFeatureTableExists()
        {
            // HasRows is true when the query returns at least one row. The answer is not cached,
            // so every caller pays for one query.
            using (var reader = m_factory.GetCommand((int)DbCommandID.Select_Exist_Persistent_Feature).ExecuteReader())
            {
                return reader.HasRows;
            }
        }

        private static PersistentFeatureDefinition CreatePersistentFeatureDefinition(IDataRecord record)
        {
            // Columns are read by position: 0 is the id and 1 the identifier, which must be
            // non-null for GetString. Columns 2 and 3 are factory id and parameter, where DBNull
            // becomes null.
            return new PersistentFeatureDefinition
            {
                Id = record.GetInt64(0),
                Identifier = record.GetString(1),
                FactoryId = record.IsDBNull(2) ? null : record.GetString(2),
                Parameter = record.IsDBNull(3) ? null : record.GetString(3)
            };
        }

        #endregion

        #region features

        public DbFeature GetStoredFeature(string identifier)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Db_Feature_Select);
            cmd.Parameters[0].Value = identifier;

            // Returns null when no feature matches. Only the first result is used, and its values
            // are loaded by the shared iterator below.
            return GetStoredFeature(cmd).FirstOrDefault();
        }

        public IEnumerable<DbFeature> GetStoredFeatures()
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Db_Features_Select);
            // Returned lazily: each feature's values are queried only as the sequence is
            // enumerated, one extra query per feature.
            return GetStoredFeature(cmd);
        }

        public DbFeatureValueInfo GetStoredFeatureValue(string featureId, string valueId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Db_FeatureValue_Select);
            cmd.Parameters[0].Value = featureId;
            cmd.Parameters[1].Value = valueId;
            // Filters again by identifier in memory, so a row whose identifier differs from
            // valueId is never returned; the result is null when none match.
            return cmd.SelectDbFeatureValueInfo().FirstOrDefault(x => x.Identifier == valueId);
        }

        public void CreateStoredFeature(DbFeature feature)
        {
            // The feature row must be inserted first, because its generated id is bound into every
            // value row below. That id is also written back onto the feature, and it is 0 if no
            // long comes back.
            var insertFeatureCmd = m_factory.GetCommand((int)DbCommandID.Db_Feature_Insert);
            insertFeatureCmd.Parameters[0].Value = feature.Identifier;
            insertFeatureCmd.Parameters[1].Value = feature.FactoryId;
            insertFeatureCmd.Parameters[2].Value = feature.Name;
            insertFeatureCmd.Parameters[3].Value = feature.Parameter;
            // get the id from the feature
            feature.Id = (int)((insertFeatureCmd.ExecuteScalar() as long?) ?? 0);


            var insertValueCmd = m_factory.GetCommand((int)DbCommandID.Db_FeatureValue_Insert);

            // Each value gets its FeatureId and new Id written back. Values must be non-null, and
            // an empty list inserts only the feature row.
            foreach (DbFeatureValueInfo featureValue in feature.Values)
            {
                insertValueCmd.Parameters[0].Value = featureValue.Identifier;
                insertValueCmd.Parameters[1].Value = featureValue.Name;
                insertValueCmd.Parameters[2].Value = featureValue.Unit;
                insertValueCmd.Parameters[3].Value = featureValue.FeatureValueType;
                insertValueCmd.Parameters[4].Value = feature.Id;
                featureValue.FeatureId = feature.Id;
                featureValue.Id = (int)((insertValueCmd.ExecuteScalar() as long?) ?? 0);
            }
        }

        public void RemoveStoredFeature(string identifier)
        {
            var deleteCmd = m_factory.GetCommand((int)DbCommandID.Db_Feature_Delete);
            deleteCmd.Parameters[0].Value = identifier;
            deleteCmd.ExecuteNonQuery();
        }

        public double? LoadFeatureDouble(long objectId, int featureId)
        {
            var loadCmd = m_factory.GetCommand((int)DbCommandID.Db_FeatureDouble_Select);
            // The Load commands take the feature id first and the object id second, the reverse of
            // the Set and Remove commands, which take the object id first.
            loadCmd.Parameters[0].Value = featureId;
            loadCmd.Parameters[1].Value = objectId;

            // Returns null when no value is stored or the stored value is not a double.
            return loadCmd.ExecuteScalar() as double?;
        }

        public int? LoadFeatureInt32(long objectId, int featureId)
        {
            var loadCmd = m_factory.GetCommand((int)DbCommandID.Db_FeatureInt32_Select);
            loadCmd.Parameters[0].Value = featureId;
            loadCmd.Parameters[1].Value = objectId;

            long? queryResult = loadCmd.ExecuteScalar() as long? ;
            // The long is narrowed to int. In an unchecked context only the low 32 bits survive,
            // so 4294967297 becomes 1.
            return queryResult.HasValue ? (int?)queryResult.Value : null;
        }

        public long? LoadFeatureInt64(long objectId, int featureId)
        {
            var loadCmd = m_factory.GetCommand((int)DbCommandID.Db_FeatureInt64_Select);
            loadCmd.Parameters[0].Value = featureId;
            loadCmd.Parameters[1].Value = objectId;

            return loadCmd.ExecuteScalar() as long?;
        }

        public string LoadFeatureString(long objectId, int featureId)
        {
            var loadCmd = m_factory.GetCommand((int)DbCommandID.Db_FeatureString_Select);
            loadCmd.Parameters[0].Value = featureId;
            loadCmd.Parameters[1].Value = objectId;

            // Returns null for a missing row or a non-string value.
            return loadCmd.ExecuteScalar() as string;
        }

        public void RemoveFeatureDouble(long objectId, int valueId)
        {
            // The four Remove methods share RemoveFeature and differ only in the command id, which
            // selects the value type.
            RemoveFeature(objectId, valueId, (int) DbCommandID.Db_FeatureDouble_Remove);
        }

        public void RemoveFeatureInt32(long objectId, int valueId)
        {
            RemoveFeature(objectId, valueId, (int)DbCommandID.Db_FeatureInt32_Remove);
        }

        public void RemoveFeatureInt64(long objectId, int valueId)
        {
            RemoveFeature(objectId, valueId, (int)DbCommandID.Db_FeatureInt64_Remove);
        }

        public void RemoveFeatureString(long objectId, int valueId)
        {
            RemoveFeature(objectId, valueId, (int)DbCommandID.Db_FeatureString_Remove);
        }

        public void SetFeatureDouble(long objectId, int valueId, double value)
        {
            // Each Set method boxes its value into object and hands it to SetFeatureValue along
            // with the matching typed command id.
            SetFeatureValue(objectId, valueId, value, (int)DbCommandID.Db_FeatureDouble_Set);
        }

        public void SetFeatureInt32(long objectId, int valueId, int value)
        {
            SetFeatureValue(objectId, valueId, value, (int)DbCommandID.Db_FeatureInt32_Set);
        }

        public void SetFeatureInt64(long objectId, int valueId, long value)
        {
            SetFeatureValue(objectId, valueId, value, (int)DbCommandID.Db_FeatureInt64_Set);
        }

        public void SetFeatureString(long objectId, int valueId, string value)
        {
            SetFeatureValue(objectId, valueId, value, (int)DbCommandID.Db_FeatureString_Set);
        }

        /// <summary>
        /// Binds the object id, then the value id. The Remove and Set methods take a value id,
        /// while the Load methods take a feature id.
        /// </summary>
        private void RemoveFeature(long objectId, int valueId, int commandId)
        {
            var removeCmd = m_factory.GetCommand(commandId);
            removeCmd.Parameters[0].Value = objectId;
            removeCmd.Parameters[1].Value = valueId;

            removeCmd.ExecuteNonQuery();
        }

        private void SetFeatureValue(long objectId, int valueId, object value, int commandId)
        {
            var setCmd = m_factory.GetCommand(commandId);
            setCmd.Parameters[0].Value = objectId;
            setCmd.Parameters[1].Value = valueId;
            // The boxed value is bound as it is in slot 2, after the two ids.
            setCmd.Parameters[2].Value = value;

            setCmd.ExecuteNonQuery();
        }



        private IEnumerable<DbFeature> GetStoredFeature(DbCommand loadFeatureCmd)
        {
            // The value command is fetched once and rebound for each feature.
            var loadValueCmd = m_factory.GetCommand((int)DbCommandID.Db_FeatureValueForFeatureId_Select);
            foreach (DbFeature dbFeature in loadFeatureCmd.SelectDbFeature())
            {
                loadValueCmd.Parameters[0].Value = dbFeature.Id;
                // ToArray loads the values before the feature is yielded, so a caller receives
                // each feature with its Values array already filled in.
                dbFeature.Values = loadValueCmd.SelectDbFeatureValueInfo().ToArray();
                yield return dbFeature;
            }
        }

        #endregion

        #region style rules

        public long InsertStyleRule(StyleRule styleRule)
        {

            // There are three paths. A preset Id inserts with that id and order. Id 0 with Order 0
            // lets the overload below assign both. Id 0 with a nonzero order inserts that order
            // and reads back the new id.
            if (styleRule.Id != 0)
            {
                var cmd = m_factory.GetCommand((int)DbCommandID.StyleRule_Insert_WithID_WithOrder);
                cmd.Parameters[0].Value = styleRule.Id;
                // Tag?.Id sends null when the rule has no tag.
                cmd.Parameters[1].Value = styleRule.Tag?.Id;
                cmd.Parameters[2].Value = styleRule.Order;
                cmd.Parameters[3].Value = styleRule.InternalScopeId;
                cmd.Parameters[4].Value = styleRule.Style;

                cmd.ExecuteNonQuery();
            }
            else
            {
                if (styleRule.Order == 0)
                {
                    // The returned rule supplies Order and Id, which are copied back so the
                    // caller's object matches the stored row. For example, a rule with Id 0 and
                    // Order 0 comes back holding the new row's order and id.
                    var newRule = InsertStyleRule(styleRule.Tag?.Id, styleRule.ScopeID, styleRule.Style);
                    styleRule.Order = newRule.Order;
                    styleRule.Id = newRule.Id;
                }
                else
                {
                    var cmd = m_factory.GetCommand((int)DbCommandID.StyleRule_Insert_WithOrder);
                    cmd.Parameters[0].Value = styleRule.Tag?.Id;
                    cmd.Parameters[1].Value = styleRule.Order;
                    cmd.Parameters[2].Value = styleRule.InternalScopeId;
                    cmd.Parameters[3].Value = styleRule.Style;
                    // Set to 0 when the scalar is not a long, in which case the method returns 0.
                    styleRule.Id = (cmd.ExecuteScalar() as long?) ?? 0;
                }
            }

            // On the preset-Id path the given Id is returned unchanged, since that path reads
            // nothing back.
            return styleRule.Id;
        }

        public StyleRule InsertStyleRule(long? tag, ScopeID scopeId, string style)
        {

            DbCommand cmd = m_factory.GetCommand((int)DbCommandID.StyleRule_Insert_WithoutOrder);

            // A tag of 0 is treated like no tag: both 0 and null bind null, and any other value is
            // bound as given.
            cmd.Parameters[0].Value = tag == 0 ? null : tag;
            cmd.Parameters[1].Value = scopeId.Value;
            cmd.Parameters[2].Value = style;
            // First throws InvalidOperationException if the command returns no row, so this
            // overload relies on the insert returning the new rule.
            return cmd.SelectStyleRule().First();

        }

        public void RemoveObjectStyle(long objectId)
        {
            var delete = m_factory.GetCommand((int)DbCommandID.Map_Object_Style_Delete);
            delete.Parameters[0].Value = objectId;
            delete.ExecuteNonQuery();
        }

        public void RemoveStyleRule(long styleRuleId)
        {
            var delete = m_factory.GetCommand((int)DbCommandID.StyleRule_Delete);
            delete.Parameters[0].Value = styleRuleId;
            delete.ExecuteNonQuery();
        }

        public void UpdateStyleRule(StyleRule rule)
        {

            var cmd = m_factory.GetCommand((int)DbCommandID.StyleRule_Update);
            // Puts the rule Id in slot 0, followed by the same fields in the same order as the
            // with-id insert.
            cmd.Parameters[0].Value = rule.Id;
            cmd.Parameters[1].Value = rule.Tag?.Id;
            cmd.Parameters[2].Value = rule.Order;
            cmd.Parameters[3].Value = rule.InternalScopeId;
            cmd.Parameters[4].Value = rule.Style;

            cmd.ExecuteNonQuery();

        }

        public StoredObjectStyle GetObjectStyle(long objectId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Map_Object_Style_Select);
            cmd.Parameters[0].Value = objectId;
            // Returns null when the object has no stored style.
            return cmd.SelectStyle().FirstOrDefault();
        }

        public IEnumerable<StoredObjectStyle> GetObjectStyles(IEnumerable<long> objectIds)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Map_Object_Style_Select);

            foreach (var id in objectIds)
            {
                cmd.Parameters[0].Value = id;
                // Yields null for objects without a style, keeping one entry per input id.
                yield return cmd.SelectStyle().FirstOrDefault();
            }
        }

        public IEnumerable<StyleRule> GetTagStyleRules(long tagId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.StyleRule_Select_WhereTagId);
            cmd.Parameters[0].Value = tagId;
            return cmd.SelectStyleRule();
        }

        public StyleRule GetStyleRule(long ruleId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.StyleRule_Select_WhereRuleId);
            cmd.Parameters[0].Value = ruleId;
            return cmd.SelectStyleRule().FirstOrDefault();
        }

        public IEnumerable<StyleRule> GetStyleRules()
        {
            return m_factory.GetCommand((int)DbCommandID.StyleRule_Select).SelectStyleRule();
        }

        public IEnumerable<StyleRule> GetStyleRules(IEnumerable<long> ruleIds)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.StyleRule_Select_WhereRuleId);
            foreach (var id in ruleIds)
            {
                cmd.Parameters[0].Value = id;
                // Yields null for unknown rule ids, so the output stays aligned with ruleIds.
                yield return cmd.SelectStyleRule().FirstOrDefault();
            }
        }

        public IEnumerable<StyleRule> GetScopeStyleRules(ScopeID scopeId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.StyleRule_Select_WhereScopeId);
            cmd.Parameters[0].Value = scopeId.Value;
            return cmd.SelectStyleRule();
        }

        public void SetObjectStyle(long objectId, string styleValue)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Map_Object_Style_Insert);
            cmd.Parameters[0].Value = objectId;
            cmd.Parameters[1].Value = styleValue;

            cmd.ExecuteNonQuery();
        }

        #endregion

        #region tags

        public long? FindTag(string tagName, ScopeID scope)
        {
            // Returns null when no tag with this name exists in the scope.
            return GetTag(tagName, scope)?.Id;
        }

        public ObjectTag GetTag(string tagName, ScopeID scope)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Tag_SelectWithName);
            cmd.Parameters[0].Value = tagName;
            cmd.Parameters[1].Value = scope.Value;
            // Name and scope together select the tag; if several rows match, only the first is
            // returned.
            return cmd.SelectTags().FirstOrDefault();
        }

        public ObjectTag GetTagForId(long tagId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Tag_SelectWithId);
            cmd.Parameters[0].Value = tagId;
            return cmd.SelectTags().FirstOrDefault();
        }

        public string GetTagName(long tagId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Tag_SelectNameForId);
            cmd.Parameters[0].Value = tagId;
            // Returns null when no tag has this id.
            return cmd.ExecuteScalar() as string;
        }

        public IEnumerable<ObjectTag> GetTags()
        {
            return m_factory.GetCommand((int)DbCommandID.Tag_Select_All).SelectTags();
        }

        public IEnumerable<ObjectTag> GetTags(long objectId)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Tag_SelectForObjectId);
            cmd.Parameters[0].Value = objectId;
            return cmd.SelectTags();
        }

        public IEnumerable<ObjectTag> GetTagsForName(string name)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Tag_SelectForName);
            cmd.Parameters[0].Value = name;
            return cmd.SelectTags();
        }

        public IEnumerable<ObjectTag> GetTagsForNames(IEnumerable<string> names)
        {

            // Lazy: one query per name on enumeration, and all tags for each name are yielded in
            // turn. Nothing is deduplicated, so a name listed twice yields its tags twice.
            var cmd = m_factory.GetCommand((int)DbCommandID.Tag_SelectForName);

            foreach (var name in names)
            {
                cmd.Parameters[0].Value = name;

                foreach (var tag in cmd.SelectTags())
                {
                    yield return tag;
                }
            }
        }

        public IEnumerable<ObjectTag> GetTagsForScope(ScopeID scopeID)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Tag_SelectForScope);
            cmd.Parameters[0].Value = scopeID.Value;
            return cmd.SelectTags();
        }

        public IEnumerable<ObjectTag> GetTagsWithObjects()
        {
            return m_factory.GetCommand((int)DbCommandID.Tag_SelectWithObjects).SelectTags();
        }

        public IEnumerable<ObjectTag> GetTagsWithObjects(ScopeID scope)
        {
            var cmd = m_factory.GetCommand((int)DbCommandID.Tag_SelectWithObjectsForScope);
            cmd.Parameters[0].Value = scope.Value;
            return cmd.SelectTags();
        }

        /// <summary>
        /// Insert a <see cref="ObjectTag"/> into the <see cref="IObjectStore"/> with an auto generated tagId.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="scopeId"></param>
        /// <param name="data"></param>
        /// <returns>The generated tagId.</returns>
        public long InsertTag(string name, ScopeID scopeId, string data = null)
        {
            var insert = m_factory.GetCommand((int)DbCommandID.Tag_Insert);

            insert.Parameters[0].Value = name;
            insert.Parameters[1].Value = scopeId.Value;
            insert.Parameters[2].Value = data;

            // The scalar is taken as the generated tag id; 0 if the command returns no long.
            return (insert.ExecuteScalar() as long?) ?? 0;
        }

        /// <summary>
        /// Insert a <see cref="ObjectTag"/> into the <see cref="IObjectStore"/> with a given tagId.
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="name"></param>
        /// <param name="scopeId"></param>
        /// <param name="data"></param>
        /// <returns>The given tagId.</returns>
        public long InsertTagWithId(long tagId, string name, ScopeID scopeId, string data = null)
        {
            var insert = m_factory.GetCommand((int)DbCommandID.Tag_Insert_WithId);
            insert.Parameters[0].Value = tagId;
            insert.Parameters[1].Value = name;
            insert.Parameters[2].Value = scopeId.Value;
            insert.Parameters[3].Value = data;

            // Returns the command's scalar rather than the tagId argument; 0 if no long comes
            // back.
            return (insert.ExecuteScalar() as long?) ?? 0;
        }

        public void RemoveTag(long tagId)
        {
            var delete = m_factory.GetCommand((int)DbCommandID.Tag_DeleteForId);
            delete.Parameters[0].Value = tagId;
            // Deletes the tag by id. The other RemoveTag overloads take object ids and run the
            // object-tag remove command instead.
            delete.ExecuteNonQuery();
        }

        public void SetTagName(long tagId, string name)
        {
            var update = m_factory.GetCommand((int)DbCommandID.Tag_UpdateName);
            update.Parameters[0].Value = tagId;
            update.Parameters[1].Value = name;
            update.ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the data of the given tagId with the given data (JSON string).
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="data"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void UpdateTagData(long tagId, string data)
        {
            var update = m_factory.GetCommand((int)DbCommandID.Tag_UpdateData);

            update.Parameters[0].Value = tagId;
            update.Parameters[1].Value = data;

            // Exactly one changed row is required. An unknown tagId changes 0 rows and throws
            // InvalidOperationException, with both id and data in the message.
            if (update.ExecuteNonQuery() != 1)
            {
                throw new InvalidOperationException($"Cannot update Tag with id '{tagId}' and data '{data}'. Is the given tagId present?");
            }
        }

        #endregion

    }
}
