/*
 * Draws one track as a figure made of sections of spots held as before and after arrays, plus a
 * set of loose spots, shown as outlined lines, circles, rectangles and an optional arrow.
 * Transform has to run before drawing: it maps every section and spot to screen coordinates, takes
 * the arrow's start and end from the earliest and latest spots, and sets ObjectBounds. The colour
 * mode, set through ForegroundColor, SetSpotColors or SetTimeBased, decides which spot colour
 * selector fillShape and outlineShape build on each call. Plain track colouring with no
 * translucent spot goes through outlineSolidShape instead. GetOutlinePath turns the same geometry
 * into a widened hit area that Contains tests against.
 */
using calnera.objectstore.styles;
using calnera.visionui;
// using calnera.visionui.styles.hoods; (not in this code base; nothing of it is used here)
// using calnera.visionui.styles.image; (not in this code base; nothing of it is used here)
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstore.figures
{
    /// <summary>
    /// A figure for one track id, passed to the base constructor, with its sections and loose spots
    /// kept by reference; Transform changes their screen positions in place.
    /// </summary>
    class TrackObjectFigure : DrawingObjectFigure
    {
        /// <summary>
        /// The before sections are drawn undimmed, while the after sections follow DimFuture; both
        /// are lists of spots joined into paths.
        /// </summary>
        TrackObjectSection[] m_before;
        TrackObjectSection[] m_after;
        /// <summary>
        /// Loose spots are drawn as rectangles rather than circles and are never dimmed.
        /// </summary>
        TrackSpot[] m_spots;

        /// <summary>
        /// The arrow's start and end in screen space, cleared and recomputed by each Transform;
        /// fillShape draws nothing while either is null.
        /// </summary>
        PointF? m_firstPoint;
        PointF? m_lastPoint;

        /// <summary>
        /// True when at least one spot anywhere in the figure has Alpha below 1.0; outlineShape
        /// then keeps the per-spot selector path even in track-based colouring.
        /// </summary>
        Boolean m_containsSpotBasedAlpha;
        /// <summary>
        /// Colour mode checked by both drawing methods; any value other than SegmentBased or
        /// TimeBased falls to track-based colouring.
        /// </summary>
        TrackColor m_trackColorMode;
        /// <summary>
        /// Spot id to colour map used only in segment-based mode; it is set together with that mode
        /// in SetSpotColors.
        /// </summary>
        private IDictionary<Int64, StyleColor> m_spotColorMap;
        public Boolean m_showTrackVector;

        /// <summary>
        /// Keeps red, green and blue but forces alpha to 255, so the arrow is filled fully opaque
        /// whatever alpha the selector returns.
        /// </summary>
        private static Color GetOpaqueColor(Color color)
        {
            return Color.FromArgb(color.R, color.G, color.B);
        }
        /// <summary>
        /// Dimming of the after sections is on by default.
        /// </summary>
        public Boolean m_dimFuture = true;

        public TrackObjectFigure(Int64 trackId, TrackObjectSection[] before, TrackObjectSection[] after, TrackSpot[] spots) : base(trackId)
        {
            m_before = before;
            m_after = after;
            m_spots = spots;

            // Scans the before sections, the after sections and the loose spots once at
            // construction; later changes to a spot's Alpha do not update this flag.
            m_containsSpotBasedAlpha = before.Any(section => section.Spots.Any((spot) => { return spot.Alpha < 1.0; })) ||
                after.Any(section => section.Spots.Any((spot) => { return spot.Alpha < 1.0; })) ||
                spots.Any((spot) => { return spot.Alpha < 1.0; });
        }

        public Boolean ShowTrackGeometry { get; set; }
        public Boolean ShowTrackSpots { get; set; }

        /// <summary>
        /// Setting this also sets the inherited Fill flag to the same value, so the arrow flag and
        /// Fill always change together.
        /// </summary>
        public Boolean ShowTrackVector
        {
            get => m_showTrackVector;
            set { m_showTrackVector = value; Fill = m_showTrackVector; }
        }

        public Boolean DimFuture { get => m_dimFuture; set => m_dimFuture = value; }
        public TrackWidth TrackWidth { get; set; }

        /// <summary>
        /// Assigning a colour also switches the figure to track-based colouring, which drops any
        /// segment or time mode set earlier.
        /// </summary>
        public override Color ForegroundColor
        {
            get => base.ForegroundColor;
            set { base.ForegroundColor = value; m_trackColorMode = TrackColor.TrackBased; }
        }

        /// <summary>
        /// A null map does not clear segment mode directly; assigning Gray through the
        /// ForegroundColor setter is what switches the mode back to track-based.
        /// </summary>
        public void SetSpotColors(IDictionary<Int64, StyleColor> spotColors)
        {
            if (spotColors is null)
            {
                ForegroundColor = Color.Gray;
                return;
            }

            // The mode is set together with a non-null map, so segment-based drawing normally has
            // a map to use.
            m_trackColorMode = TrackColor.SegmentBased;
            m_spotColorMap = spotColors;
        }

        public void SetTimeBased()
        {
            m_trackColorMode = TrackColor.TimeBased;
        }

        /// <summary>
        /// Returns the distinct ObjectIds of spots in the before and after sections only, not the
        /// loose spots, in no defined order because they come from a HashSet.
        /// </summary>
        public Int64[] GetSpotIds()
        {
            var result = new HashSet<Int64>();
            // Duplicate ids across sections collapse into one entry.
            if (m_before != null) foreach (var section in m_before) foreach (var spot in section.Spots) result.Add(spot.ObjectId);
            if (m_after != null) foreach (var section in m_after) foreach (var spot in section.Spots) result.Add(spot.ObjectId);

            return result.ToArray();
        }

        /// <summary>
        /// Maps all geometry to screen space and rebuilds the arrow end points and the figure's
        /// bounds; callers must run it again after any view change before drawing or hit testing.
        /// </summary>
        public override void Transform(Transform transform)
        {
            // Clearing first means a failure below leaves the arrow points null, so fillShape
            // skips the arrow.
            m_firstPoint = null;
            m_lastPoint = null;

            var bounds = new List<Rectangle>();

            if (m_before != null)
            {
                foreach (var section in m_before)
                {
                    section.Transform(transform);
                    bounds.Add(section.Bounds);
                }
            }

            // Loose spots are transformed between the two section lists; their order only affects
            // the order of collected bounds.
            if (m_spots != null)
            {
                foreach (var spot in m_spots)
                {
                    spot.Transform(transform);
                    // A spot adds a zero-size rectangle, which the Width and Height filter below
                    // drops, so loose spots reach the bounds only through the arrow end points.
                    bounds.Add(new Rectangle(spot.XOnScreen, spot.YOnScreen, 0, 0));
                }
            }

            if (m_after != null)
            {
                foreach (var section in m_after)
                {
                    section.Transform(transform);
                    bounds.Add(section.Bounds);
                }
            }

            // The start point comes from the first non-empty source in the order before sections,
            // loose spots, after sections. For example, with before sections present, loose spots
            // are ignored here.
            if (m_before != null && m_before.Length > 0) m_firstPoint = GetMinPoint(m_before.SelectMany(section => section.Spots));
            else if (m_spots != null && m_spots.Length > 0) m_firstPoint = GetMinPoint(m_spots);
            else m_firstPoint = GetMinPoint(m_after.SelectMany(section => section.Spots));

            // The end point is chosen in the opposite order, after sections first, so the arrow
            // runs from the earliest available data to the latest.
            if (m_after != null && m_after.Length > 0) m_lastPoint = GetMaxPoint(m_after.SelectMany(section => section.Spots));
            else if (m_spots != null && m_spots.Length > 0) m_lastPoint = GetMaxPoint(m_spots);
            else m_lastPoint = GetMaxPoint(m_before.SelectMany(section => section.Spots));

            // Bounds start as 1 by 1 boxes at both end points, with coordinates truncated to
            // integers, so a straight track still gets a non-empty area.
            var totalBounds = new Rectangle((Int32)m_firstPoint.Value.X, (Int32)m_firstPoint.Value.Y, 1, 1);
            totalBounds = Rectangle.Union(totalBounds, new Rectangle((Int32)m_lastPoint.Value.X, (Int32)m_lastPoint.Value.Y, 1, 1));

            // Sections whose bounds are zero wide or zero high, such as a perfectly horizontal or
            // vertical run, are left out; their extent is covered only by the end points.
            foreach (var bound in bounds.Where(b => b.Width > 0 && b.Height > 0))
            {
                totalBounds = Rectangle.Union(totalBounds, bound);
            }

            ObjectBounds = totalBounds;
        }

        /// <summary>
        /// Finds the smallest NormalizedFrame and averages the screen positions of every spot at
        /// that frame. For example, spots at (10,20) and (30,40) both at frame 0 give (20,30), even
        /// if a later spot lies elsewhere.
        /// </summary>
        protected PointF GetMinPoint(IEnumerable<TrackSpot> spots)
        {
            var firstTime = spots.Min(spot => spot.NormalizedFrame);
            // Using <= keeps every spot tied at the minimum frame, so several objects starting
            // together give a centred start point.
            var firstSpot = spots.Where(spot => spot.NormalizedFrame <= firstTime).ToArray();
            return new PointF(
                (Single)firstSpot.Average(spot => spot.XOnScreen),
                (Single)firstSpot.Average(spot => spot.YOnScreen));

        }

        /// <summary>
        /// Same averaging as GetMinPoint but over the spots tied at the largest NormalizedFrame,
        /// giving the arrow tip.
        /// </summary>
        protected PointF GetMaxPoint(IEnumerable<TrackSpot> spots)
        {
            var lastTime = spots.Max(spot => spot.NormalizedFrame);
            var lastSpot = spots.Where(spot => spot.NormalizedFrame >= lastTime).ToArray();
            return new PointF(
                (Single)lastSpot.Average(spot => spot.XOnScreen),
                (Single)lastSpot.Average(spot => spot.YOnScreen));

        }

        /// <summary>
        /// Fills a single arrow polygon from m_firstPoint to m_lastPoint when the vector is shown,
        /// coloured by the same selector rules as the outline.
        /// </summary>
        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (ShowTrackVector && m_firstPoint != null && m_lastPoint != null)
            {
                // Shaft half-width and head size per TrackWidth; a value outside the three cases
                // keeps 2 and 10.
                float borderThickness = 2, headLength = 10;
                switch (TrackWidth)
                {
                    case TrackWidth.Fine:
                        borderThickness = 1;
                        headLength = 6;
                        break;
                    case TrackWidth.Normal:
                        borderThickness = 2;
                        headLength = 8;
                        break;
                    case TrackWidth.Wide:
                        borderThickness = 3;
                        headLength = 10;
                        break;
                }

                var firstPoint = m_firstPoint.Value;
                var x0 = firstPoint.X;
                var y0 = firstPoint.Y;

                var lastPoint = m_lastPoint.Value;
                var x1 = lastPoint.X;
                var y1 = lastPoint.Y;

                var dx = x1 - x0;
                var dy = y1 - y0;

                // A zero-length vector cannot be normalised, so the arrow is skipped when start
                // and end coincide.
                var vectorLength = (Single)Math.Sqrt(dx * dx + dy * dy);
                if (vectorLength <= 0) return;

                dx /= vectorLength;
                dy /= vectorLength;

                // The head's wing line sits two head lengths back from the tip along the unit
                // direction. For example, with Normal width (headLength 8) and a vector from (0,0)
                // to (100,0) it is at x 84, and the wings reach y 8 and y -8.
                var headBaseX = x1 - dx * headLength * 2;
                var headBaseY = y1 - dy * headLength * 2;

                // The shaft meets the head half a head length ahead of the wing line (x 88 in the
                // same example), which gives the head its swept-back notch.
                var centerX = headBaseX + dx * headLength * .5f;
                var centerY = headBaseY + dy * headLength * .5f;

                PointF[] polygonPoints;
                // Below two head lengths (16 pixels for Normal) the head would reach past the
                // start point, so only the notched head is drawn.
                if (vectorLength < 2 * headLength)
                {
                    polygonPoints = new PointF[]
                    {
                    // Arrow head without shaft
                            new PointF(centerX,centerY),
                        new PointF(headBaseX - headLength * dy, headBaseY + headLength * dx),
                        new PointF(x1, y1),
                        new PointF(headBaseX + headLength * dy, headBaseY - headLength * dx),
                    };
                }
                else
                {
                    // Points go along one side of the shaft, round the head and back along the
                    // other side, offset by borderThickness on the perpendicular (-dy, dx). For
                    // example, the shaft base in the example above runs from (0,2) to (0,-2).
                    polygonPoints = new PointF[]
                    {
                        // Base of the shaft, top
                        new PointF(x0 - borderThickness * dy, y0 + borderThickness * dx),
                            // Shaft, top
                            new PointF(centerX - borderThickness * dy, centerY + borderThickness * dx),

                        // Arrow head
                        new PointF(headBaseX - headLength * dy, headBaseY + headLength * dx),
                        new PointF(x1, y1),
                        new PointF(headBaseX + headLength * dy, headBaseY - headLength * dx),

                        // Shaft, bottom
                            new PointF(centerX + borderThickness * dy, centerY - borderThickness * dx),
                            // Base of the shaft, bottom
                            new PointF(x0 + borderThickness * dy, y0 - borderThickness * dx),
                    };

                }


                // The selector is rebuilt on every paint from the current mode; segment mode
                // without a map draws no arrow.
                TrackSpotColorSelector colorSelector = null;
                switch (m_trackColorMode)
                {
                    case TrackColor.SegmentBased:
                        if (m_spotColorMap is null) return;
                        colorSelector = new SegmentBasedTrackSpotColorSelector(m_spotColorMap);
                        break;
                    case TrackColor.TimeBased:
                        colorSelector = new TimeBasedTrackSpotColorSelector();
                        break;
                    default:
                        colorSelector = new TrackBasedTrackSpotColorSelector(ForegroundColor);
                        break;
                }

                // The arrow uses one colour, taken from the first loose spot if any, otherwise
                // from the first spot of the first before section, otherwise from the first spot
                // of the first after section.
                var color = ForegroundColor;
                if (m_spots != null && m_spots.Length > 0)
                {
                    color = colorSelector.GetColor(m_spots.First(), false);
                }
                else if (m_before != null && m_before.Length > 0)
                {
                    color = colorSelector.GetColor(m_before.First().Spots.First(), false);
                }
                else
                {
                    color = colorSelector.GetColor(m_after.First().Spots.First(), false);
                }

                // Alpha is removed here, so a translucent spot colour still gives a solid arrow.
                using (var brush = new SolidBrush(GetOpaqueColor(color)))
                    graphics.FillPolygon(brush, polygonPoints);
            }
        }

        /// <summary>
        /// Draws the track lines and spot markers when ShowTrackGeometry is set, then the selection
        /// border; with the flag off only the selection border is drawn.
        /// </summary>
        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (ShowTrackGeometry)
            {
                TrackSpotColorSelector colorSelector = null;
                switch (m_trackColorMode)
                {
                    case TrackColor.SegmentBased:
                        if (m_spotColorMap is null) return;
                        colorSelector = new SegmentBasedTrackSpotColorSelector(m_spotColorMap);
                        break;
                    case TrackColor.TimeBased:
                        colorSelector = new TimeBasedTrackSpotColorSelector();
                        break;
                    default:
                        // Track-based colouring with no translucent spot goes through
                        // outlineSolidShape, which also draws the selection border, so this method
                        // must return straight after it.
                        if (!m_containsSpotBasedAlpha)
                        {
                            outlineSolidShape(graphics, clipRectangle);
                            return;
                        }
                        colorSelector = new TrackBasedTrackSpotColorSelector(ForegroundColor);
                        break;
                }

                // Line width and border per TrackWidth; the selection pen is always 2 pixels wider
                // than lineWidth, so it shows around the coloured strokes.
                float borderThickness = 1, lineWidth = 2, halfInnerWidth = 2;
                switch (TrackWidth)
                {
                    case TrackWidth.Fine:
                        lineWidth = 2;
                        borderThickness = 1;
                        break;
                    case TrackWidth.Normal:
                        lineWidth = 3;
                        borderThickness = 2;
                        break;
                    case TrackWidth.Wide:
                        lineWidth = 4;
                        borderThickness = 3;
                        break;
                }

                // Before sections are always drawn undimmed, with false passed as the dimming
                // argument to OutlineShape.
                if (m_before != null && m_before.Length > 0)
                {
                    foreach (var section in m_before)
                    {
                        section.OutlineShape(graphics, colorSelector, borderThickness, lineWidth, false, Selected);
                        if (ShowTrackSpots)
                        {
                            using (var innerPen = new Pen(ObjectSelectionColor, lineWidth + halfInnerWidth) { LineJoin = LineJoin.Round })
                            {
                                foreach (var spot in section.Spots)
                                {
                                    if (Selected)
                                    {
                                        spot.OutlineCircularShape(graphics, innerPen);
                                    }
                                    else
                                    {
                                        // When not selected, each circle gets an outline coloured
                                        // with GetColor(spot, true), and then a fill coloured with
                                        // GetColor(spot, false) below.
                                        using (var pen = new Pen(colorSelector.GetColor(spot, true), lineWidth))
                                        {
                                            spot.OutlineCircularShape(graphics, pen);
                                        }
                                    }

                                    // The fill comes after the outline so the spot's colour covers
                                    // the inner part of the ring.
                                    using (var brush = new SolidBrush(colorSelector.GetColor(spot, false)))
                                        spot.FillCircularShape(graphics, brush);

                                }
                            }
                        }
                    }
                }

                // After sections pass DimFuture both to OutlineShape and to the fill colour
                // lookup, so their look follows that flag.
                if (m_after != null && m_after.Length > 0)
                {
                    foreach (var section in m_after)
                    {
                        section.OutlineShape(graphics, colorSelector, borderThickness, lineWidth, DimFuture, Selected);
                        if (ShowTrackSpots)
                            using (var innerPen = new Pen(ObjectSelectionColor, lineWidth + halfInnerWidth) { LineJoin = LineJoin.Round })
                            {
                                foreach (var spot in section.Spots)
                                {
                                    colorSelector.GetColor(spot, DimFuture);
                                    if (Selected)
                                    {
                                        spot.OutlineCircularShape(graphics, innerPen);
                                    }
                                    else
                                    {
                                        // When dimmed and not selected, the circles get no outline
                                        // ring, only the fill.
                                        if (DimFuture == false)
                                        {
                                            using (var pen = new Pen(colorSelector.GetColor(spot, true), lineWidth))
                                            {
                                                spot.OutlineCircularShape(graphics, pen);
                                            }
                                        }
                                    }

                                    using (var brush = new SolidBrush(colorSelector.GetColor(spot, DimFuture)))
                                        spot.FillCircularShape(graphics, brush);

                                }
                            }
                    }
                }

                // Loose spots are drawn last so their rectangles lie over any section lines.
                if (m_spots != null && m_spots.Length > 0)
                {
                    using (var innerPen = new Pen(ObjectSelectionColor, lineWidth + halfInnerWidth) { LineJoin = LineJoin.Round })
                        foreach (var spot in m_spots)
                        {
                            // The wide selection rectangle goes first and the 1-pixel coloured
                            // rectangle over it; reversing the order would hide the coloured edge.
                            if (Selected) spot.OutlineRectangularShape(graphics, innerPen);
                            using (var pen = new Pen(colorSelector.GetColor(spot, false), 1) { LineJoin = LineJoin.Round })
                            {
                                spot.OutlineRectangularShape(graphics, pen);
                            }

                        }
                }
            }

            // Reached when ShowTrackGeometry is off or after the selector path; the early returns
            // above either skip it (segment mode without a map) or have already drawn it inside
            // outlineSolidShape.
            DrawSelectionBorder(graphics);
        }

        /// <summary>
        /// Draws everything in ForegroundColor and its darker shade with three shared pens, for
        /// track-based colouring when no spot is translucent.
        /// </summary>
        protected void outlineSolidShape(Graphics graphics, Rectangle clipRectangle)
        {
            float borderThickness = 1, lineWidth = 2, halfInnerWidth = 2;
            switch (TrackWidth)
            {
                case TrackWidth.Fine:
                    lineWidth = 2;
                    borderThickness = 1;
                    break;
                case TrackWidth.Normal:
                    lineWidth = 3;
                    borderThickness = 2;
                    break;
                case TrackWidth.Wide:
                    lineWidth = 4;
                    borderThickness = 3;
                    break;
            }

            // Create a pen with the track color.
            var trackColor = ForegroundColor;
            // The darker shade edges the coloured line and is the only colour of dimmed after
            // sections.
            var trackDarkColor = ControlPaint.Dark(trackColor);
            using (var pen = new Pen(trackColor, borderThickness) { LineJoin = LineJoin.Round })
            using (var borderPen = new Pen(trackDarkColor, Selected ? borderThickness : lineWidth) { LineJoin = LineJoin.Round })
            using (var innerPen = new Pen(ObjectSelectionColor, lineWidth + halfInnerWidth) { LineJoin = LineJoin.Round })
            {
                if (m_before != null && m_before.Length > 0)
                {
                    // Each path is stroked twice, first with the wider pen (dark edge, or
                    // selection halo when selected) and then with the thinner track-colour pen, so
                    // a coloured core is left inside.
                    var section_pen = Selected ? innerPen : borderPen;

                    foreach (var section in m_before)
                    {
                        var path = section.ToPath();
                        graphics.DrawPath(section_pen, path);
                        graphics.DrawPath(pen, path);

                        if (ShowTrackSpots)
                        {
                            foreach (var spot in section.Spots)
                            {
                                spot.OutlineCircularShape(graphics, section_pen);
                                spot.FillCircularShape(graphics, pen.Brush);
                            }
                        }
                    }
                }

                if (m_after != null && m_after.Length > 0)
                {
                    // Dimmed after sections get only the dark stroke, plus a selection stroke
                    // under it when selected, and no track-colour core.
                    if (DimFuture)
                    {
                        foreach (var section in m_after)
                        {
                            var path = section.ToPath();

                            if (Selected)
                                graphics.DrawPath(innerPen, path);

                            graphics.DrawPath(borderPen, path);

                            if (ShowTrackSpots)
                            {
                                foreach (var spot in section.Spots)
                                {
                                    if (Selected)
                                        spot.OutlineCircularShape(graphics, innerPen);

                                    spot.FillCircularShape(graphics, borderPen.Brush);
                                }
                            }
                        }
                    }
                    else
                    {
                        var section_pen = Selected ? innerPen : borderPen;

                        foreach (var section in m_after)
                        {
                            var path = section.ToPath();
                            graphics.DrawPath(section_pen, path);
                            graphics.DrawPath(pen, path);

                            if (ShowTrackSpots)
                            {
                                foreach (var spot in section.Spots)
                                {
                                    spot.OutlineCircularShape(graphics, section_pen);
                                    spot.FillCircularShape(graphics, pen.Brush);
                                }
                            }
                        }

                    }
                }

                if (m_spots != null && m_spots.Length > 0)
                {
                    // The shared pen is narrowed only after all section paths have used it, so the
                    // loose-spot rectangles get 1-pixel edges without changing the lines drawn
                    // above.
                    pen.Width = 1;
                    foreach (var spot in m_spots)
                    {
                        if (Selected) spot.OutlineRectangularShape(graphics, innerPen);
                        spot.OutlineRectangularShape(graphics, pen);
                    }
                }

            }

            DrawSelectionBorder(graphics);
        }

        /// <summary>
        /// Builds the hit area from the section paths, the spot shapes when ShowTrackSpots is on,
        /// and every loose spot, widened by a 1-pixel pen; returns null when nothing was added.
        /// </summary>
        public override GraphicsPath GetOutlinePath()
        {
            var path = new GraphicsPath();
            if (m_before != null && m_before.Length > 0)
            {
                foreach (var section in m_before)
                {
                    // Sections with fewer than two spots give no line and are left out, along with
                    // their spots, so they cannot be hit.
                    if (section.Spots.Length >= 2)
                    {
                        path.AddPath(section.ToPath(), false);
                        if (ShowTrackSpots) foreach (var spot in section.Spots) path.AddPath(spot.ToPath(), false);
                    }
                }
            }

            if (m_after != null && m_after.Length > 0)
            {
                foreach (var section in m_after)
                {
                    if (section.Spots.Length >= 2)
                    {
                        path.AddPath(section.ToPath(), false);
                        if (ShowTrackSpots) foreach (var spot in section.Spots) path.AddPath(spot.ToPath(), false);
                    }
                }
            }

            if (m_spots != null && m_spots.Length > 0)
            {
                foreach (var spot in m_spots)
                {
                    path.AddPath(spot.ToPath(), false);
                }
            }

            // Widen replaces the path with the outline of its 1-pixel stroke, so an empty path
            // stays at zero points and yields null.
            using (var pen = new Pen(Color.White, 1))
            {
                path.Widen(pen);
                return path.PointCount > 0 ? path : null;
            }
        }

        /// <summary>
        /// Rejects points outside Bounds before building the hit path, then tests against the
        /// widened outline.
        /// </summary>
        public override bool Contains(Point location)
        {
            if (!Bounds.Contains(location)) return false;
            // An 8-pixel pen means a point counts as a hit within about 4 pixels of the widened
            // outline; the pen's colour has no effect on the test.
            using (var pen = new Pen(ObjectSelectionColor, 8))
            {
                var p = GetOutlinePath();
                return p != null && p.IsOutlineVisible(location, pen);
            }
        }
    }
}
