using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.geometry;

namespace calnera.ObjectLabelImageConversion;

/// <summary>
/// Exports objects from a set of selections in an object store; the store is open only between
/// InitLoadingObjects and FinishLoadingObjects.
/// </summary>
public class ObjectStorageExportSource : IExportSource
{
    private IObjectStore m_store;

    public Document Document { get; set; }

    /// <summary>
    /// Gets a value indicating whether the source is empty.
    /// </summary>
    public bool IsEmpty => (ObjectStoreFactory == null || Selections == null || Selections.Length == 0 || RegionOfInterest == null);

    public IObjectStoreFactory ObjectStoreFactory { get; set; }

    public Selection[] Selections { get; set; }

    /// <summary>
    /// Gets the region of interest the export is performed in.
    /// </summary>
    /// <remarks>Objects outside of the region will be ignored.</remarks>
    public ObjectBounds RegionOfInterest { get; set; }

    /// <summary>
    /// Initializes the source for loading objects.
    /// </summary>
    public void InitLoadingObjects()
    {
        foreach (Selection selection in Selections)
        {
            // Regions and tags are needed to draw objects and filter them by tag; bounds are set
            // so later code can read them without null checks.
            selection.SetParts(selection.Parts | ObjectParts.Geometry | ObjectParts.Tags);
            if (selection.Bounds == null)
            {
                selection.SetBounds(new SelectionBounds());
            }
        }

        m_store = ObjectStoreFactory.CreateStore();
    }

    public ObjectBounds GetObjectBounds(int z1, int z2, int t1, int t2)
    {
        ObjectBounds resultBounds = new()
        {
            X1 = int.MaxValue,
            X2 = int.MinValue,
            Y1 = int.MaxValue,
            Y2 = int.MinValue,
            Z1 = int.MaxValue,
            Z2 = int.MinValue,
            T1 = int.MaxValue,
            T2 = int.MinValue,
        };

        foreach (Selection selection in Selections)
        {
            // The selection is cloned so narrowing it to the requested z/t range does not change
            // the shared selection.
            Selection selectionClone = selection.Clone();

            if (!selectionClone.Bounds.Z1.HasValue || selectionClone.Bounds.Z1 < z1)
            {
                selectionClone.Bounds.Z1 = z1;
            }

            if (!selectionClone.Bounds.Z2.HasValue || selectionClone.Bounds.Z2 > z2)
            {
                selectionClone.Bounds.Z2 = z2;
            }

            if (!selectionClone.Bounds.T1.HasValue || selectionClone.Bounds.T1 < t1)
            {
                selectionClone.Bounds.T1 = t1;
            }

            if (!selectionClone.Bounds.T2.HasValue || selectionClone.Bounds.T2 > t2)
            {
                selectionClone.Bounds.T2 = t2;
            }

            ObjectBounds objectBounds = ObjectStoreHelper.GetObjectBounds(m_store, selectionClone);
            if (objectBounds != null)
            {
                resultBounds.X1 = Math.Min(resultBounds.X1, objectBounds.X1);
                resultBounds.X2 = Math.Max(resultBounds.X2, objectBounds.X2);
                resultBounds.Y1 = Math.Min(resultBounds.Y1, objectBounds.Y1);
                resultBounds.Y2 = Math.Max(resultBounds.Y2, objectBounds.Y2);
                resultBounds.Z1 = Math.Min(resultBounds.Z1, objectBounds.Z1);
                resultBounds.Z2 = Math.Max(resultBounds.Z2, objectBounds.Z2);
                resultBounds.T1 = Math.Min(resultBounds.T1, objectBounds.T1);
                resultBounds.T2 = Math.Max(resultBounds.T2, objectBounds.T2);
            }
        } //foreach

        // If no selection gave bounds, X1 stays int.MaxValue and X2 int.MinValue, so null means no
        // objects.
        return resultBounds.X1 <= resultBounds.X2 ? resultBounds : null;
    }

