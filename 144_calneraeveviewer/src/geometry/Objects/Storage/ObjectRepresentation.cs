/*
 * Holds up to three render instances for one object: a centroid marker, a bounding box and a
 * surface. It keeps their colour, render style, scaling and visibility in line with the object's
 * style and the viewer's filter settings. RefreshVisualization pushes the style state into each
 * instance that exists and then calls updateVisibility. updateVisibility folds the object's own
 * flag, type and tag filters, frame and plane ranges and the bounding box mode into each
 * instance's Visible flag. SetCustomVisibilityForMode sets visibility from flags the caller passes
 * in, and UpdateScaling rescales the centroid size before refreshing.
 */
using calnera.eve;
using calnera.eve.Rendering.Geometry;
using calnera.eve.support;
using calnera.eveviewer.geometry.objects;
using calnera.visionui;
using calnera.visionui.templatelist.source;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using static calnera.eve.GeometryInstance;

namespace calnera.eveviewer.geometry.Objects.Storage
{
    [DebuggerDisplay("ObjRep(Id:{ObjectId},T1:{T1},T2:{T2}, Voxel Count: {VoxelCount.ToString(\"N0\")})")]
    internal class ObjectRepresentation : ObjectRepresentationBase
    {
        #region Members

        /// <summary>
        /// Any of these three may be null; every method checks each one before touching it.
        /// </summary>
        private GeometryInstance m_centroid;
        private GeometryInstance m_boundingBox;
        private GeometryInstance m_surface;

        public calnera.objectstore.meshing.Service.MeshEntryInfo MeshInfo = null;
        /// <summary>
        /// Changed only through SetHoverState; a hovered object gives its centroid and surface the
        /// Hovered stylize mode.
        /// </summary>
        protected bool m_hovered = false;

        #endregion Members

        #region Properties

        /// <summary>
        /// Each read builds a new instance through the protected parameterless constructor, so two
        /// reads never return the same object.
        /// </summary>
        public static ObjectRepresentation Empty => new ObjectRepresentation();

        public string ObjectName { get; private set; }

        public byte ObjectType { get; private set; }

        /// <summary>
        /// Base scale of the centroid marker; during a refresh it is multiplied by the style's
        /// centroid scaling, and in Centriod mode its Z is divided by ZScalingFactor.
        /// </summary>
        public SharpDX.Vector3 CentroidSize { get; set; }

        public GeometryInstance Centroid
        {
            get { return m_centroid; }
            set { m_centroid = value; }
        }

        public long VoxelCount { get; private set; }

        public GeometryInstance BoundingBox
        {
            get { return m_boundingBox; }
            set
            {
                m_boundingBox = value;
                // VoxelCount is derived from the new box's Scaling through ProductParts and
                // truncated to long, so it changes with every assignment; the assigned value must
                // not be null because its Scaling is read at once.
                VoxelCount = (long) m_boundingBox.Scaling.ProductParts();
            }
        }

        public GeometryInstance Surface
        {
            get { return m_surface; }
            set { m_surface = value; }
        }

        public bool Hovered => m_hovered;

        #endregion Properties

        #region Constructors

        protected ObjectRepresentation()
            : base()
        {
        }

        #endregion Constructors

        #region Constructors

        public ObjectRepresentation(long objectId, string name, byte objectType, 
            calnera.objectstore.styles.ObjectStyle style, int z1, int z2, int t1, int t2, bool loadFromPrimary, string[] tags)
            : base(objectId, style, z1, z2, t1, t2, loadFromPrimary, tags)
        {
            this.ObjectType = objectType;

            ObjectName = name;
            // New objects start locally visible, but what is drawn still depends on the filters
            // applied in updateVisibility.
            m_visible = true;
        }

        #endregion Constructors

        #region Public Function

        internal void SetHoverState(bool isHovered, bool triggerRefresh)
        {
            // Returning early when the state is unchanged avoids a needless refresh.
            if (m_hovered == isHovered)
                return;

            m_hovered = isHovered;
            // Callers that change many objects can pass false and refresh later; the new hover
            // state shows only once RefreshVisualization runs.
            if (triggerRefresh)
            {
                RefreshVisualization();
            }
        }

