/*
 * Wraps a 3D track for display, translating between the viewer's track coloring choices and the
 * geometry's color modes. It also pushes style and visibility settings onto the Track3D instance.
 * RefreshVisualization applies color and halo, then visibility. Visibility combines the object's
 * own flag, its type filter, frame and plane limits, and the track visibility mode. Tracks supply
 * no generic geometry instances.
 */
using calnera.eve;
using calnera.objectstore;
using calnera.objectstore.styles;
using calnera.visionui;
using SharpDX;
using System.Collections.Generic;
using System.Linq;
namespace calnera.eveviewer.geometry.Objects.Storage
{
    internal class TrackRepresentation : ObjectRepresentationBase
    {
        public Track3D TrackGeometry { get; set; }

        /// <summary>
        /// Both accessors go through TrackGeometry, so it must be set first. The three known modes
        /// map one-to-one in each direction.
        /// </summary>
        public TrackColor ColorMode
        {
            get
            {
                // Any color mode outside the three cases reads back as TrackBased.
                TrackColor res = TrackColor.TrackBased;

                switch (TrackGeometry.ColorMode)
                {
                    case TrackColorMode.FixedColor:
                        res = TrackColor.TrackBased;
                        break;
                    case TrackColorMode.Classification:
                        res = TrackColor.SegmentBased;
                        break;
                    case TrackColorMode.Cycles:
                        res = TrackColor.TimeBased;
                        break;
                }
                return res;
            }
            set
            {
                // Unknown values fall back to FixedColor.
                TrackColorMode trackColorMode = TrackColorMode.FixedColor;
                switch (value)
                {
                    case TrackColor.TrackBased:
                        trackColorMode = TrackColorMode.FixedColor;
                        break;
                    case TrackColor.SegmentBased:
                        trackColorMode = TrackColorMode.Classification;
                        break;
                    case TrackColor.TimeBased:
                        trackColorMode = TrackColorMode.Cycles;
                        break;
                    default:
                        break;
                }
                TrackGeometry.ColorMode = trackColorMode;
            }
        }

        public List<long> SegmentIds { get; private set; }

        public TrackRepresentation(long trackId, ObjectStyle style, int z1, int z2, int t1, int t2, bool loadFromPrimary, IEnumerable<long> segmentIds, string[] tags) : base(trackId, style, z1, z2, t1, t2, loadFromPrimary, tags)
        {
            Visible = true;
            // The ids are copied, so later changes to the caller's sequence do not affect this
            // track.
            SegmentIds = new List<long>(segmentIds);
        }

        public override IEnumerable<GeometryInstance> GetGeometies()
        {
            return Enumerable.Empty<GeometryInstance>();
        }

        internal override void RefreshVisualization()
        {
            if (TrackGeometry != null)
            {
                // ARGB is split and each channel is scaled to 0..1; for example, red 128 becomes
                // about 0.502.
                var color = System.Drawing.Color.FromArgb(this.Style.Color.ARGB);
                TrackGeometry.BackdropColor = new Vector3(0);
                TrackGeometry.RenderBackdrop = false;
                TrackGeometry.Color = (Color3)new Vector3(color.R / 255f, color.G / 255f, color.B / 255f);
                // In OnSelection mode a track is shown only while selected, so selection adds no
                // halo there. In every other mode a selected track is haloed.
                if (m_selected && this.m_objectVisibility.Base.TrackObjectVisibility != ObjectVisibility.OnSelection)
                {
                    TrackGeometry.RenderHalo = true;
                }
                else
                {
                    TrackGeometry.RenderHalo = false;
                }
            }
            // This runs even without TrackGeometry, in which case updateVisibility does nothing.
            updateVisibility();
        }

        private void updateVisibility()
        {
            if (TrackGeometry != null)
            {
                var base_settings = m_objectVisibility.Base;
                var show_type = m_objectVisibility.ShowObjectType(40);
                var show_z_t = true;
                // Frame and plane limits come from the primary or the secondary settings,
                // depending on where the track was loaded from. If those settings are absent, or a
                // Current flag is off, that limit is not applied.
                if (LoadFromPrimary)
                {
                    if (base_settings.Primary != null)
                    {
                        if (base_settings.Primary.CurrentT)
                            show_z_t &= IsInFrameRange(m_objectVisibility.VisibleFrame);
                        if (base_settings.Primary.CurrentZ)
                            show_z_t &= IsInPlaneRange(m_objectVisibility.CurrentPlane);
                    }
                }
                else
                {
                    if (base_settings.Secondary != null)
                    {
                        if (base_settings.Secondary.CurrentT)
                            show_z_t &= IsInFrameRange(m_objectVisibility.VisibleFrame);
                        if (base_settings.Secondary.CurrentZ)
                            show_z_t &= IsInPlaneRange(m_objectVisibility.CurrentPlane);
                    }
                }
                // Non-short-circuit AND of the object's visibility, the type filter and the
                // frame/plane check.
                var v = m_visible & show_type & show_z_t;

                switch (base_settings.TrackObjectVisibility)
                {
                    case ObjectVisibility.Off:
                        v = false;
                        break;
                    case ObjectVisibility.OnSelection:
                        v &= this.m_selected;
                        break;
                }

                // A temporary track ignores its own visibility flag, the type filter and the
                // visibility mode. Even with mode Off, it is shown while inside the frame and
                // plane limits.
                if (Temporary)
                    v = show_z_t;

                TrackGeometry.Visible = v;
                TrackGeometry.RenderBackdrop = false;
                TrackGeometry.Opacity = this.Style.Opacity3D;
                TrackGeometry.ShineThroughness = base_settings.ObjectShinethrough4d;
            }
        }
    }
}
