/*
 * Scales each plane of a contiguous plane stack about the point Center, with the zoom running
 * linearly from Zoom1 on the first plane to Zoom2 on the last. Source validation requires more
 * than one plane and no gaps, and parameter validation requires a non-empty front or back plane.
 * initializeTransformation stores the first plane and the plane count, which copyRegion later
 * reads, so it has to run before any tile is copied. createFullScopeDescription sizes the output
 * with the larger zoom, and inverseTransform maps a target box back to the source using both
 * zooms.
 */
using System;
using System.Linq;
using System.Text;
using imagecore.interop;
using calnera.browser;
using calnera.ImageAbstraction;
using System.Drawing;
using calnera.geometry.transformation;
// using calnera.Shared.math; (not in this code base; nothing of it is used here)
// using calnera.geometry.distance; (not in this code base; nothing of it is used here)
// using calnera.ObjectStore; (not in this code base; nothing of it is used here)
using calnera.objectstore.math;
// using calnera.gui.propertybrowser; (not in this code base; nothing of it is used here)
// using calnera.objectstore.property.filter; (not in this code base; nothing of it is used here)
using calnera.data.transformation.control.interaction;
using calnera.data.transformation.general;

namespace calnera.data.transformation.geometry
{
    class PerspectiveTransformation : TiledDataTransformation
    {
        public PerspectiveTransformation()
        {
            Description = "Projecting Data";
        }

        /// <summary>
        /// The values the settings control edits, numbered as the descriptor's property indices
        /// (FRONTPLANE, BACKPLANE, CENTERX, CENTERY).
        /// </summary>
        public enum ValueType
        {
            FRONT_PLANE_SCALING = PerspectiveTransformationDescriptor.FRONTPLANE,
            BACK_PLANE_SCALING = PerspectiveTransformationDescriptor.BACKPLANE,
            CENTER_X = PerspectiveTransformationDescriptor.CENTERX,
            CENTER_Y = PerspectiveTransformationDescriptor.CENTERY
        }

        /// <summary>
        /// Zoom factor of the first plane in the range. Zoom2 below is the factor of the last
        /// plane.
        /// </summary>
        public double Zoom1
        {
            get; set;
        }

        public double Zoom2
        {
            get; set;
        }

        /// <summary>
        /// Fixed point of the scaling in source pixel coordinates. transformX and transformY
        /// multiply it by ScaleX and ScaleY, but createFullScopeDescription uses it unscaled.
        /// </summary>
        public calnera.objectstore.math.Point2D Center
        {
            get; set;
        }

        #region Comparison with DataTransformation

