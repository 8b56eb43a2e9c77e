/*
 * Declares the read and write operations a command object offers over one object store: objects,
 * geometry, meshes, track and trace layouts, groups, tags, colours, names, scopes, persistent and
 * stored features, typed feature values and style rules. Objects are addressed by long ids
 * throughout. Many operations come in a single-id form and an array or sequence form for batches.
 * The Store property leads back to the owning store. The interface is disposable, so callers
 * release a command object when done with it.
 */
using calnera.objectstore.geometry;

namespace calnera.objectstore;

public interface IObjectStoreCommands : IDisposable
{
    /// <summary>
    /// Lets a caller holding only the commands reach the store, and through it the store's
    /// connection and factory.
    /// </summary>
    IObjectStore Store { get; }
    bool IsDisposed { get; }

    /// <summary>
    /// This method hands back a long; InsertObjectWithId takes the same StorageObject and returns
    /// nothing.
    /// </summary>
    long InsertObject(StorageObject obj);
    void InsertObjectWithId(StorageObject obj);

    long InsertGeometry(Geometry geometry);

    /// <summary>
    /// The attribute gives every call site a compiler warning that points to MeshService. Calls
    /// still compile, because the attribute sets no error flag.
    /// </summary>
    [Obsolete("Direct interaction with Segment Meshes is deprecated. Use MeshService instead.")]
    void InternalInsertOrReplaceSegmentMesh(long objectId, Mesh mesh);
    void InsertOrReplaceSurfaceMesh(long objectId, Mesh mesh);
    void InsertOrReplaceTraceLayout(long traceId, TraceLayout layout);
    void BulkInsertGeometry(IEnumerable<Geometry> geometries);
    /// <summary>
    /// This overload also takes a parent id and an updateIds switch; the overload above takes the
    /// geometries alone.
    /// </summary>
    void BulkInsertGeometry(long parentId, IEnumerable<Geometry> geometries, bool updateIds);
    void InsertTrackLayout(long trackId, TrackLayout trackLayout);
    void InsertTrackSpots(long trackId, long[] spots);
    void RemoveGeometries(long objectId);
    void RemoveGroupChildren(long groupId, long[] children);
    void RemoveTrackSpots(long trackId, long[] spots);
    void ResetAll();
    void UpdateTrackLayout(TrackLayout trackLayout);
    /// <summary>
    /// Group children can be given either as raw ids or as StorageObject instances; SetTags
    /// likewise accepts ids or ObjectTag values.
    /// </summary>
    void InsertGroupChildren(long groupId, IEnumerable<long> children);
    void InsertGroupChildren(long groupId, IEnumerable<StorageObject> children);
    void SetTags(long objectId, long[] tags);
    void SetTags(long objectId, IEnumerable<ObjectTag> tags);
    void DeleteGeomtries(long[] geometryIds);
    void DeleteObject(long objectId);
    void DeleteObjects(long[] objectIds);
    void AddTag(long[] objectIds, long tagId);
    void AddTags(long objectId, long[] tagIds);
    void InternalRemoveSegmentMesh(long objectId);
    void RemoveSurfaceMesh(long surfaceId);
    void RemoveTag(long objectId, long tagId);
    void RemoveTag(long[] objectIds, long tagId);
    void RemoveTags(long objectId, long[] tagIds);
    void UpdateGeometryBounds(long objectId);
    void UpdateParentBounds(long parentId);
    void UpdateParentBounds(long[] parentIds);


    int GetObjectType(long objectId);
    int[] GetObjectTypes(long[] objectIds);
    /// <summary>
    /// A single child yields a plain sequence, while an array of children yields an ISet, so a
    /// parent shared by several children appears once; GetChildrenIds follows the same pattern.
    /// </summary>
    IEnumerable<long> GetParentIds(long childId);
    ISet<long> GetParentIds(long[] children);
    ISet<long> GetGroupParentIds(long[] children);
    /// <summary>
    /// The caller's apply function receives each long id together with a string and chooses the
    /// result type T.
    /// </summary>
    IEnumerable<T> SelectName<T>(IEnumerable<long> objectIds, Func<long, string, T> apply);
    IEnumerable<long> SelectObjectTypes(IEnumerable<long> objectIds);
    Mesh GetSurfaceMesh(long objectId);
    bool HasSegmentMesh();
    StorageObject GetObject(long objectId);
    IEnumerable<StorageObject> GetObjects();
    IEnumerable<StorageObject> GetObjects(IEnumerable<long> objectIds);
    TraceLayout GetTraceLayout(long objectId);
    IEnumerable<Geometry> GetGeometry(long objectId);
    /// <summary>
    /// Geometry can be read for a whole object, limited by a GeometryBounds box, or limited by the
    /// pair z1, z2; the parameterless overload takes no object id at all.
    /// </summary>
    IEnumerable<Geometry> GetGeometry(long objectId, GeometryBounds bounds);
    IEnumerable<Geometry> GetGeometry(long objectId, int z1, int z2);
    IEnumerable<Geometry> GetGeometry();
    Geometry GetGeometryForId(long geometryId);
    IEnumerable<Geometry> GetGeometryForId(IEnumerable<long> geometryIds);
    TrackLayout GetTrackLayout(long objectId);
    IEnumerable<long> GetTrackParents(long objectId);
    IEnumerable<long> GetChildrenIds(long parentId);
    ISet<long> GetChildrenIds(long[] parentIds);
    IEnumerable<long> GetChildrenIdsRaw(long parentId);
    int GetColor(long objectId);
    int[] GetColors(long[] objectIds);
    void SetColor(long objectId, int color);
    void SetColor(long[] objectIds, int color);
    void SetColors(long[] objectIds, int[] colors);
    void SetName(long[] objectIds, string name);
    void SetNames(long[] objectIds, string[] names);
    void UpdateGeometry(IEnumerable<Geometry> geometries);
    IEnumerable<long> GetRawObjectsForTag(long tagId);
    /// <summary>
    /// The return type is nullable, so callers must handle a null result as well as a ScopeID.
    /// </summary>
    ScopeID? GetScope(long objectId);
    void SetScope(long objectId, ScopeID scopeId);
    void SetBounds(long objectId, ObjectBounds bounds);
    IEnumerable<string> GetObjectNames(IEnumerable<long> objectIds);
    IEnumerable<long> GetObjectIdsByTagId(long tagId);
    IEnumerable<long> GetObjectIdsForScopeId(ScopeID scopeId);