        internal override void RefreshVisualization()
        {
            //refresh style
            Color col = Style != null ? Color.FromArgb(Style.Color.ARGB) : Color.Gray;

            float objOpacity = m_opacity3d_cache;
            float shineThrougness = m_objectVisibility.Base.ObjectShinethrough4d;
            // Without a style the colour falls back to gray and the centroid scaling to 1.
            float centroidScaling = Style != null ? Style.CentroidScaling3D : 1;

            var transMode = m_transparencyMode_cache;
            var visualization = m_visualization3D_cache;

            // Converts 0–255 channels to 0–1 floats, for example R=255 becomes 1.0 and R=128 about
            // 0.502; alpha is dropped because opacity comes from the cached 3D opacity.
            SharpDX.Color3 objCol = new SharpDX.Color3(col.R / 255f, col.G / 255f, col.B / 255f);
            // rbRed marks a selected object that needs emphasis; when only selected objects are
            // shown, selection adds nothing, so the flag stays false.
            bool rbRed = m_selected && m_objectVisibility.Base.SegmentObjectVisibility != calnera.visionui.ObjectVisibility.Selected;

            if (m_boundingBox != null)
            {
                m_boundingBox.SurfaceColor = objCol;
                // A highlighted box is drawn with a thicker line, 3 instead of 2.
                m_boundingBox.LineWidth = rbRed ? 3 : 2;

                // RenderStyle is copied out, changed and assigned back, the same pattern used for
                // every instance here.
                var bbRenderStyle = m_boundingBox.RenderStyle;
                bbRenderStyle.ShineThroughness = shineThrougness;
                m_boundingBox.RenderStyle = bbRenderStyle;
                // Only a highlighted provenance link gets the Hovered stylize on its box; other
                // boxes show selection through line width alone.
                m_boundingBox.StylizeMode = ObjectType == (byte)objectstore.ObjectType.ProvenanceLink && rbRed ? StylizeMode.Hovered : StylizeMode.None;
            }

            if (m_centroid != null)
            {
                m_centroid.SurfaceColor = objCol;
                m_centroid.StylizeMode = (rbRed || Hovered) ? StylizeMode.Hovered : StylizeMode.None;

                var centroidRenderStyle = m_centroid.RenderStyle;
                centroidRenderStyle.ShineThroughness = shineThrougness;
                centroidRenderStyle.Opacity = objOpacity;
                // DepthPrePass is the default; the branches below replace it for glass or partial
                // opacity.
                centroidRenderStyle.RenderMode = GeometryRenderMode.DepthPrePass;
                m_centroid.RenderStyle = centroidRenderStyle;

                // Glass takes precedence over opacity, so a glass object at opacity 0.5 renders as
                // Glass, not Transparent.
                if (transMode == objectstore.styles.TransparencyMode.Glass)
                {
                    var vrr = m_centroid.RenderStyle;
                    vrr.RenderMode = GeometryRenderMode.Glass;
                    vrr.Opacity = objOpacity;
                    vrr.GlassTransparency = GlassFactor;
                    m_centroid.RenderStyle = vrr;
                }
                else if (objOpacity < 1)
                {
                    var vrr = m_centroid.RenderStyle;
                    vrr.RenderMode = GeometryRenderMode.Transparent;
                    m_centroid.RenderStyle = vrr;
                }

                // Sphere and cylinder centroids keep their own shape and are not stretched to the
                // bounding box.
                bool centroidIsShape = (m_centroid.GeometryReference.GeometryType == calnera.eve.Rendering.Geometry.GeometryType.Sphere || m_centroid.GeometryReference.GeometryType == calnera.eve.Rendering.Geometry.GeometryType.Cylinder);
                if (visualization == objectstore.styles.ObjectVisualization.Centriod)
                {
                    // Example: CentroidSize (2,2,2), centroid scaling 1.5 and ZScalingFactor 4
                    // give (3,3,0.75).
                    m_centroid.Scaling = CentroidSize * centroidScaling * new SharpDX.Vector3(1, 1, 1f / ZScalingFactor);
                }
                else if ((visualization == objectstore.styles.ObjectVisualization.Area && m_surface == null)
                    || visualization == objectstore.styles.ObjectVisualization.BoundingBox)
                {
                    if (m_boundingBox != null && !centroidIsShape && (m_boundingBox != null))
                    {
                        // Each axis is clamped to at least 0.001, so a flat box or a zero scaling
                        // factor never yields a zero-sized centroid.
                        var scaling = new SharpDX.Vector3(
                            Math.Max(0.001f, m_boundingBox.Scaling.X * centroidScaling),
                            Math.Max(0.001f, m_boundingBox.Scaling.Y * centroidScaling),
                            Math.Max(0.001f, m_boundingBox.Scaling.Z * centroidScaling));
                        m_centroid.Scaling = scaling;
                    }
                }
            }

            if (m_surface != null)
            {
                // The surface follows the same colour, highlight and opacity rules as the centroid
                // but is never rescaled here.
                m_surface.SurfaceColor = objCol;
                m_surface.StylizeMode = (rbRed || Hovered) ? StylizeMode.Hovered : StylizeMode.None;

                var surfaceRenderStyle = m_surface.RenderStyle;
                surfaceRenderStyle.Opacity = objOpacity;
                surfaceRenderStyle.ShineThroughness = shineThrougness;
                surfaceRenderStyle.RenderMode = GeometryRenderMode.DepthPrePass;
                m_surface.RenderStyle = surfaceRenderStyle;

                if (transMode == objectstore.styles.TransparencyMode.Glass)
                {
                    var srr = m_surface.RenderStyle;
                    srr.RenderMode = GeometryRenderMode.Glass;
                    srr.Opacity = objOpacity;
                    srr.GlassTransparency = GlassFactor;
                    m_surface.RenderStyle = srr;
                }
                else if (objOpacity < 1)
                {
                    var vrr = m_surface.RenderStyle;
                    vrr.RenderMode = GeometryRenderMode.Transparent;
                    m_surface.RenderStyle = vrr;
                }
            }

            // Visibility is recomputed after every style refresh, so callers need not invoke it
            // separately.
            updateVisibility();
        }

