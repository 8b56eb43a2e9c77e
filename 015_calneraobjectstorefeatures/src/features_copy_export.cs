/*
 * Exports objects from one store to another in two ways. ExportCopyObjectHelper runs the recursive
 * copy of CopyObjectHelper against a target updater that exists only for the length of one public
 * call, and passes each object through an optional transform before inserting it. Export2DSegments
 * works plane by plane instead. It pairs source Z/T planes with target planes, queries matching
 * objects in each source plane, and hands their geometry to GeometryWriter. GeometryWriter crops,
 * shifts and re-tags each geometry into a new segment in the target scope.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using Geometry = calnera.objectstore.geometry.Geometry;

namespace calnera.objectstore.features;

public class ExportCopyObjectHelper : CopyObjectHelper
{
    private readonly IObjectStoreFactory m_source;
    private readonly IObjectStoreFactory m_target;
    private IObjectTransform? m_transform;
    private ObjectStoreUpdater? m_targetUpdater;


    public ExportCopyObjectHelper(IObjectStoreFactory source, IObjectStoreFactory target, ObjectTranslation translation)
    {
        m_source = source;
        m_target = target;
        m_transform = new ObjectTranslationTransform { Translation = translation };
        // Tag ids are cleared when the source and target factories differ or the translation uses
        // a scope; the third constructor checks only the factories.
        ResetTagIds = m_source != m_target || translation.UseScope;
    }

    public ExportCopyObjectHelper(IObjectStoreFactory source, IObjectStoreFactory target, ObjectTranslation translation,
        string copyTag)
    {
        m_source = source;
        m_target = target;
        m_transform = new ObjectTranslationWithTagTransform { Translation = translation, Tag = copyTag };
        ResetTagIds = m_source != m_target || translation.UseScope;
    }

    public ExportCopyObjectHelper(IObjectStoreFactory source, IObjectStoreFactory target, IObjectTransform? transform)
    {
        m_source = source;
        m_target = target;
        m_transform = transform;
        ResetTagIds = m_source != m_target;
    }


    public void CopyObjects(long[] ids, IProgressMonitor monitor)
    {
        // Without this guard a null array would reach CopyFrom, which treats null as every object
        // in the source.
        if (ids == null || ids.Length == 0)
            return;
        // m_targetUpdater is set only inside this block, because AddToTarget reaches it through
        // the base class's copy loop. The updater is disposed when the block ends, and the field
        // is cleared in finally even if copying throws.
        try
        {
            using ObjectStoreUpdater updater = m_targetUpdater = new(m_target);
            using IObjectStore sourceStore = m_source.CreateStore();
            CopyFrom(sourceStore, ids, monitor);
        }
        finally
        {
            m_targetUpdater = null;
        }
    }

    public void CopyRegion(IImage5D sourceImage, SelectionBounds? sourceRegion, IProgressMonitor monitor)
    {
        // A null region returns at once instead of falling through to an unbounded copy of the
        // scope.
        if (sourceRegion == null)
        {
            return;
        }
        try
        {
            using ObjectStoreUpdater updater = m_targetUpdater = new(m_target);
            using IObjectStore sourceStore = m_source.CreateStore();
            var sourceScopeId = sourceStore.GetScopeID(sourceImage);
            CopyFrom(sourceStore, sourceScopeId, null, sourceRegion, monitor);
        }
        finally
        {
            m_targetUpdater = null;
        }
    }

    public void CopyRegion(ScopeID? sourceScopeId, SelectionBounds? sourceRegion, IProgressMonitor monitor)
    {
        if (sourceRegion == null)
        {
            return;
        }
        try
        {
            using ObjectStoreUpdater updater = m_targetUpdater = new(m_target);
            using IObjectStore sourceStore = m_source.CreateStore();
            CopyFrom(sourceStore, sourceScopeId, null, sourceRegion, monitor);
        }
        finally
        {
            m_targetUpdater = null;
        }
    }

    protected override long AddToTarget(StorageObject storageObject)
    {
        // The transform runs first, so the color check and the insert both see the transformed
        // object.
        m_transform?.Apply(m_targetUpdater!, storageObject);

        // A zero color is replaced by one derived from the object's Id as it stands before
        // insertion.
        if (storageObject.Color == 0)
            storageObject.Color = ObjectColor.GetColor(storageObject.Id);

        m_targetUpdater!.InsertObject(storageObject);
        // Returns the Id as it reads after InsertObject; the base class stores this value in its
        // id map.
        return storageObject.Id;
    }
}

/// <summary>
/// One 2D plane: a Z slice at time T and the XY rectangle within it.
/// </summary>
public record ExportPlane
{
    public required int Z { get; init; }
    public required int T { get; init; }
    public required geometry.Bounds2D XY { get; init; }
};

public record ExportMapping
{
    public required ExportPlane Source { get; init; }
    public required ExportPlane Target { get; init; }
};

public record ExportDefinition
{
    public required ScopeID SourceScope { get; init; }
    public required ScopeID TargetScope { get; init; }
    public required ObjectBounds SourceBounds { get; init; }
    public IEnumerable<ExportMapping>? Mappings { get; init; }
};

/// <summary>
/// Copies 2D segment geometry plane by plane instead of whole objects, creating new segment objects
/// in the target.
/// </summary>
public class Export2DSegments(IObjectStoreFactory source, IObjectStoreFactory target)
{
    private readonly IObjectStoreFactory m_source = source;
    private readonly IObjectStoreFactory m_target = target;

    public void Run(ExportDefinition exportRegion, IDictionary<string, string> tagMapping, IProgressMonitor monitor)
    {
        #region Compute mapping of slices
        ObjectBounds sourceBounds = exportRegion.SourceBounds;
        // The source rectangle is moved to the target origin and keeps its size: X1..X2 becomes
        // 0..SizeX-1.
        var sourceBounds2D = new geometry.Bounds2D(sourceBounds.X1, sourceBounds.Y1, sourceBounds.X2, sourceBounds.Y2);
        var targetBounds2D = new geometry.Bounds2D(
            // assuming we're always exporting to origin in target
            0, 0,
            sourceBounds.SizeX - 1, sourceBounds.SizeY - 1);

        // Without explicit mappings, each source plane maps to a zero-based target plane, with T
        // outer and Z inner. With T1=5, SizeT=2, Z1=3 and SizeZ=2 the pairs are (T5,Z3)->(T0,Z0),
        // (T5,Z4)->(T0,Z1), (T6,Z3)->(T1,Z0) and (T6,Z4)->(T1,Z1). The sequence is lazy and is
        // enumerated in ExportMappings.
        var mapping = exportRegion.Mappings ??
                      Enumerable.Range(sourceBounds.T1, sourceBounds.SizeT)
                          .SelectMany((sourceT, targetT) =>
                              Enumerable.Range(sourceBounds.Z1, sourceBounds.SizeZ)
                                  .Select((sourceZ, targetZ) => new ExportMapping
                                  {
                                      Source = new ExportPlane
                                      {
                                          Z = sourceZ,
                                          T = sourceT,
                                          XY = sourceBounds2D,
                                      },
                                      Target = new ExportPlane
                                      {
                                          Z = targetZ,
                                          T = targetT,
                                          XY = targetBounds2D,
                                      }
                                  }));
        #endregion Compute mapping of slices

        ExportMappings(exportRegion, mapping, tagMapping);
    }

    private void ExportMappings(ExportDefinition exportRegion, IEnumerable<ExportMapping> mappings, IDictionary<string, string> tagMapping)
    {
        using var sourceCommands = m_source.CreateCommands();
        IQueryableObjectStore queryable = sourceCommands.Store.AsQueryable();
        using var targetUpdater = new ObjectStoreUpdater(m_target);

        // One writer serves every mapping; Setup changes the crop, shift and target plane before
        // each mapping's objects are written.
        var geometryWriter = new GeometryWriter(exportRegion.TargetScope, targetUpdater, tagMapping);

        // The tag mapping's keys are source tag names, and with TagSelectionMode.Or an object
        // having any of them is selected.
        string[] sourceTags = [.. tagMapping.Keys];
        foreach (ExportMapping mappingPair in mappings)
        {
            geometry.Bounds2D sourceXY = mappingPair.Source.XY;
            geometry.Bounds2D targetXY = mappingPair.Target.XY;

            int sourceZ = mappingPair.Source.Z;
            int targetZ = mappingPair.Target.Z;
            int targetT = mappingPair.Target.T;

            // Finds ids of type 30 objects in the source scope at this mapping's T and single Z,
            // limited by the source XY rectangle.
            var selectObjectIdQuery = new FindObjectIdSelection
            {
                ScopeId = exportRegion.SourceScope,
                ObjectTypes = [30],
                T = mappingPair.Source.T,
                Z1 = sourceZ,
                Z2 = sourceZ,
                TagMode = TagSelectionMode.Or,
                Tags = sourceTags,
                X1 = sourceXY.X1,
                X2 = sourceXY.X2,
                Y1 = sourceXY.Y1,
                Y2 = sourceXY.Y2
            };
            long[] selectedIds = queryable.FindObjectIds(selectObjectIdQuery).ToArray();

            geometryWriter.Setup(sourceXY, targetXY, targetZ, targetT);
            foreach (long selectedId in selectedIds)
            {
                IEnumerable<Geometry>
                    geometries = sourceCommands.GetGeometry(selectedId, mappingPair.Source.Z, mappingPair.Source.Z);
                string[]? tags = [.. sourceCommands.GetTags(selectedId).Select(tag => tag.Name)];

                geometryWriter.ExportGeometries(geometries, tags);
            }
        }
    }
}


internal class GeometryWriter
{
    // export state
    private readonly ScopeID m_targetScope;
    private readonly ObjectStoreUpdater m_targetUpdater;
    /// <summary>
    /// Maps a source tag name to a target tag built once in the constructor, so every exported
    /// object with that source tag shares the same ObjectTag instance.
    /// </summary>
    private readonly Dictionary<string, ObjectTag> m_targetTags;

    private geometry.Bounds2D m_crop;
    private int m_translateX;
    private int m_translateY;
    private int m_targetZ;
    private int m_targetT;

    public GeometryWriter(ScopeID targetScope, ObjectStoreUpdater targetUpdater, IDictionary<string, string> tagMapping)
    {
        m_targetUpdater = targetUpdater;
        m_targetScope = targetScope;
        m_targetTags = tagMapping.ToDictionary(
                kvp => kvp.Key, kvp =>
                    new ObjectTag { Name = kvp.Value, ScopeID = targetScope });
    }

    public void Setup(geometry.Bounds2D sourceXY, geometry.Bounds2D targetXY, int targetZ, int targetT)
    {
        m_crop = sourceXY;
        // This shift moves the source rectangle's corner onto the target's: source X1=100 and
        // target X1=0 give -100, so pixel 100 lands at 0.
        m_translateX = targetXY.X1 - sourceXY.X1;
        m_translateY = targetXY.Y1 - sourceXY.Y1;
        m_targetZ = targetZ;
        m_targetT = targetT;
    }

    public void ExportGeometries(IEnumerable<Geometry> geometries, string[] sourceTags)
    {

        foreach (Geometry sourceGeometry in geometries)
        {
            // Cropping uses the source rectangle in source coordinates, so it has to come before
            // the shift.
            RegionMask regionMask = sourceGeometry.GetRegionMask();

            // crop to target slice
            regionMask = RegionMaskOperations.Crop(regionMask, m_crop);

            // change (move) target position
            regionMask = RegionMask.Translate(regionMask, m_translateX, m_translateY);

            // convert tags
            string[] newTagNames = sourceTags.Where(m_targetTags.ContainsKey).ToArray();
            ObjectTag[] newTags = newTagNames.Select(x => m_targetTags[x]).ToArray();

            // Each geometry becomes its own segment object, so a source object with several
            // geometries yields several segments.
            var storageObject = new SegmentObject
            {
                ScopeID = m_targetScope,
                Geometries = [new geometry.RegionMaskGeometry(regionMask, m_targetZ)],
                Tags = newTags,
                Bounds = new ObjectBounds { T1 = m_targetT, T2 = m_targetT }
            };

            // This is called after Geometries and T are set, since Bounds is given only T
            // explicitly.
            storageObject.UpdateBounds();
            m_targetUpdater.InsertObject(storageObject);
        }
    }
}