    long GetOrCreatePersistentFeature(string identifier, string factoryId, string parameter);
    PersistentFeatureDefinition? GetPersistentFeature(string identifier);
    PersistentFeatureDefinition[] GetPersistentFeatureDefinitions();
    byte[] GetPersistentValue(long objectId, long featureId);
    /// <summary>
    /// The two overloads differ only by the z argument; each yields pairs of a long and a byte
    /// array.
    /// </summary>
    IEnumerable<Tuple<long, byte[]>> GetPersistentValues(long identifier, ScopeID scopeID, int z, int t);
    IEnumerable<Tuple<long, byte[]>> GetPersistentValues(long identifier, ScopeID scopeID, int t);
    /// <summary>
    /// Both removal of a persistent feature and the identifier update report their outcome as a
    /// bool rather than throwing by signature.
    /// </summary>
    bool RemovePersistentFeature(string identifier);
    void SavePersistentValue(long objectId, long featureId, byte[] data);
    bool UpdatePersistentFeatureIdentifier(long id, string identifier);

    void UpdateMeshTransformation(long meshId, byte[] transformation);
    /// <summary>
    /// Because of params, callers can list ids directly; a call that passes none receives an empty
    /// array.
    /// </summary>
    void SetDeletedObjects(bool isDeleted, params long[] ids);

    DbFeature? GetStoredFeature(string identifier);
    IEnumerable<DbFeature> GetStoredFeatures();
    DbFeatureValueInfo? GetStoredFeatureValue(string featureId, string valueId);
    void CreateStoredFeature(DbFeature feature);
    void RemoveStoredFeature(string identifier);

    /// <summary>
    /// Typed per-object values come in four types, each with Load, Set and Remove. Load returns a
    /// nullable, so a null result stays distinct from 0 or an empty string. Load names its int
    /// featureId, while Set and Remove name it valueId.
    /// </summary>
    double? LoadFeatureDouble(long objectId, int featureId);
    int? LoadFeatureInt32(long objectId, int featureId);
    long? LoadFeatureInt64(long objectId, int featureId);
    string? LoadFeatureString(long objectId, int featureId);
    void RemoveFeatureDouble(long objectId, int valueId);
    void RemoveFeatureInt32(long objectId, int valueId);
    void RemoveFeatureInt64(long objectId, int valueId);
    void RemoveFeatureString(long objectId, int valueId);
    void SetFeatureDouble(long objectId, int valueId, double value);
    void SetFeatureInt32(long objectId, int valueId, int value);
    void SetFeatureInt64(long objectId, int valueId, long value);
    /// <summary>
    /// The string overload accepts null as the value.
    /// </summary>
    void SetFeatureString(long objectId, int valueId, string? value);

    long InsertStyleRule(StyleRule styleRule);
    /// <summary>
    /// This overload builds the rule from a nullable tag, a scope and a style string, and returns a
    /// StyleRule; the overload above takes a finished rule and returns a long.
    /// </summary>
    StyleRule InsertStyleRule(long? tag, ScopeID scope, string style);

    void RemoveObjectStyle(long objectId);
    void RemoveStyleRule(long styleRuleId);
    void UpdateStyleRule(StyleRule rule);

    StoredObjectStyle? GetObjectStyle(long objectId);
    IEnumerable<StoredObjectStyle> GetObjectStyles(IEnumerable<long> objectIds);
    StyleRule? GetStyleRule(long ruleId);
    IEnumerable<StyleRule> GetStyleRules();
    IEnumerable<StyleRule> GetStyleRules(IEnumerable<long> ruleIds);
    IEnumerable<StyleRule> GetScopeStyleRules(ScopeID scopeId);
    IEnumerable<StyleRule> GetTagStyleRules(long tagId);
    void SetObjectStyle(long objectId, string styleValue);

    long? FindTag(string tagName, ScopeID scope);
    string? GetTagName(long tagId);
    ObjectTag? GetTag(string tagName, ScopeID scope);
    ObjectTag? GetTagForId(long tagId);
    IEnumerable<ObjectTag> GetTags();
    IEnumerable<ObjectTag> GetTags(long objectId);
    IEnumerable<ObjectTag> GetTagsForName(string tagName);
    IEnumerable<ObjectTag> GetTagsForNames(IEnumerable<string> tagNames);
    IEnumerable<ObjectTag> GetTagsForScope(ScopeID scope);
    IEnumerable<ObjectTag> GetTagsWithObjects();
    IEnumerable<ObjectTag> GetTagsWithObjects(ScopeID scope);
    /// <summary>
    /// data defaults to null, so callers may omit it; InsertTagWithId additionally takes the tag id
    /// from the caller.
    /// </summary>
    long InsertTag(string name, ScopeID scope, string? data = null);
    long InsertTagWithId(long tagId, string name, ScopeID scope, string? data = null);
    void RemoveTag(long tagId);
    void SetTagName(long tagId, string name);
    void UpdateTagData(long tagId, string data);
}