        protected virtual void updateVisibility()
        {
            // Tag tests run against a copy built from the shared base visibility settings.
            var filterSettings = new ObjectVisibilitySettings(m_objectVisibility.Base);

            var objTypeVisible = m_objectVisibility.ShowObjectType(ObjectType);
            // Objects from the secondary source pass when no secondary tags are set or when
            // filterSettings.Contains reports a match for the object's tags.
            var tagsVisible = LoadFromPrimary ? TagsVisible(filterSettings) : filterSettings.SecondaryTags == null || filterSettings.SecondaryTags.Length == 0 || filterSettings.Contains(Tags);
            bool currentTimeRange = IsInFrameRange(m_objectVisibility.VisibleFrame);
            // When the object's source limits display to the current Z, the object must also cover
            // the current plane.
            if (LoadFromPrimary)
            {
                if (m_objectVisibility.Base.Primary != null && m_objectVisibility.Base.Primary.CurrentZ)
                    currentTimeRange &= IsInPlaneRange(m_objectVisibility.CurrentPlane);
            }
            else
            {
                if (m_objectVisibility.Base.Secondary != null && m_objectVisibility.Base.Secondary.CurrentZ)
                    currentTimeRange &= IsInPlaneRange(m_objectVisibility.CurrentPlane);
            }

            //local visibility state
            var visible = m_visible && objTypeVisible && tagsVisible && currentTimeRange;

            // None hides everything and Selected keeps only selected objects; any other value
            // leaves the local result unchanged.
            switch (m_objectVisibility.Base.SegmentObjectVisibility)
            {
                case calnera.visionui.ObjectVisibility.None:
                    visible = false;
                    break;

                case calnera.visionui.ObjectVisibility.Selected:
                    visible &= m_selected;
                    break;
            }

            // Temporary objects ignore every filter except the frame and plane range.
            if (Temporary)
            {
                visible = currentTimeRange;
            }

            var visualization3D = m_visualization3D_cache;
            if (m_boundingBox != null)
            {
                bool isVisible = false;
                bool isProvenanceLink = ObjectType == (byte)objectstore.ObjectType.ProvenanceLink;
                // Provenance links keep their box in the SelectedOnly and None modes; an unlisted
                // mode hides the box.
                switch (m_boundingBoxMode_cache)
                {
                    case objectstore.styles.ObjectBoundingBoxMode.All:
                        isVisible = true;
                        break;

                    case objectstore.styles.ObjectBoundingBoxMode.SelectedOnly:
                        isVisible = ((m_selected && m_showSelection) || isProvenanceLink);
                        break;

                    case objectstore.styles.ObjectBoundingBoxMode.None:
                        isVisible = isProvenanceLink;
                        break;

                    default:
                        break;
                }
                m_boundingBox.Visible = visible && isVisible;
            }

            if (m_centroid != null)
            {
                // A sphere centroid, or any centroid without a surface, is shown in every
                // visualization mode.
                bool hasOnlySegmentCentroid = m_surface == null || m_centroid.GeometryReference.GeometryType == calnera.eve.Rendering.Geometry.GeometryType.Sphere;

                bool isVisible = ((visualization3D == objectstore.styles.ObjectVisualization.Centriod ||
                    visualization3D == objectstore.styles.ObjectVisualization.BoundingBox ||
                    visualization3D == objectstore.styles.ObjectVisualization.Area && m_surface == null)
                    || hasOnlySegmentCentroid);

                m_centroid.Visible = visible && isVisible;
            }

            if (m_surface != null)
            {
                // The surface appears only in Area mode.
                m_surface.Visible = visible && visualization3D == objectstore.styles.ObjectVisualization.Area;
            }
        }