        /// <summary>
        /// Uses exact double comparison, so zooms of 1.0 and 1.0000001 count as different
        /// transformations.
        /// </summary>
        public override bool equalsTransformation(DataTransformation transformation)
        {
            if (transformation == null)
            {
                return false;
            }

            if (!(transformation is PerspectiveTransformation))
            {
                return false;
            }

            PerspectiveTransformation theOther = (PerspectiveTransformation)transformation;

            if (theOther.Zoom1 != Zoom1)
            {
                return false;
            }
            if (theOther.Zoom2 != Zoom2)
            {
                return false;
            }
            if (Center.X != theOther.Center.X)
            {
                return false;
            }
            if (Center.Y != theOther.Center.Y)
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// The base result is kept, but both checks below return false before it is used. The base
        /// messages stay in error either way.
        /// </summary>
        public override bool validateSources(StringBuilder error)
        {
            bool baseCheck = base.validateSources(error);

            // One plane would make m_planeCount - 1 zero, and copyRegion divides by that value
            // when it interpolates the zoom.
            if (m_sourceRange.Planes.Count() == 1)
            {
                error.AppendLine("This transformation needs more than a single plane.");
                return false;
            }

            bool continuousRange = true;
            // Starting one below First lets the first plane pass. With planes 3,4,5 the loop
            // completes; with 3,5 it stops at 5, because 3 + 1 != 5.
            int lastPlane = m_sourceRange.Planes.First - 1;
            foreach (int plane in m_sourceRange.Planes)
            {
                if (lastPlane + 1 != plane)
                {
                    continuousRange = false;
                    break;
                }
                lastPlane = plane;
            }

            if (!continuousRange)
            {
                error.AppendLine("This transformation only supports a plane range in the form \"min - max\".");
                return false;
            }

            return baseCheck;
        }

        public override bool validateParameters(StringBuilder error)
        {
            // Each side is rounded before multiplying. For example, width 100, height 50 and zoom
            // 0.004 give round(0.4) = 0, so the area is 0. Only one of the two planes needs a
            // non-zero area.
            int faceArea = (int)(Math.Round(m_sourceRange.Bounds.Width * Zoom1) * Math.Round(m_sourceRange.Bounds.Height * Zoom1));
            int backArea = (int)(Math.Round(m_sourceRange.Bounds.Width * Zoom2) * Math.Round(m_sourceRange.Bounds.Height * Zoom2));
            if (faceArea == 0 && backArea == 0)
            {
                error.AppendLine("At least the front or the back plane has to have an area larger than 0.");
                return false;
            }
            return true;
        }

        public override void fillAuditTrailEntry(AuditTrailEntry entry)
        {
            entry.AddProperty("Center position", string.Format("x:{0}, y:{1}", Center.X, Center.Y));
            entry.AddProperty("Zoom front plane", Zoom1.ToString());
            entry.AddProperty("Zoom back plane", Zoom2.ToString());
        }

        int m_planeOffset;
        int m_planeCount;

        internal override void initializeTransformation()
        {
            m_planeOffset = m_sourceRange.Planes.First;
            m_planeCount = m_sourceRange.Planes.Count();
        }

        internal override ScopeDescription createFullScopeDescription()
        {
            int left = m_sourceRange.Bounds.Left;
            int top = m_sourceRange.Bounds.Top;
            int front = m_sourceRange.Planes.Min();
            int right = m_sourceRange.Bounds.Right;
            int bottom = m_sourceRange.Bounds.Bottom;
            // Back is exclusive. Planes 2..5 give front 2, back 6 and fullPlanes 4.
            int back = m_sourceRange.Planes.Max() + 1;

            // The larger zoom yields the larger output rectangle. Each edge is pushed away from
            // Center by that factor, and Floor/Ceiling keep fractional edges inside. For example,
            // Center.X 50, left 0, right 100 and zoom 2 give left -50, right 150 and width 200.
            double zoom = Math.Max(Zoom1, Zoom2);
            left = (int)Math.Floor(Center.X - ((Center.X - left) * zoom));
            right = (int)Math.Ceiling(Center.X + ((right - Center.X) * zoom));
            top = (int)Math.Floor(Center.Y - ((Center.Y - top) * zoom));
            bottom = (int)Math.Ceiling(Center.Y + ((bottom - Center.Y) * zoom));

            Rectangle fullRect = new Rectangle(left, top, right - left, bottom - top);
            int fullPlanes = back - front;
            return new ScopeDescription("temporary", m_sourceRange.Channels.Count, m_sourceRange.Image.PixelType, m_sourceRange.Frames.Count, fullPlanes, fullRect)
            {
                PixelSize = m_sourceRange.Image.PixelSize
            };
        }

        internal override void restrictTransformationRange()
        {
            DataTransformationRange newRange = m_sourceRange.clone();
            // Keeps the bounds and narrows planes, channels and frames to those named in
            // m_resultSubSet.
            newRange.Planes = DataTransformationBase.ExtractRange(m_sourceRange.Planes, m_resultSubSet.Planes);
            newRange.Channels = DataTransformationBase.ExtractRange(m_sourceRange.Channels, m_resultSubSet.Channels);
            newRange.Frames = DataTransformationBase.ExtractRange(m_sourceRange.Frames, m_resultSubSet.Frames);
            setTransformationRange(newRange);
        }

        internal override BoxInt inverseTransform(BoxInt volume)
        {
            // Z bounds are copied unchanged; only X and Y are mapped back.
            BoxInt sourceRange = new BoxInt(volume.Lower.X, volume.Lower.Y, volume.Lower.Z, volume.Upper.X, volume.Upper.Y, volume.Upper.Z);
            Rectangle r = new Rectangle(sourceRange.Lower.X, sourceRange.Lower.Y, sourceRange.Width, sourceRange.Height);

            // Every plane uses a zoom between Zoom1 and Zoom2. Each mapped edge moves
            // monotonically with 1/zoom, so the union of the two extreme rectangles covers every
            // plane.
            Rectangle r1 = transformBounds(r, 1 / Zoom1);
            Rectangle r2 = transformBounds(r, 1 / Zoom2);

            sourceRange.Lower.X = Math.Min(r1.Left, r2.Left);
            sourceRange.Lower.Y = Math.Min(r1.Top, r2.Top);
            sourceRange.Upper.X = Math.Max(r1.Right, r2.Right);
            sourceRange.Upper.Y = Math.Max(r1.Bottom, r2.Bottom);

            return sourceRange;
        }

        /// <summary>
        /// Moves coord along its offset from center by the factor zoom. For example, coord 30,
        /// center 50 and zoom 2 give 10. Zoom 1 leaves coord unchanged.
        /// </summary>
        internal double transform(double coord, double center, double zoom)
        {
            double d = coord - center;
            return center + (d * zoom);
        }

        internal double transformX(double targetX, double zoom)
        {
            return this.transform(targetX, Center.X * ScaleX, zoom);
        }

        internal double transformY(double targetY, double zoom)
        {
            return this.transform(targetY, Center.Y * ScaleY, zoom);
        }

        internal Rectangle transformBounds(Rectangle targetBounds, double zoom)
        {
            double left = transformX(targetBounds.Left, zoom);
            double right = transformX(targetBounds.Right, zoom);
            double top = transformY(targetBounds.Top, zoom);
            double bottom = transformY(targetBounds.Bottom, zoom);

            // The int casts truncate toward zero, so an edge at -0.5 becomes 0 rather than -1.
            return new Rectangle((int)left, (int)top, (int)(right - left), (int)(bottom - top));
        }

        #region Compile transformed data

        protected override void copyRegion(IProgressMonitor monitor, Rectangle targetBounds, int targetFrame, int targetPlane, int targetChannel)
        {
            // Target indices are mapped to source indices through m_input. The buffer holds
            // exactly one target tile.
            int sourceFrame = m_input.Frames[targetFrame];
            int sourcePlane = m_input.Planes[targetPlane];
            int sourceChannel = m_input.Channels[targetChannel];

            var array = m_sourceRange.Image.PixelType.Info().CreateArray(targetBounds.Width * targetBounds.Height);

            // The fraction is divided by the plane count minus one, so the last plane reaches
            // Zoom2; with 4 planes from offset 0, plane 3 uses the whole way.
            double planeZoom = Zoom1 + (Zoom2 - Zoom1) * ((sourcePlane - m_planeOffset) / (double)(m_planeCount - 1));

            // Applies the inverse of this plane's zoom. For example, planeZoom 2, a scaled center
            // of 50 and target edges 10 and 90 give source edges 30 and 70, width 40.
            var sourceRectangle = transformBounds(targetBounds, 1 / planeZoom);
            var scopeRect = m_input.ZoomedScopeBounds;

            // The ratio of target size to source size, 80 / 40 = 2 in the example above. Both
            // rectangles are passed through RectUtil.Zoom with the same factors, so they stay in
            // one coordinate frame.
            double zoomX = (double)targetBounds.Width / sourceRectangle.Width;
            double zoomY = (double)targetBounds.Height / sourceRectangle.Height;
            calnera.browser.RectUtil.Zoom(ref sourceRectangle, zoomX, zoomY);
            calnera.browser.RectUtil.Zoom(ref scopeRect, zoomX, zoomY);

            // Forces the read region to exactly the target width and height, so it matches the
            // buffer of Width * Height elements.
            calnera.browser.RectUtil.SetRight(ref sourceRectangle, sourceRectangle.Left + targetBounds.Width);
            calnera.browser.RectUtil.SetBottom(ref sourceRectangle, sourceRectangle.Top + targetBounds.Height);

            // Keeps the scope rectangle at least one pixel wide and tall, even when the zoomed
            // scope collapses.
            calnera.browser.RectUtil.SetRight(ref scopeRect, Math.Max(scopeRect.Left + 1, scopeRect.Right));
            calnera.browser.RectUtil.SetBottom(ref scopeRect, Math.Max(scopeRect.Top + 1, scopeRect.Bottom));

            // The pixels are read with nearest-neighbour interpolation and then written unchanged
            // into the target tile on the output.
            m_input.ReadChannelData(scopeRect, sourceRectangle, array, sourcePlane, sourceFrame, sourceChannel, Interpolation.NearestNeighbor);

            m_output.WriteChannelData(array, targetBounds, targetPlane, targetFrame, targetChannel);
        }

        #endregion
    }
}