    /// <summary>
    /// Gets the object infos of objects to export.
    /// </summary>
    /// <param name="t">The time plane to fetch the objects from.</param>
    /// <param name="z">The z-plane to fetch the objects from.</param>
    /// <param name="bounds">The interior bounds to fetch the objects in.</param>
    /// <returns>ObjectInfos.</returns>
    public IEnumerable<StorageObject> LoadObjectsWithoutTag(int t, int z, Bounds2D bounds)
    {
        return LoadObjects(t, z, bounds, (selection) => selection.TagMode = TagSelectionMode.ObjectsWithoutTag);
    }

    /// <summary>
    /// Gets the object infos of objects to export.
    /// </summary>
    /// <param name="t">The time plane to fetch the objects from.</param>
    /// <param name="z">The z-plane to fetch the objects from.</param>
    /// <param name="bounds">The interior bounds to fetch the objects in.</param>
    /// <param name="tagId">The object info id in the object storage of the tag that selects the objects.</param>
    /// <returns>ObjectInfos.</returns>
    public IEnumerable<StorageObject> LoadObjects(int t, int z, Bounds2D bounds, long? tagId)
    {
        return LoadObjects(t, z, bounds, (selection) =>
        {
            if (tagId != null)
            {
                selection.SetTagIds(new long[] { tagId.Value });
            }
        });
    }

    /// <summary>
    /// Retrieves objects in the specified planes and region.
    /// </summary>
    /// <param name="t">plane in time (position will be set to t1=t2)</param>
    /// <param name="z">plane in z slice (position will be set to z1=z2)</param>
    /// <param name="bounds">region of xy-plane (may be null if not restricted)</param>
    /// <param name="updateSelection">parameter to update Selection object</param>
    /// <returns>enumerator for objects</returns>
    private IEnumerable<StorageObject> LoadObjects(int t, int z, Bounds2D bounds, System.Action<Selection> updateSelection)
    {
        foreach (Selection originalSelection in Selections)
        {
#pragma warning disable S1067, SA1502
            SelectionBounds bounds4d = originalSelection.Bounds;
            // Selections whose bounds miss this plane or strip are skipped without querying the
            // store.
            if (bounds4d.T1.HasValue && t < originalSelection.Bounds.T1) { continue; }
            if (bounds4d.T2.HasValue && t > bounds4d.T2) { continue; }

            if (bounds4d.Z1.HasValue && z < bounds4d.Z1) { continue; }
            if (bounds4d.Z2.HasValue && z > bounds4d.Z2) { continue; }

            if (bounds4d.X1.HasValue && bounds.X2 < bounds4d.X1) { continue; }
            if (bounds4d.X2.HasValue && bounds.X1 > bounds4d.X2) { continue; }

            if (bounds4d.Y1.HasValue && bounds.Y2 < bounds4d.Y1) { continue; }
            if (bounds4d.Y2.HasValue && bounds.Y1 > bounds4d.Y2) { continue; }

            Selection selection = originalSelection.Clone();
            // The query is limited to one t/z plane and the overlap of the selection bounds with
            // the strip.
            selection.Bounds.T1 = selection.Bounds.T2 = t;
            selection.Bounds.Z1 = selection.Bounds.Z2 = z;
            selection.Bounds.X1 = bounds4d.X1.HasValue ? Math.Max(bounds4d.X1.Value, bounds.X1) : bounds.X1;
            selection.Bounds.X2 = bounds4d.X2.HasValue ? Math.Min(bounds4d.X2.Value, bounds.X2) : bounds.X2;
            selection.Bounds.Y1 = bounds4d.Y1.HasValue ? Math.Max(bounds4d.Y1.Value, bounds.Y1) : bounds.Y1;
            selection.Bounds.Y2 = bounds4d.Y2.HasValue ? Math.Min(bounds4d.Y2.Value, bounds.Y2) : bounds.Y2;
#pragma warning restore S1067, SA1502

            // Called after the bounds are set, so a callback only changes the tag filter on the
            // clone.
            updateSelection(selection);
            // An object found by more than one selection is returned once for each of them.
            foreach (ObjectInfo obj in ObjectStoreHelper.LoadObjects(m_store, selection))
            {
                yield return obj.ToStorageObject();
            }
        }
    }

    public void FinishLoadingObjects()
    {
        if (m_store != null)
        {
            m_store.Dispose();
            m_store = null;
        }
    }
}