        /// <summary>
        /// Unlike updateVisibility, this path ignores the local flag, the type, tag and segment
        /// filters and the plane range. It uses only the frame range, the cached modes and the
        /// caller's per-part flags.
        /// </summary>
        public virtual void SetCustomVisibilityForMode(bool centroidVisible, bool boundingBoxVisible, bool surfaceVisible)
        {
            bool currentTimeRange = IsInFrameRange(m_objectVisibility.VisibleFrame);

            if (m_centroid != null)
            {
                // Reference and bud centroids are drawn in every visualization mode, as is a
                // centroid in Area mode when there is no surface.
                bool drawAlways = ObjectType == (byte)objectstore.ObjectType.Reference || ObjectType == (byte)objectstore.ObjectType.Bud;
                drawAlways |= m_visualization3D_cache == objectstore.styles.ObjectVisualization.Area && m_surface == null; //no surface? alway draw the centroid/bb

                m_centroid.Visible = currentTimeRange && (drawAlways ||
                    m_visualization3D_cache == objectstore.styles.ObjectVisualization.Centriod ||
                    m_visualization3D_cache == objectstore.styles.ObjectVisualization.BoundingBox) && centroidVisible;
            }
            if (m_boundingBox != null)
            {
                bool isProvenanceLink = ObjectType == (byte)objectstore.ObjectType.ProvenanceLink;
                bool isVisible = false;

                // Here SelectedOnly counts the same as None: only the All mode or a provenance
                // link shows the box.
                isVisible = currentTimeRange &&
                            ((m_boundingBoxMode_cache == objectstore.styles.ObjectBoundingBoxMode.All) //draw bb for all objects
                             || isProvenanceLink) //always draw links
                             && boundingBoxVisible;

                m_boundingBox.Visible = isVisible;
            }
            if (m_surface != null)
            {
                m_surface.Visible = currentTimeRange && (m_visualization3D_cache == objectstore.styles.ObjectVisualization.Area) && surfaceVisible;
            }
        }

        /// <summary>
        /// Yields the existing instances in a fixed order: surface, box, centroid.
        /// </summary>
        public override IEnumerable<GeometryInstance> GetGeometies()
        {
            if (m_surface != null)
                yield return m_surface;
            if (m_boundingBox != null)
                yield return m_boundingBox;
            if (m_centroid != null)
                yield return m_centroid;
        }

        internal void UpdateScaling(SharpDX.Vector3 oldPixelSize, SharpDX.Vector3 newPixelSize)
        {
            // The ratio is taken per component, so halving the pixel size (old 1, new 0.5) doubles
            // CentroidSize on that axis; a zero component in newPixelSize gives an infinite or NaN
            // size.
            var ratio = oldPixelSize / newPixelSize;
            CentroidSize = CentroidSize * ratio;
            RefreshVisualization();

            return;
        }

        #endregion Public Function
    }
}
