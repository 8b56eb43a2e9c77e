/*
 * Lets the user move one channel's rectangle with the mouse in a projected preview, and turns that
 * move into integer per-channel shifts. update reads every channel's shifts and picks the two axes
 * the current projection shows. It then hands ChannelShiftFigure, in data space, the scope, the
 * range, the expand rectangle (union of the shifted copies), the restrict rectangle (their
 * overlap) and the selected channel's rectangle. A drag runs onMouseDown and determineDrag, then
 * adaptShift on each move, which moves the figure's image-space channel rectangle. onMouseUp
 * scales the final pixel offset back to data units and writes it through setValue. ChannelShiftUI
 * drives the tool through setChannel and updateAxis.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;



using projection;
using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.geometry
{
    internal class ChannelShiftTool : DataTransformationConfigurationTool
    {
        /// <summary>
        /// The same object the base class receives from createFigure, kept with its own type so the
        /// tool can set its rectangles.
        /// </summary>
        private ChannelShiftFigure m_shiftFigure;

        /// <summary>
        /// Position of the edited channel, used as the channel argument of
        /// ChannelShiftDescriptor.GetPropertyIndex.
        /// </summary>
        private int m_channel;

        // drag stuff
        private bool m_drag;
        /// <summary>
        /// Channel rectangle in image space at the moment determineDrag last accepted a position;
        /// drag offsets are applied to this snapshot, not to the current rectangle.
        /// </summary>
        private Rectangle m_startBounds;
        /// <summary>
        /// Press position; each move is measured from it as a total offset, not as a step from the
        /// previous move.
        /// </summary>
        private int m_mouseX;
        private int m_mouseY;


        /// <summary>
        /// Recomputes the rectangles for the new channel first, so the invalidated figure repaints
        /// with them.
        /// </summary>
        public void setChannel(int channel)
        {
            m_channel = channel;

            update();

            if (m_shiftFigure != null)
            {
                m_shiftFigure.Invalidate();
                m_shiftFigure.update();
            }
        }


        protected override DataTransformationConfigurationFigure createFigure()
        {
            m_shiftFigure = new ChannelShiftFigure();
            return m_shiftFigure;
        }

        public override void update()
        {
            base.update();

            // Does nothing unless a figure, a preview range with an image, and properties all
            // exist, the channel index fits, and the property count matches what
            // ChannelShiftDescriptor expects for this many channels, so every getValue below reads
            // an existing slot.
            if (m_shiftFigure != null &&
                m_previewRange != null && m_properties != null &&
                m_previewRange.OriginalRange != null &&
                m_previewRange.OriginalRange.Image != null &&
                m_previewRange.OriginalRange.Channels.Count > m_channel &&
                ChannelShiftDescriptor.GetPropertyNumber(m_previewRange.OriginalRange.Channels.Count) == m_properties.Length)
            {
                // Minimum and maximum shift per axis over all channels; starting from the opposite
                // extremes lets the first channel set both.
                int minSx = Int32.MaxValue;
                int maxSx = Int32.MinValue;
                int minSy = Int32.MaxValue;
                int maxSy = Int32.MinValue;
                int minSz = Int32.MaxValue;
                int maxSz = Int32.MinValue;
                for (int c = 0; c < m_previewRange.OriginalRange.Channels.Count; c++)
                {
                    int sx = getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(c, 0));
                    int sy = getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(c, 1));
                    int sz = getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(c, 2));
                    minSx = Math.Min(minSx, sx);
                    maxSx = Math.Max(maxSx, sx);
                    minSy = Math.Min(minSy, sy);
                    maxSy = Math.Max(maxSy, sy);
                    minSz = Math.Min(minSz, sz);
                    maxSz = Math.Max(maxSz, sz);
                }

                // Each rectangle's horizontal and vertical axes depend on the projection: along X
                // the view shows data Y against planes, along Y it shows data X against planes,
                // and along Z it shows X against Y.
                Rectangle scopeBoundsInDataSpace = m_previewRange.OriginalRange.Image.Bounds.Bounds2D;
                Rectangle rangeBoundsInDataSpace = m_previewRange.OriginalRange.Bounds;
                Rectangle restrictBoundsInDataSpace = m_previewRange.OriginalRange.Bounds;
                Rectangle expandBoundsInDataSpace = m_previewRange.OriginalRange.Bounds;
                Rectangle channelBoundsInDataSpace = m_previewRange.OriginalRange.Bounds;
                switch (m_previewRange.ProjectionAxis)
                {
                    case ProjectionAxis.XAxis:
                        // Scope becomes the image's Y extent across and planes 0 to SizeZ down.
                        scopeBoundsInDataSpace = new Rectangle(scopeBoundsInDataSpace.Top, 0,
                            scopeBoundsInDataSpace.Height, m_previewRange.OriginalRange.Image.Bounds.SizeZ);
                        // The plane span is inclusive: planes 3 to 7 give Top 3 and Height 5.
                        rangeBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Top,
                            m_previewRange.OriginalRange.Planes.Min(),
                            rangeBoundsInDataSpace.Height,
                            m_previewRange.OriginalRange.Planes.Max() - m_previewRange.OriginalRange.Planes.Min() + 1);
                        // Expand covers every channel's shifted copy of the range. With Y shifts
                        // of 0, 3 and -2 and a range at Left 10, Width 100, the result is Left 8,
                        // Width 105, covering 8 to 113.
                        expandBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + minSy,
                            rangeBoundsInDataSpace.Top + minSz,
                            rangeBoundsInDataSpace.Width + maxSy - minSy,
                            rangeBoundsInDataSpace.Height + maxSz - minSz);
                        // Restrict is the overlap of all shifted copies. With the same numbers it
                        // is Left 13, Width 95, covering 13 to 108; it becomes empty or negative
                        // once the spread of shifts exceeds the range size.
                        restrictBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + maxSy,
                            rangeBoundsInDataSpace.Top + maxSz,
                            rangeBoundsInDataSpace.Width + minSy - maxSy,
                            rangeBoundsInDataSpace.Height + minSz - maxSz);
                        // The selected channel's copy is the range moved by its own Y and plane
                        // shifts (axes 1 and 2); its size does not change.
                        channelBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 1)),
                            rangeBoundsInDataSpace.Top + getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 2)),
                            rangeBoundsInDataSpace.Width, rangeBoundsInDataSpace.Height);
                        break;
                    case ProjectionAxis.YAxis:
                        scopeBoundsInDataSpace = new Rectangle(scopeBoundsInDataSpace.Left, 0,
                            scopeBoundsInDataSpace.Width, m_previewRange.OriginalRange.Image.Bounds.SizeZ);
                        rangeBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left,
                            m_previewRange.OriginalRange.Planes.Min(),
                            rangeBoundsInDataSpace.Width,
                            m_previewRange.OriginalRange.Planes.Max() - m_previewRange.OriginalRange.Planes.Min() + 1);
                        expandBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + minSx,
                            rangeBoundsInDataSpace.Top + minSz,
                            rangeBoundsInDataSpace.Width + maxSx - minSx,
                            rangeBoundsInDataSpace.Height + maxSz - minSz);
                        restrictBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + maxSx,
                            rangeBoundsInDataSpace.Top + maxSz,
                            rangeBoundsInDataSpace.Width + minSx - maxSx,
                            rangeBoundsInDataSpace.Height + minSz - maxSz);
                        // In this view the channel rectangle uses the X and plane shifts (axes 0
                        // and 2).
                        channelBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 0)),
                            rangeBoundsInDataSpace.Top + getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 2)),
                            rangeBoundsInDataSpace.Width, rangeBoundsInDataSpace.Height);
                        break;
                    case ProjectionAxis.ZAxis:
                        // Along Z, scope and range keep their 2D bounds, and only the X and Y
                        // shifts apply.
                        expandBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + minSx,
                            rangeBoundsInDataSpace.Top + minSy,
                            rangeBoundsInDataSpace.Width + maxSx - minSx,
                            rangeBoundsInDataSpace.Height + maxSy - minSy);
                        restrictBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + maxSx,
                            rangeBoundsInDataSpace.Top + maxSy,
                            rangeBoundsInDataSpace.Width + minSx - maxSx,
                            rangeBoundsInDataSpace.Height + minSy - maxSy);
                        channelBoundsInDataSpace = new Rectangle(rangeBoundsInDataSpace.Left + getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 0)),
                            rangeBoundsInDataSpace.Top + getValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 1)),
                            rangeBoundsInDataSpace.Width, rangeBoundsInDataSpace.Height);
                        break;
                }

                // In a projection along X or Y the vertical axis is planes, so the figure's
                // vertical offset follows the top plane, minus one, of the region the cropping
                // mode keeps. That is the expand top for EXPAND, the restrict top for
                // INTERSECTION, and the range's first plane for MAINTAIN; any other case gets no
                // offset.
                if (m_showProjection && m_previewRange.ProjectionAxis != ProjectionAxis.ZAxis)
                {
                    // Property 0 holds the cropping mode, and ChannelShiftUI writes it at the same
                    // index.
                    ShiftBoundaryHandling boundaryHandling = getValue<ShiftBoundaryHandling>(0);
                    switch(boundaryHandling)
                    {
                        case ShiftBoundaryHandling.EXPAND:
                            m_figure.OffsetY = expandBoundsInDataSpace.Top - 1;
                            break;
                        case ShiftBoundaryHandling.INTERSECTION:
                            m_figure.OffsetY = restrictBoundsInDataSpace.Top - 1;
                            break;
                        case ShiftBoundaryHandling.MAINTAIN:
                            m_figure.OffsetY = m_previewRange.OriginalRange.Planes.First - 1;
                            break;
                    }
                }
                else
                {
                    m_figure.OffsetY = 0;
                }

                // Only the ExpandBoundsInDataSpace assignment also resizes the figure here; the
                // other rectangles take effect at the next paint.
                m_shiftFigure.ScopeBoundsInDataSpace = scopeBoundsInDataSpace;
                m_shiftFigure.ExpandBoundsInDataSpace = expandBoundsInDataSpace;
                m_shiftFigure.RangeBoundsInDataSpace = rangeBoundsInDataSpace;
                m_shiftFigure.RestrictBoundsInDataSpace = restrictBoundsInDataSpace;
                m_shiftFigure.ChannelBoundsInDataSpace = channelBoundsInDataSpace;
            }
        }

        /// <summary>
        /// Called by the UI after a shift along an axis changes. A projection along an axis hides
        /// shifts along that same axis, as update's mapping shows, so the view switches: from an X
        /// or Y projection to Z, and from a Z projection to Y. In every other case nothing happens.
        /// </summary>
        public void updateAxis(Axis axis)
        {
            if (m_previewRange == null) return;

            switch(axis)
            {
                case Axis.XAxis:
                    if (m_previewRange.ProjectionAxis == ProjectionAxis.XAxis)
                    {
                        requestProjectionAxisChange(ProjectionAxis.ZAxis);
                        return;
                    }
                    break;
                case Axis.YAxis:
                    if (m_previewRange.ProjectionAxis == ProjectionAxis.YAxis)
                    {
                        requestProjectionAxisChange(ProjectionAxis.ZAxis);
                        return;
                    }
                    break;
                case Axis.ZAxis:
                    if (m_previewRange.ProjectionAxis == ProjectionAxis.ZAxis)
                    {
                        requestProjectionAxisChange(ProjectionAxis.YAxis);
                        return;
                    }
                    break;
            }
        }

        /// <summary>
        /// Leaves the figure offset alone, because update sets OffsetY itself from the cropping
        /// mode.
        /// </summary>
        protected override void updateFigureOffset()
        {
            // don't remove me
        }

        /// <summary>
        /// Every mouse handler ignores the right button. A press decides whether this gesture drags
        /// the channel rectangle.
        /// </summary>
        public override void onMouseDown(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_shiftFigure == null) return;
            if (args.Button == MouseButtons.Right) return;

            m_drag = determineDrag(args.X, args.Y);
            m_mouseX = args.X;
            m_mouseY = args.Y;
        }

        public override void onMouseMove(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_shiftFigure == null) return;
            if (args.Button == MouseButtons.Right) return;

            // Without a drag, moving only updates the hover cursor through determineDrag.
            if (m_drag)
            {
                // Passes the total movement since the press; adaptShift applies it to the
                // rectangle captured at press time.
                adaptShift(args.X - m_mouseX, args.Y - m_mouseY);
            }
            else determineDrag(args.X, args.Y);
        }

        public override void onMouseUp(object sender, MouseEventArgs args)
        {
            if (m_canvas == null || m_shiftFigure == null) return;
            if (args.Button == MouseButtons.Right) return;

            // The release applies the final position and only then writes the shift into the
            // properties, so the values change once per drag rather than on every move.
            if (m_drag)
            {
                m_canvas.Cursor = DataTransformationConfigurationTool.DefaultCursor;
                m_drag = false;

                adaptShift(args.X - m_mouseX, args.Y - m_mouseY);

                performShift();
            }
        }

        public override void onMouseClick(object sender, MouseEventArgs args)
        {
            
        }


        // HELPERS

        private bool determineDrag(int x, int y)
        {
            // A position counts as a hit inside an exclusive 10-pixel margin around the channel
            // rectangle: for Left 50 and Right 150, x runs from 41 to 159. A hit also snapshots
            // the rectangle as the drag start, including hits found while only hovering.
            Rectangle bounds = m_shiftFigure.ChannelBoundsInImageSpace;
            if (x > bounds.Left - 10 && x < bounds.Right + 10 &&
                y > bounds.Top - 10 && y < bounds.Bottom + 10)
            {
                m_canvas.Cursor = Cursors.SizeAll;
                m_startBounds = m_shiftFigure.ChannelBoundsInImageSpace;
                return true;
            }
            else
            {
                m_canvas.Cursor = DataTransformationConfigurationTool.DefaultCursor;

                return false;
            }
        }

        private void adaptShift(int x, int y)
        {
            // Clamps the moved rectangle's left edge between scope Left minus Width and scope
            // Right, and its top edge the same way; with scope Left 0 and Width 200, the left edge
            // stays between -200 and 200. The size never changes.
            Rectangle canvasBounds = m_shiftFigure.ScopeBoundsInImageSpace;
            Rectangle rubberBounds = m_startBounds;
            // Assigning through the property converts the rectangle to data space and widens the
            // figure's bounds.
            m_shiftFigure.ChannelBoundsInImageSpace =
                new Rectangle(
                    Math.Max(canvasBounds.Left - canvasBounds.Width,
                    Math.Min(canvasBounds.Right,
                    rubberBounds.Left + x)),
                    Math.Max(canvasBounds.Top - canvasBounds.Height,
                    Math.Min(canvasBounds.Bottom,
                    rubberBounds.Top + y)),
                    rubberBounds.Width, rubberBounds.Height);
            m_shiftFigure.Invalidate();
            m_shiftFigure.update();
        }

        private void performShift()
        {
            // Both checks come before informComplexUpdateStart, so an early return never leaves a
            // start without its finish.
            if (m_previewRange == null)
            {
                return;
            }
            if (m_properties == null)
            {
                return;
            }
            informComplexUpdateStart();

            Rectangle scopeBoundsInDataSpace = m_shiftFigure.ScopeBoundsInDataSpace;
            Rectangle scopeBoundsInImageSpace = m_shiftFigure.ScopeBoundsInImageSpace;
            Rectangle rangeBoundsInImageSpace = m_shiftFigure.RangeBoundsInImageSpace;
            Rectangle channelBoundsInImageSpace = m_shiftFigure.ChannelBoundsInImageSpace;

            // scaling
            double sx = ((double)scopeBoundsInDataSpace.Width) / ((double)scopeBoundsInImageSpace.Width);
            // Data units per image pixel, taken from the scope: a scope 512 units wide drawn 256
            // pixels wide gives 2.
            double sy = ((double)scopeBoundsInDataSpace.Height) / ((double)scopeBoundsInImageSpace.Height);
            // The shift is the channel's pixel offset from the unshifted range, scaled and
            // floored. With a scale of 2, an offset of 20 pixels gives 40, and -0.75 pixels gives
            // -1.5, floored to -2.
            int channelV = (int)Math.Floor(sx * (channelBoundsInImageSpace.Left - rangeBoundsInImageSpace.Left));
            int channelH = (int)Math.Floor(sy * (channelBoundsInImageSpace.Top - rangeBoundsInImageSpace.Top));
            // Writes the two axes visible in this projection, the same pairing update uses to
            // place the channel rectangle.
            switch (m_previewRange.ProjectionAxis)
            {
                case ProjectionAxis.XAxis:
                    setValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 1), channelV);
                    setValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 2), channelH);
                    break;
                case ProjectionAxis.YAxis:
                    setValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 0), channelV);
                    setValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 2), channelH);
                    break;
                case ProjectionAxis.ZAxis:
                    setValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 0), channelV);
                    setValue<int>(ChannelShiftDescriptor.GetPropertyIndex(m_channel, 1), channelH);
                    break;
            }

            informComplexUpdateFinish();
        }
    }
}
