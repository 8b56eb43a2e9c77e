/*
 * Shared base for displayed objects. It holds the object id, inclusive plane (Z1..Z2) and frame
 * (T1..T2) ranges, the source flag and the tags, and caches values read from the style. Each state
 * setter calls the abstract RefreshVisualization, so subclasses rebuild their geometry whenever
 * style, visibility, selection, Z scaling or visibility settings change; most setters skip the
 * call when the value is unchanged. Equality and hashing use only ObjectId, so two representations
 * of the same object compare equal whatever their state.
 */
using System;
using System.Collections.Generic;
using calnera.eve;
using calnera.eve.Rendering.Geometry;
using calnera.eveviewer.geometry.objects;
using calnera.objectstore.styles;
using calnera.visionui;

namespace calnera.eveviewer.geometry.Objects.Storage;

[System.Diagnostics.DebuggerDisplay("ObjRep(Id:{ObjectId},T1:{T1},T2:{T2})")]
internal abstract class ObjectRepresentationBase : IEquatable<ObjectRepresentationBase>
{
    private float zScalingFactor = 1;

    // Style cache
    private ObjectStyle m_style;
    protected bool m_visible;
    protected bool m_selected;
    protected bool m_showSelection = true;

    protected ObjectVisualization m_visualization3D_cache;
    protected ObjectBoundingBoxMode m_boundingBoxMode_cache;
    protected TransparencyMode m_transparencyMode_cache;
    protected float m_opacity3d_cache;

    // Config Cache
    protected EveObjectSettings m_objectVisibility;

    public abstract IEnumerable<GeometryInstance> GetGeometies();
    internal abstract void RefreshVisualization();

    public long ObjectId { get; private set; }
    public int Z1 { get; private set; }
    public int Z2 { get; private set; }
    public int T1 { get; private set; }
    public int T2 { get; private set; }
    public bool LoadFromPrimary { get; private set; }

    public ObjectVisualization Visualization3D => m_visualization3D_cache;

    public ObjectStyle Style
    {
        get => m_style;
        set
        {
            // Copies the style's values into the cache fields. A null style loads fixed defaults
            // instead of throwing.
            m_style = value;
            if (m_style != null)
            {
                m_visualization3D_cache = m_style.Visualization3D;
                m_boundingBoxMode_cache = m_style.BoundingBoxMode;
                m_transparencyMode_cache = m_style.TransparencyMode3D;
                m_opacity3d_cache = m_style.Opacity3D;
            }
            else
            {
                m_visualization3D_cache = ObjectVisualization.Volume; //This kind of default breaks measurements
                m_boundingBoxMode_cache = ObjectBoundingBoxMode.None;
                m_transparencyMode_cache = TransparencyMode.Off;
                m_opacity3d_cache = 1;
            }

            // Refreshes even when the same style is assigned again.
            RefreshVisualization();
        }
    }

    public bool Visible
    {
        set
        {
            if (m_visible != value)
            {
                m_visible = value;
                RefreshVisualization();
            }
        }
    }

    public bool Selected
    {
        get => m_selected;
        set
        {
            if (m_selected != value)
            {
                m_selected = value;
                RefreshVisualization();
            }
        }
    }
    internal bool ShowSelection
    {
        get => m_showSelection;
        set
        {
            // Unlike Visible and Selected, this refreshes even when the value is unchanged.
            m_showSelection = value;
            RefreshVisualization();
        }
    }

    public bool Temporary { get; set; }

    public TransparencyMode TransparencyMode => m_transparencyMode_cache;

    public float Opacity3d => m_opacity3d_cache;

    public float ZScalingFactor
    {
        get => zScalingFactor;
        set
        {
            if (zScalingFactor != value)
            {
                zScalingFactor = value;
                RefreshVisualization();
            }
        }
    }

    public EveObjectSettings VisibilitySettings
    {
        set
        {
            // Assigning equal settings again causes no refresh.
            if (m_objectVisibility == value)
            {
                return;
            }

            m_objectVisibility = value;
            RefreshVisualization();
        }
    }

    public string[] Tags { get; private set; }

    protected ObjectRepresentationBase()
    {
    }

    /// <summary>
    /// Maps a visibility-settings Key to the stored result of the tag check, filled by TagsVisible.
    /// </summary>
    protected internal System.Collections.Generic.Dictionary<string, bool> visibilityCache = new Dictionary<string, bool>();
    public ObjectRepresentationBase(long id, ObjectStyle style, int z1, int z2, int t1, int t2, bool loadFromPrimary
        , string[] tags)
    {
        ObjectId = id;
        // Style is assigned first, so the refresh it triggers runs before the ranges,
        // LoadFromPrimary and Tags are set. Overrides of RefreshVisualization see zeros, false and
        // a null Tags at that point, and m_objectVisibility is not yet assigned.
        Style = style;
        Z1 = z1;
        Z2 = z2;
        T1 = t1;
        T2 = t2;
        LoadFromPrimary = loadFromPrimary;
        // Copies into a new array, so later edits to the caller's array do not reach Tags. A null
        // tags argument throws.
        Tags = new string[tags.Length];
        tags.CopyTo(Tags, 0);
    }

    protected bool IsInPlaneRange(int plane)
    {
        // Both ends are inclusive: with Z1 = 3 and Z2 = 5, planes 3, 4 and 5 are in range.
        // IsInFrameRange applies the same rule to T1..T2.
        return plane >= Z1 && plane <= Z2;
    }

    protected bool IsInFrameRange(int frame)
    {
        return frame >= T1 && frame <= T2;
    }

    public override int GetHashCode()
    {
        // Truncates the 64-bit id. Ids that differ only in the upper 32 bits share a hash, but
        // Equals still tells them apart.
        return (int) ObjectId;
    }

    public override bool Equals(object obj)
    {
        ObjectRepresentationBase other = obj as ObjectRepresentationBase;
        return other != null && ObjectId == other.ObjectId;
    }

    public bool Equals(ObjectRepresentationBase other)
    {
        return other != null && ObjectId == other.ObjectId;
    }

    protected internal bool TagsVisible(ObjectVisibilitySettings objectVisSettings)
    {
        // Evaluated once per settings Key. Later calls with the same Key return the stored result
        // even if that settings object's tag lists differ.
        if (!visibilityCache.ContainsKey(objectVisSettings.Key))
        {
            visibilityCache[objectVisSettings.Key] = objectVisSettings.PrimaryTags.Length == 0 || objectVisSettings.Contains(Tags);
        }

        return visibilityCache[objectVisSettings.Key];
    }

    protected static float GlassFactor = 0.25f;
}
