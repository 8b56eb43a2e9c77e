/*
 * A cached mesh is keyed by Id, and its Quality and SmoothingIterations settings are stored in the
 * Metadata dictionary under their own property names. Because of that, both settings travel with
 * the dictionary when it is replaced or copied.
 */
using System.Collections.Generic;

using calnera.eve;

using SharpDX;

namespace calnera.objectstore.meshing;

public class CachedGeometry
{
    public long Id { get; set; }
    public GeometryInstance Geometry { get; set; }

    public int Quality
    {
        // Falls back to 100 when the key is absent. The unboxing cast throws if anything other
        // than a boxed int sits under the key.
        get => Metadata.TryGetValue(nameof(Quality), out var q) ? (int)q : 100;
        set => Metadata[nameof(Quality)] = value;
    }

    public int SmoothingIterations
    {
        get => Metadata.TryGetValue(nameof(SmoothingIterations), out var si) ? (int)si : 0;
        set => Metadata[nameof(SmoothingIterations)] = value;
    }

    public Dictionary<string, object> Metadata
    {
        // The dictionary is created on first read, so assigning null only resets it to a fresh
        // empty one.
        get => metadata ??= [];
        set => metadata = value;
    }
    private Dictionary<string, object> metadata;
}
