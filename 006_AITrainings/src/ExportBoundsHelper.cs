/*
 * Works out which planes and which XY rectangle of an image go into an export, and where each
 * lands in the target. The bounds of tagged objects are gathered into a map keyed by T, then by Z,
 * holding one merged 2D box per plane. GetSimpleMappings uses that map to crop XY to the union of
 * all objects, grown to at least CloudMinimumInputXY per side and kept inside the image. It can
 * also drop time points or Z slices that have no objects. Kept planes are renumbered from zero in
 * ascending source order, and the mappings are produced lazily.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.sqlite;

namespace AITrainings;

public class ExportBoundsHelper
{
    /// <summary>
    /// Smallest width and height a cropped XY region is grown to.
    /// </summary>
    public const int CloudMinimumInputXY = 128;

    /// <summary>
    /// The object store is only queried when an option needs object bounds. Otherwise the map stays
    /// empty and every plane is mapped at full size.
    /// </summary>
    public static IEnumerable<ExportMapping> GetExportMappings(IObjectStoreFactory objectStore, IImage5D image, string[] objectTags, bool cropXY, bool skipEmptyZ, bool skipEmptyT)
    {
        var b = image.Bounds;
        var fullBounds = new ObjectBounds
        {
            X1 = b.X,
            Y1 = b.Y,
            Z1 = b.Z,
            T1 = b.T,
            X2 = b.MaxX,
            Y2 = b.MaxY,
            Z2 = b.MaxZ,
            T2 = b.MaxT,
        };

        // Sorted maps, so the T and Z keys enumerate in ascending order and the target planes keep
        // the source order.
        var objectBounds = new SortedDictionary<int, SortedDictionary<int, Bounds2D>>();
        if (cropXY | skipEmptyZ | skipEmptyT)
        {
            var scope = objectStore.GetScopeID(image);
            GetObjectBounds(objectBounds, objectStore, scope, fullBounds, objectTags);
        }

        return GetSimpleMappings(fullBounds, objectBounds, cropXY, skipEmptyZ, skipEmptyT);
    }

    public static void GetObjectBounds(SortedDictionary<int, SortedDictionary<int, Bounds2D>> objectBounds, IObjectStoreFactory objectStoreFactory, ScopeID scopeId, ObjectBounds sourceBounds, string[] sourceTags)
    {
        var selection = new Selection();
        selection.SetScope(scopeId);
        selection.SetBounds(new SelectionBounds
        {
            X1 = sourceBounds.X1,
            Y1 = sourceBounds.Y1,
            X2 = sourceBounds.X2,
            Y2 = sourceBounds.Y2,
            T1 = sourceBounds.T1,
            T2 = sourceBounds.T2,
            Z1 = sourceBounds.Z1,
            Z2 = sourceBounds.Z2,
        });
        selection.ObjectTypes = new[] { 30 };
        selection.SetTags(sourceTags);
        selection.TagMode = TagSelectionMode.Single;
        selection.SetParts(ObjectParts.Bounds);

        // Disposed only when this method returns, which is after the next line has fully
        // enumerated the query that uses these commands.
        using var sourceCmds = objectStoreFactory.CreateCommands();
        var query = sourceCmds.Store.AsQueryable().LoadObjects(selection, false).Select(info => info.Bounds);

        GetObjectBounds(objectBounds, query);
    }

    public static void GetObjectBounds(SortedDictionary<int, SortedDictionary<int, Bounds2D>> objectBounds, IObjectStoreFactory objectStoreFactory, IEnumerable<long> objectIds)
    {
        using var sourceCmds = objectStoreFactory.CreateCommands();
        // Ids with no object yield null bounds, which the merge below skips.
        var boundsQuery = objectIds.Select(id => sourceCmds.GetObject(id)?.Bounds);
        GetObjectBounds(objectBounds, boundsQuery);
    }

    /// <summary>
    /// Each object adds its XY box to every (t, z) in its inclusive T and Z ranges, and boxes on
    /// the same plane are merged. For example, an object with T 0..1, Z 2..2 and X 10..20 fills
    /// (0,2) and (1,2). A second object at (0,2) with X 5..15 widens that plane's box to X 5..20.
    /// </summary>
    public static void GetObjectBounds(SortedDictionary<int, SortedDictionary<int, Bounds2D>> objectBounds, IEnumerable<ObjectBounds> boundsQuery)
    {
        foreach (var bounds in boundsQuery)
        {
            if (bounds == null)
                continue;

            for (var t = bounds.T1; t <= bounds.T2; t++)
            {
                var sliceZ = GetOrAdd(objectBounds, t, () => new SortedDictionary<int, Bounds2D>());
                for (var z = bounds.Z1; z <= bounds.Z2; z++)
                    AddOrUpdate(sliceZ, z, () => new Bounds2D(bounds.X1, bounds.Y1, bounds.X2, bounds.Y2),
                        (b) => new Bounds2D(Math.Min(b.X1, bounds.X1), Math.Min(b.Y1, bounds.Y1), Math.Max(b.X2, bounds.X2), Math.Max(b.Y2, bounds.Y2)));
            }
        }
    }

    static TValue GetOrAdd<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> addValue)
    {
        if (dictionary.TryGetValue(key, out var existingValue))
            return existingValue;
        else
            return dictionary[key] = addValue();
    }

    static void AddOrUpdate<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> addValue, Func<TValue, TValue> updateValue)
    {
        if (dictionary.TryGetValue(key, out var existingValue))
            dictionary[key] = updateValue(existingValue);
        else
            dictionary[key] = addValue();
    }

    public static IEnumerable<ExportMapping> GetSimpleMappings(ObjectBounds fullBounds, SortedDictionary<int, SortedDictionary<int, Bounds2D>> objectBounds, bool cropXY, bool skipEmptyZ, bool skipEmptyT)
    {
        Bounds2D sourceXY;
        if (cropXY)
        {
            var xyFull = new Bounds2D(fullBounds.X1, fullBounds.Y1, fullBounds.X2, fullBounds.Y2);
            // Union over all planes of all time points. With no objects, this is the zero box at
            // the origin, which is then enlarged.
            sourceXY = GetUnion(objectBounds.SelectMany(x => x.Value.Values));
            sourceXY = EnlargeToMinimumSize(xyFull, sourceXY);
        }
        else
        {
            sourceXY = new Bounds2D(fullBounds.X1, fullBounds.Y1, fullBounds.X2, fullBounds.Y2);
        }
        // The target rectangle starts at 0,0 with the source's width and height, so the cropped
        // region is moved to the origin.
        var targetXY = new Bounds2D(0, 0, sourceXY.X2 - sourceXY.X1, sourceXY.Y2 - sourceXY.Y1);

        // Skipping empty T iterates only the time points that have objects; otherwise every T of
        // the image is used.
        var indeces_src_T = skipEmptyT ? objectBounds.Keys : Enumerable.Range(fullBounds.T1, fullBounds.SizeT);

        var targetT = 0;
        foreach (var sourceT in indeces_src_T)
        {
            // Left null when this time point has no objects.
            objectBounds.TryGetValue(sourceT, out var objectBoundsT);

            // When Z is skipped, only the Z slices with objects at this T are used. If this T has
            // no objects, the list is null: no mappings are produced and targetT does not advance,
            // so that T is dropped as well.
            var indeces_src_Z = skipEmptyZ ? null : Enumerable.Range(fullBounds.Z1, fullBounds.SizeZ);
            if (skipEmptyZ)
                indeces_src_Z ??= objectBoundsT?.Keys;

            if (indeces_src_Z != null)
            {
                var targetZ = 0;
                foreach (var sourceZ in indeces_src_Z)
                {
                    yield return new ExportMapping
                    {
                        Source = new ExportPlane
                        {
                            T = sourceT,
                            Z = sourceZ,
                            XY = sourceXY,
                        },
                        Target = new ExportPlane
                        {
                            T = targetT,
                            Z = targetZ,
                            XY = targetXY,
                        },
                    };
                    targetZ++;
                }

                // Advances only for time points that produced a Z list, keeping the target T
                // indices contiguous.
                targetT++;
            }
        }
    }

    /// <summary>
    /// The first box is the starting value, and each later box widens it on all four sides.
    /// </summary>
    static Bounds2D GetUnion(IEnumerable<Bounds2D> collection)
    {
        if (!collection.Any())
            return new Bounds2D(0,0, 0,0);

        var result = collection.First();
        foreach (var b in collection.Skip(1))
        {
            result.X1 = Math.Min(result.X1, b.X1);
            result.Y1 = Math.Min(result.Y1, b.Y1);
            result.X2 = Math.Max(result.X2, b.X2);
            result.Y2 = Math.Max(result.Y2, b.Y2);
        }
        return result;
    }

    /// <summary>
    /// Each axis below the minimum grows on both sides, with the odd pixel going to the high side.
    /// For example, a shortfall of 27 moves X1 down by 13 and X2 up by 14. The result is then
    /// fitted inside the image.
    /// </summary>
    static internal Bounds2D EnlargeToMinimumSize(Bounds2D fullBounds, Bounds2D sourceXY)
    {
        var enlargeY = sourceXY.SizeY < CloudMinimumInputXY;
        if (sourceXY.SizeX < CloudMinimumInputXY || enlargeY)
        {
            var enlargeX = Math.Max(CloudMinimumInputXY - sourceXY.SizeX, 0);
            var enlargeY2 = Math.Max(CloudMinimumInputXY - sourceXY.SizeY, 0);

            sourceXY.X1 -= enlargeX / 2;
            sourceXY.X2 += (enlargeX - enlargeX / 2);

            sourceXY.Y1 -= enlargeY2 / 2;
            sourceXY.Y2 += (enlargeY2 - enlargeY2 / 2);

            return ShiftAndCrop(fullBounds, sourceXY);
        }

        return sourceXY;    // no changes required
    }

    /// <summary>
    /// If the box sticks out on the low side of an axis, it is shifted inward; otherwise it is
    /// shifted from the high side. It is then clipped to the image. For example, with an image of X
    /// 0..1000, a box at -14..114 becomes 0..128. A box wider than the image is clipped on both
    /// sides.
    /// </summary>
    static Bounds2D ShiftAndCrop(Bounds2D fullBounds, Bounds2D objectBounds)
    {
        var shiftX = 0;
        var shiftY = 0;

        if (objectBounds.X1 < fullBounds.X1)
        {
            shiftX = fullBounds.X1 - objectBounds.X1;
        }
        else if (objectBounds.X2 > fullBounds.X2)
        {
            shiftX = fullBounds.X2 - objectBounds.X2;
        }

        if (objectBounds.Y1 < fullBounds.Y1)
        {
            shiftY = fullBounds.Y1 - objectBounds.Y1;
        }
        else if (objectBounds.Y2 > fullBounds.Y2)
        {
            shiftY = fullBounds.Y2 - objectBounds.Y2;
        }

        objectBounds.X1 = Math.Max(objectBounds.X1 + shiftX, fullBounds.X1);
        objectBounds.X2 = Math.Min(objectBounds.X2 + shiftX, fullBounds.X2);

        objectBounds.Y1 = Math.Max(objectBounds.Y1 + shiftY, fullBounds.Y1);
        objectBounds.Y2 = Math.Min(objectBounds.Y2 + shiftY, fullBounds.Y2);

        return objectBounds;
    }
}
