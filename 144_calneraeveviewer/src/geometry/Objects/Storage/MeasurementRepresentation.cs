/*
 * Keeps the render geometries of a measurement (an optional line plus any points) in step with the
 * object's style, selection, hover, visibility settings and Z scaling. Base-class setters call
 * RefreshVisualization, which restyles every geometry, rescales non-point geometries when the Z
 * factor has moved, and then calls updateVisibility. All geometries share one color and one
 * visibility value, so the measurement shows or hides as a whole.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.eve;
using calnera.eve.Rendering.Geometry;
using calnera.eveviewer.geometry.objects;
using calnera.objectstore.styles;
using calnera.visionui;
using SharpDX;

namespace calnera.eveviewer.geometry.Objects.Storage;

internal class MeasurementRepresentation : ObjectRepresentation
{
    private List<GeometryInstance> m_geometries;
    private float m_currentZScaling;

    /// <summary>
    /// Passes t as both start and end frame, so the measurement belongs to a single timepoint. A
    /// null line or a null point list adds nothing to the geometry list.
    /// </summary>
    public MeasurementRepresentation(long objectId, string name, byte objectType, ObjectStyle style, int z1, int z2, int t, bool loadFromPrimary, GeometryInstance measureLine, List<GeometryInstance> measurePoints, string[] tags)
        : base(objectId, name, objectType, style, z1, z2, t, t, loadFromPrimary, tags)
    {
        m_geometries = new List<GeometryInstance>((measurePoints?.Count ?? 0) + 1);
        if (measureLine != null)
        {
            m_geometries.Add(measureLine);
        }

        if (measurePoints != null)
        {
            m_geometries.AddRange(measurePoints);
        }

        m_currentZScaling = 1;
        RefreshVisualization();
    }

    internal override void RefreshVisualization()
    {
        // The base Style setter calls RefreshVisualization, which can happen before this list is
        // assigned. Returning here skips that call; the constructor refreshes again once the list
        // is filled.
        if (m_geometries == null)
        {
            return;
        }

        var opacity = Style.Opacity3D;
        var shinethrough = m_objectVisibility.Base.ObjectShinethrough4d;

        // Alpha is dropped and channels are scaled to 0..1, so R = 255 becomes 1.0 and R = 51
        // becomes 0.2. Transparency comes from Opacity3D instead.
        var color = System.Drawing.Color.FromArgb(Style.Color.ARGB);
        var drawColor = new Color3(color.R / 255f, color.G / 255f, color.B / 255f);

        // Selection styling is suppressed in the only-selected mode, but hovering still gives full
        // styling.
        var stylize = m_selected && m_objectVisibility.Base.SegmentObjectVisibility != ObjectVisibility.objVisOnlySelected;

        foreach (var geometry in m_geometries)
        {
            geometry.SurfaceColor = drawColor;
            geometry.StylizeMode = stylize || Hovered ? StylizeMode.Full : StylizeMode.None;
            var style = geometry.RenderStyle;
            style.ShineThroughness = shinethrough;
            style.Opacity = opacity;
            style.RenderMode = opacity < 1f ? GeometryRenderMode.Transparent : GeometryRenderMode.Release;
            geometry.RenderStyle = style;
        }

        //CurrentZ changed
        if (m_currentZScaling != ZScalingFactor)
        {
            // m_currentZScaling holds the factor already applied, so only the ratio is multiplied
            // in. Going from 1 to 2 scales Z by 0.5, and going from 2 to 4 scales it by 0.5 again.
            // Point geometries keep their scale.
            foreach (var geom in m_geometries.Where(g => g.GeometryReference.GeometryType != calnera.eve.Rendering.Geometry.GeometryType.Point))
            {
                geom.Scaling = geom.Scaling * new Vector3(1, 1, m_currentZScaling / ZScalingFactor);
            }
            m_currentZScaling = ZScalingFactor;
        }

        updateVisibility();
    }

    protected override void updateVisibility()
    {
        var objectVisSettings = new ObjectVisibilitySettings(m_objectVisibility.Base);

        var objectTypeVisible = m_objectVisibility.ShowObjectType(ObjectType);
        // Primary objects pass when PrimaryTags is empty or matches. Secondary objects also pass
        // when SecondaryTags is null.
        var tagsVisible = LoadFromPrimary ? objectVisSettings.PrimaryTags.Length == 0 || objectVisSettings.Contains(Tags) : objectVisSettings.SecondaryTags == null || objectVisSettings.SecondaryTags.Length == 0 || objectVisSettings.Contains(Tags);
        var inFrameRange = IsInFrameRange(m_objectVisibility.VisibleFrame);
        // The plane range is checked only when the matching source has CurrentZ set; otherwise
        // being in the frame range is enough.
        inFrameRange &= LoadFromPrimary ? m_objectVisibility.Base.Primary?.CurrentZ == true ? IsInPlaneRange(m_objectVisibility.CurrentPlane) : true : m_objectVisibility.Base.Secondary?.CurrentZ == true ? IsInPlaneRange(m_objectVisibility.CurrentPlane) : true;
        var visible = m_visible && objectTypeVisible && tagsVisible && inFrameRange;

        switch (m_objectVisibility.Base.SegmentObjectVisibility)
        {
            case ObjectVisibility.objVisNone:
                visible = false;
                break;
            case ObjectVisibility.objVisOnlySelected:
                visible &= m_selected;
                break;
        }

        // Temporary objects ignore the visible flag, object type, tags and visibility mode, and
        // depend only on the frame and plane checks.
        if (Temporary)
        {
            visible = inFrameRange;
        }

        base.updateVisibility();
        foreach (var geometry in m_geometries)
        {
            geometry.Visible = visible;
        }
    }

    public override void SetCustomVisibilityForMode(bool centroidVisible, bool boundingBoxVisible, bool surfaceVisible)
    {
        var inFrameRange = IsInFrameRange(m_objectVisibility.VisibleFrame);

        base.SetCustomVisibilityForMode(centroidVisible, boundingBoxVisible, surfaceVisible);

        foreach (var geometry in m_geometries)
        {
            // The bounding-box flag does not affect these geometries, and no plane check is made
            // here.
            geometry.Visible = inFrameRange && (centroidVisible || surfaceVisible);
        }
    }

    public override IEnumerable<GeometryInstance> GetGeometies()
    {
        return m_geometries;
    }
}
