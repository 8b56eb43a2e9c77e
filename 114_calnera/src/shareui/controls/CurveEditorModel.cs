using calnera.ImageAbstraction;

using System;
using System.Linq;

using System.Windows;
using System.Windows.Media;

using static imagecore.interop.ChannelSettingsExtensions;

using PointF = System.Drawing.PointF;

namespace calnera.shareui.controls
{
    using SysPoint = System.Windows.Point;

    /// <summary>
    /// Geometry, coordinate mapping and editing logic behind CurveEditor. Model space is the unit
    /// square: X 0..1 spans the displayed range from RangeMin to RangeMax, Y 0..1 spans the inner
    /// rectangle from bottom to top.
    /// </summary>
    internal class CurveEditorModel
    {
        /// <summary>
        /// AddPoint and CanAddPoint refuse new points once the curve holds this many.
        /// </summary>
        internal const int MAX_CURVE_POINTS = 32;

        private readonly CurveEditor m_editor;

        private Thickness m_padding = DefaultPadding;
        private Size m_clientSize;
        private Rect m_innerRect;
        /// <summary>
        /// Index into the sorted curve points (or into the two gamma handles); -1 means nothing is
        /// selected.
        /// </summary>
        private int m_selectedIndex = -1;

        /// <summary>
        /// The model space in terms of the CurveEditor.CurvePoints.
        /// </summary>
        private Rect m_modelSpace = new Rect(0, 0, 1, 1);

        private EllipseGeometry[]? m_anchorPoints;
        private PathGeometry? m_path;
        private EllipseGeometry? m_previewPoint;
        private LineGeometry? m_topLine;

        private Drawing? m_minRange;
        private Drawing? m_maxRange;

        /// <summary>
        /// Cleared by InvalidateGeometry and rebuilt lazily by CheckGeometry on the next render.
        /// </summary>
        private bool m_isPathValid;
        private bool m_isGeometryValid;

        private static Thickness OpacityPadding = new Thickness(5, 7, 5, 7);
        private static Thickness DefaultPadding = new Thickness(5, 5, 5, 10);

        /// <summary>
        /// Gamma set by dragging is clamped to [1/16, 16].
        /// </summary>
        internal const double GAMMA_MIN = 0.0625;
        internal const double GAMMA_MAX = 16.0;
        /// <summary>
        /// Fixed model X positions of the two gamma handles; each handle is drawn at y =
        /// x^(1/gamma).
        /// </summary>
        internal const double GAMMA_X1 = 0.3;
        internal const double GAMMA_X2 = 0.7;

        internal const double DBL_EPSILON = 2.220446049250313e-016; /* smallest such that 1.0+DBL_EPSILON != 1.0 */
        internal const double POINT_RADIUS = 4;
        /// <summary>
        /// Tolerance used by AreClose and as the minimum range width when intensities are not
        /// rounded; it is far smaller than float precision near 1, so AreClose effectively tests
        /// for equal floats.
        /// </summary>
        internal const float FLT_EPSILON = 1.0e-10f;

        public Rect InnerRect => m_innerRect;

        /// <summary>
        /// In these modes the first and last point keep their X while dragged and move only
        /// vertically.
        /// </summary>
        public bool FixedEndPoints
        {
            get
            {
                switch (m_editor.CurveMode)
                {
                    case CurveEditorModes.Splines:
                    case CurveEditorModes.Gamma:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public CurveEditorModel(CurveEditor editor)
        {
            m_editor = editor;
        }

        /// <summary>
        /// Add a new point in current canvas space based on the editor's coordinates.
        /// </summary>
        /// <param name="pos">the coordinates in canvas space</param>
        /// <returns>true if a new point was added</returns>
        public bool AddPoint(SysPoint pos)
        {
            switch (m_editor.CurveMode)
            {
                case CurveEditorModes.Splines:
                case CurveEditorModes.Opacity:
                    {
                        // Map the click into model space before any check, because duplicate
                        // detection compares model X values.
                        var p = ScreenToModel(pos);

                        var points = GetModelPointsOrEmpty();

                        if (points.Length >= CurveEditorModel.MAX_CURVE_POINTS)
                        {
                            return false;
                        }

                        for (int i = 0; i < points.Length; i++)
                        {
                            // Two points with the same X would make the curve ambiguous, so the
                            // add is refused.
                            if (CurveEditorModel.AreClose(p.X, points[i].X))
                            {
                                return false;
                            }
                        }

                        m_previewPoint = null;

                        // Points stay sorted by X; the new point's index is looked up again
                        // afterwards so the selection follows it.
                        points = points.Append(p).OrderBy(p => p.X).ToArray();

                        m_selectedIndex = Array.IndexOf(points, p);

                        m_editor.CurvePoints = points;

                        return true;
                    }

                default:
                    return false;
            }
        }

        /// <summary>
        /// Add a new point in canvas space based on the x coordinate only.
        /// </summary>
        /// <param name="x">the x coordinate in canvas space</param>
        /// <returns>true if a new point was added</returns>
        public bool AddPointOnPath(double x)
        {
            var y = GetPointOnPath(x);

            return y.HasValue && AddPoint(new SysPoint(x, y.Value));
        }

        /// <summary>
        /// Checks whether a new point can be added to the curve.
        /// </summary>
        /// <returns>true if a new point could be added</returns>
        public bool CanAddPoint()
        {
            return GetModelPointsOrEmpty().Length < MAX_CURVE_POINTS;
        }

        /// <summary>
        /// Moves the selected point to a new position in canvas space.
        /// </summary>
        /// <param name="screenPos">the new position in canvas space</param>
        public void MoveSelectedPoint(SysPoint screenPos)
        {
            var curveMode = m_editor.CurveMode;
            var pointIndex = m_selectedIndex;

            if (pointIndex < 0)
            {
                return;
            }

            // Invert y = v^(1/gamma) for the dragged handle: gamma = 1 / log_v(y). Example: handle
            // at x = 0.3 dragged to y = 0.3 gives exponent 1 and gamma 1. A y of 1 gives exponent
            // 0, which maps to GAMMA_MAX; a y of 0 gives an infinite exponent, which the clamp
            // turns into GAMMA_MIN.
            if (curveMode == CurveEditorModes.Gamma)
            {
                var point = ScreenToModel(screenPos);

                var y = Math.Clamp(point.Y, 0, 1);

                var v = pointIndex == 0 ? GAMMA_X1 : GAMMA_X2;

                var exponent = Math.Log(y, v);
                var gamma = exponent == 0 ? GAMMA_MAX : 1.0 / exponent;

                gamma = Math.Clamp(gamma, GAMMA_MIN, GAMMA_MAX);

                m_editor.Gamma = gamma;

                return;
            }

            {
                var modelPos = ScreenToModel(screenPos);
                var modelPoints = GetModelPointsOrEmpty();

                // With editing disabled the end points cannot be moved at all; otherwise, in fixed
                // mode, only their Y changes. The screen X is pinned as well, keeping both
                // coordinates consistent.
                if ((pointIndex == 0) || (pointIndex == modelPoints.Length - 1))
                {
                    if (!m_editor.CanEditEndpoints)
                    {
                        return;
                    }

                    if (FixedEndPoints)
                    {
                        modelPos.X = modelPoints[pointIndex].X;
                        screenPos.X = m_anchorPoints![pointIndex].Center.X;
                    }
                }

                modelPos.X = Math.Clamp(modelPos.X, m_modelSpace.X, m_modelSpace.Right);
                modelPos.Y = Math.Clamp(modelPos.Y, m_modelSpace.Y, m_modelSpace.Bottom);

                // A drag that would land on another point's X is ignored so the points keep
                // distinct X values.
                for (int j = 0; j < modelPoints.Length; j++)
                {
                    if (j != pointIndex)
                    {
                        if (CurveEditorModel.AreClose(modelPos.X, modelPoints[j].X))
                        {
                            return;
                        }
                    }
                }

                modelPoints[pointIndex] = modelPos;

                // Re-sort after the move, since a point dragged past a neighbour changes its
                // order; the selection is found again by value.
                modelPoints = modelPoints.OrderBy(p => p.X).ToArray();
                m_selectedIndex = Array.IndexOf(modelPoints, modelPos);
                m_editor.CurvePoints = modelPoints;
            }
        }

        /// <summary>
        /// Moves the color range by a delta given in screen space.
        /// </summary>
        /// <param name="screenDelta">the screen delta</param>
        /// <param name="startRangeMin">the initial range minimum</param>
        public void MoveColorRange(double screenDelta, double startRangeMin)
        {
            // Convert the pixel delta to an intensity delta by measuring it from the left edge of
            // the inner rectangle.
            var point = m_innerRect.Left + screenDelta;

            double delta = ScreenToRange(point) - ScreenToRange(m_innerRect.Left);
            double rangeMin = startRangeMin + delta;

            bool changed = false;

            var curveRange = GetCurveRange();

            // Keep in limits of intensity window
            if (rangeMin < curveRange.RangeMin)
            {
                // A move is applied only when there is room in that direction, and it is clamped
                // so the range stays inside the intensity window while keeping its width. Example:
                // window 0..255, range 100..150 moved by +200 gives rangeMin = min(300, 255 - 50)
                // = 205.
                if (curveRange.IntensityMinimum < curveRange.RangeMin)
                {
                    rangeMin = Math.Max(rangeMin, curveRange.IntensityMinimum);
                    changed = true;
                }
            }
            else if (rangeMin > curveRange.RangeMin)
            {
                if (curveRange.RangeMax < curveRange.IntensityMaximum)
                {
                    rangeMin = Math.Min(rangeMin, curveRange.IntensityMaximum - curveRange.RangeWidth);
                    changed = true;
                }
            }

            if (changed)
            {
                if (m_editor.RoundIntensities)
                {
                    rangeMin = Math.Round(rangeMin);
                }

                m_editor.CurveRange = curveRange with { RangeMin = rangeMin, RangeMax = rangeMin + curveRange.RangeWidth };
            }
        }

        /// <summary>
        /// Moves the minimum range to a point given in screen space.
        /// </summary>
        /// <param name="screenX">the x coordinate in screen space</param>
        public void MoveMinColorRange(double screenX)
        {
            var x = ScreenToRange(screenX);

            var curveRange = GetCurveRange();

            // Keep in limits of intensity and current range
            double frac = m_editor.RoundIntensities ? 1 : CurveEditorModel.FLT_EPSILON;
            // Keep at least frac between the two markers, so the minimum stays strictly below the
            // maximum; with rounding this is one whole intensity step.
            x = Math.Max(curveRange.IntensityMinimum, Math.Min(x, curveRange.RangeMax - frac));

            if (m_editor.RoundIntensities)
            {
                x = Math.Round(x);
            }

            m_editor.CurveRange = curveRange with { RangeMin = x };
        }

        /// <summary>
        /// Moves the maximum range to a point given in screen space.
        /// </summary>
        /// <param name="screenX">the x coordinate in screen space</param>
        public void MoveMaxColorRange(double screenX)
        {
            var x = ScreenToRange(screenX);

            var curveRange = GetCurveRange();

            // Keep in limits of intensity and current range
            double frac = m_editor.RoundIntensities ? 1 : CurveEditorModel.FLT_EPSILON;
            // Same gap rule as MoveMinColorRange, applied from the other side.
            x = Math.Max(curveRange.RangeMin + frac, Math.Min(x, curveRange.IntensityMaximum));

            if (m_editor.RoundIntensities)
            {
                x = Math.Round(x);
            }

            m_editor.CurveRange = curveRange with { RangeMax = x };
        }

        /// <summary>
        /// Moves the curve given the delta in screen space.
        /// Curve points may be clamped at [0, 1] range.
        /// </summary>
        /// <param name="screenDelta">the x coordinate delta in screen space</param>
        /// <param name="startCurveX">the x coordinate of initial curve point</param>
        public void MoveCurve(double screenDelta, double startCurveX)
        {
            var curvePoints = m_editor.CurvePoints;

            if (curvePoints is null || curvePoints.Length == 0)
            {
                return;
            }

            SysPoint modelPos1 = ScreenToModel(new SysPoint(m_innerRect.Left, m_innerRect.Top));
            SysPoint modelPos2 = ScreenToModel(new SysPoint(m_innerRect.Left + screenDelta, m_innerRect.Top));

            // Subtract the distance the curve has already moved since the drag began, so repeated
            // calls during one drag apply only the remaining offset instead of accumulating it.
            double modelDelta = modelPos2.X - modelPos1.X - (curvePoints![0].X - startCurveX);

            // Limit the shift so the last point cannot go below X = 0 and the first point cannot
            // go above X = 1, which keeps part of the curve inside model space.
            if (modelDelta < 0)
            {
                modelDelta = Math.Max(modelDelta, -curvePoints[curvePoints.Length - 1].X);
            }
            else if (modelDelta > 0)
            {
                modelDelta = Math.Min(modelDelta, 1 - curvePoints[0].X);
            }

            if (modelDelta != 0)
            {
                var newCurvePoints = curvePoints.ToArray();

                for (int i = 0; i < newCurvePoints.Length; i++)
                {
                    newCurvePoints[i].X += modelDelta;
                }

                m_editor.CurvePoints = newCurvePoints;
            }
        }

        public int SelectedIndex
        {
            get => m_selectedIndex;
            set => m_selectedIndex = value;
        }

        public SysPoint? GetSelectedPoint()
        {
            var points = m_editor.CurvePoints;

            return ((points is not null) && (0 <= m_selectedIndex) && (points.Length > m_selectedIndex))
                ? points[m_selectedIndex]
                : null;
        }

        private EllipseGeometry? GetSelectedPointGeometry()
        {
            return ((m_anchorPoints is not null) && (0 <= m_selectedIndex) && (m_selectedIndex < m_anchorPoints.Length))
                ? m_anchorPoints[m_selectedIndex]
                : null;
        }

        /// <summary>
        /// Calculates the element hit at the given position in canvas space.
        /// </summary>
        /// <param name="p">the canvas position</param>
        /// <returns>the result of hit testing</returns>
        public CurveEditorHitTestResult GetHitTest(SysPoint p)
        {
            var hit = new CurveEditorHitTestResult();

            // The range checks below compare X distances directly, so this pen is not used for
            // them.
            var pen = new Pen() { Thickness = 1 };

            if ((m_minRange != null) && (m_maxRange != null))
            {
                var curveRange = GetCurveRange();

                var range_min = RangeToScreen(curveRange.RangeMin, 0);
                var range_max = RangeToScreen(curveRange.RangeMax, 0);

                if (m_innerRect.Contains(p))
                {
                    hit.RangeMin = Math.Abs(range_min.X - p.X) < POINT_RADIUS;
                    hit.RangeMax = Math.Abs(range_max.X - p.X) < POINT_RADIUS;
                    hit.BetweenMinMax = !hit.RangeMin && !hit.RangeMax && (range_min.X < p.X) && (p.X < range_max.X);
                }

                // Below the inner rectangle, where the triangle markers are drawn, the grab zone
                // for the markers widens to 10 pixels.
                if (p.Y > m_innerRect.Bottom)
                {
                    hit.RangeMin = Math.Abs(range_min.X - p.X) < 10;
                    hit.RangeMax = Math.Abs(range_max.X - p.X) < 10;
                }
            }

            int index = -1;

            if (m_anchorPoints is not null)
            {
                // The first anchor within POINT_RADIUS wins; when nothing is hit, a stroke
                // 2*POINT_RADIUS wide around the path counts as near the path.
                index = Array.FindIndex(m_anchorPoints, x => x.FillContains(p, POINT_RADIUS, ToleranceType.Absolute));
            }

            if (index >= 0)
            {
                hit.Point = m_anchorPoints![index];
                hit.PointIndex = index;
            }
            else if ((m_path is not null) && m_path!.StrokeContains(new Pen { Thickness = 2 * POINT_RADIUS }, p))
            {
                hit.NearPath = true;
            }

            return hit;
        }

        /// <summary>
        /// Make a new preview point centered on the given position in canvas space.
        /// Drawn dynamically, not a part of element.
        /// </summary>
        /// <param name="center">the position in canvas space</param>
        public void ShowPreviewPoint(SysPoint center)
        {
            // Only rebuild and invalidate when the centre changes, so mouse-move events that
            // repeat the same position cause no redraw.
            if ((m_previewPoint == null) || (m_previewPoint.Center != center))
            {
                m_previewPoint = new EllipseGeometry(center, CurveEditorModel.POINT_RADIUS, CurveEditorModel.POINT_RADIUS);
                m_editor.InvalidateVisual();
            }
        }

        /// <summary>
        /// Make a new preview point on curve path at a given x coordinate.
        /// </summary>
        /// <param name="x">the x coordinate in canvas space</param>
        public void ShowPreviewPointOnPath(double x)
        {
            var y = GetPointOnPath(x);

            if (!y.HasValue)
            {
                return;
            }

            var p = new SysPoint(x, y.Value);

            if ((m_previewPoint == null) || (m_previewPoint.Center != p))
            {
                m_previewPoint = new EllipseGeometry(p, CurveEditorModel.POINT_RADIUS, CurveEditorModel.POINT_RADIUS);
                m_editor.InvalidateVisual();
            }
        }

        /// <summary>
        /// Remove preview point if it exists.
        /// </summary>
        public void HidePreview()
        {
            if (m_previewPoint != null)
            {
                m_previewPoint = null;
                m_editor.InvalidateVisual();
            }
        }

        /// <summary>
        /// Callback for size changed event.
        /// </summary>
        /// <param name="size">the size of element</param>
        public void OnRenderSizeChanged(Size size)
        {
            m_clientSize = size;

            // Width and height are kept at least 1 so the coordinate divisions never use zero or a
            // negative size.
            m_innerRect = new Rect(m_padding.Left, m_padding.Top,
                                    Math.Max(m_clientSize.Width - m_padding.Left - m_padding.Right, 1.0),
                                    Math.Max(m_clientSize.Height - m_padding.Top - m_padding.Bottom, 1.0));

            InvalidateGeometry();
        }

        /// <summary>
        /// Callback for mode changed event.
        /// </summary>
        public void OnCurveModeChanged()
        {
            if (m_editor.CurveMode == CurveEditorModes.Opacity)
            {
                m_padding = CurveEditorModel.OpacityPadding;
            }
            else
            {
                m_padding = CurveEditorModel.DefaultPadding;
            }

            // Padding depends on the mode, so the inner rectangle is recomputed using the last
            // known size.
            OnRenderSizeChanged(m_clientSize);
        }

        /// <summary>
        /// Callback for render event.
        /// </summary>
        /// <param name="drawingContext">output device for drawing</param>
        public void OnRender(DrawingContext drawingContext)
        {
            CheckGeometry();

            if ((m_minRange != null) && (m_maxRange != null))
            {
                var curveRange = GetCurveRange();

                // Despite their names, maxX is the left edge at RangeMin and minX the right edge
                // at RangeMax; the regions outside them are shaded.
                var maxX = RangeToScreen(curveRange.RangeMin, 0).X;
                var minX = RangeToScreen(curveRange.RangeMax, 0).X;

                var brush = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
                if (maxX > m_innerRect.Left)
                {
                    var rect = new Rect(m_innerRect.Left, m_innerRect.Top, maxX - m_innerRect.Left, m_innerRect.Height);
                    drawingContext.DrawRectangle(brush, null, rect);
                }
                if (minX < m_innerRect.Right)
                {
                    var rect = new Rect(minX, m_innerRect.Top, m_innerRect.Right - minX, m_innerRect.Height);
                    drawingContext.DrawRectangle(brush, null, rect);
                }

                var pen = m_editor.LineStroke;

                drawingContext.DrawDrawing(m_minRange);
                drawingContext.DrawDrawing(m_maxRange);
            }

            if (m_topLine != null)
            {
                var pen = new Pen(Brushes.White, 1)
                {
                    DashStyle = DashStyles.Dot
                };

                drawingContext.DrawGeometry(null, pen, m_topLine);
            }

            // The curve path is clipped to the inner rectangle because it can extend beyond the
            // range, whereas points outside the rectangle are just not drawn.
            drawingContext.PushClip(new RectangleGeometry(m_innerRect));

            var curvePen = m_editor.LineStroke;
            if (m_path != null)
            {
                drawingContext.DrawGeometry(m_editor.CurveFill, curvePen, m_path);
            }

            drawingContext.Pop();

            var anchorPointBrush = m_editor.PointFill;
            var anchorPointPen = m_editor.PointStroke;
            var selectedPointGeometry = GetSelectedPointGeometry();

            // Unselected points are drawn first and the selected one last in white, so it appears
            // on top.
            if (m_anchorPoints is not null)
            {
                foreach (var geometry in m_anchorPoints)
                {
                    if ((geometry != selectedPointGeometry) && m_innerRect.Contains(geometry.Center))
                    {
                        drawingContext.DrawGeometry(anchorPointBrush, anchorPointPen, geometry);
                    }
                }
            }

            if ((selectedPointGeometry != null) && m_innerRect.Contains(selectedPointGeometry.Center))
            {
                drawingContext.DrawGeometry(Brushes.White, anchorPointPen, selectedPointGeometry);
            }

            if (m_previewPoint != null)
            {
                drawingContext.DrawGeometry(anchorPointBrush, anchorPointPen, m_previewPoint);
            }
        }

        /// <summary>
        /// Forces a re-draw in case editor props change.
        /// Sets a dirty flag.
        /// </summary>
        public void InvalidateGeometry()
        {
            m_isGeometryValid = false;
            m_isPathValid = false;
        }

        /// <summary>
        /// Checks whether geometry is valid, if not updates points and path.
        /// </summary>
        private void CheckGeometry()
        {
            if (!m_isGeometryValid)
            {
                SysPoint[] modelPoints;
                SysPoint[] screenPoints;

                // Both branches rebuild the anchors, because the gamma handles and the curve
                // points differ in count and in source.
                switch (m_editor.CurveMode)
                {
                    case CurveEditorModes.Gamma:
                        {
                            var gamma = 1.0 / m_editor.Gamma;
                            modelPoints = new SysPoint[] {
                                                new SysPoint(CurveEditorModel.GAMMA_X1, Math.Pow(CurveEditorModel.GAMMA_X1, gamma)),
                                                new SysPoint(CurveEditorModel.GAMMA_X2, Math.Pow(CurveEditorModel.GAMMA_X2, gamma))
                                            };

                            screenPoints = ModelToScreen(modelPoints);

                            m_anchorPoints = new EllipseGeometry[modelPoints.Length];
                            for (int i = 0; i < screenPoints.Length; i++)
                            {
                                m_anchorPoints[i] = new EllipseGeometry(screenPoints[i], POINT_RADIUS, POINT_RADIUS);
                            }

                            break;
                        }

                    default:
                        {
                            modelPoints = GetModelPointsOrEmpty();

                            screenPoints = ModelToScreen(modelPoints);

                            m_anchorPoints = new EllipseGeometry[modelPoints.Length];
                            for (int i = 0; i < screenPoints.Length; i++)
                            {
                                m_anchorPoints[i] = new EllipseGeometry(screenPoints[i], POINT_RADIUS, POINT_RADIUS);
                            }

                            break;
                        }
                }

                var mode = m_editor.CurveMode;

                if (mode == CurveEditorModes.Opacity && screenPoints.Length != 0)
                {
                    // Snap the line to pixel centres (n + 0.5) so the one-pixel dotted line
                    // renders sharply; it marks the highest point of the opacity curve.
                    var y = Math.Round(screenPoints.Min(x => x.Y) - 0.5) + 0.5;
                    var left = Math.Round(m_innerRect.Left - 0.5) + 0.5;
                    var right = Math.Round(m_innerRect.Right - 0.5) - 0.5;
                    m_topLine = new LineGeometry(new SysPoint(left, y), new SysPoint(right, y));
                }
                else
                {
                    m_topLine = null;
                }

                if (mode == CurveEditorModes.Splines || mode == CurveEditorModes.Gamma)
                {
                    var curveRange = GetCurveRange();
                    m_minRange = CreateRangeGeometry(curveRange.RangeMin);
                    m_maxRange = CreateRangeGeometry(curveRange.RangeMax);
                }
                else
                {
                    m_minRange = null;
                    m_maxRange = null;
                }

                m_isGeometryValid = true;
                // New geometry can change the path as well, so the path is always rebuilt after
                // it.
                m_isPathValid = false;
            }

            if (!m_isPathValid)
            {
                var mode = m_editor.CurveMode;

                switch (mode)
                {
                    case CurveEditorModes.Splines:
                    case CurveEditorModes.Gamma:
                        m_path = CreateColorCurve();
                        break;

                    case CurveEditorModes.Opacity:
                        m_path = CreateOpacityCurve();
                        break;

                    default:
                        m_path = null;
                        break;
                }

                m_isPathValid = true;
            }
        }

        /// <summary>
        /// Makes a drawing group drawables for a given intensity x.
        /// </summary>
        /// <param name="rangeX">the intensity value in canvas space</param>
        private Drawing CreateRangeGeometry(double rangeX)
        {
            // A vertical line across the full height at the given intensity, plus a small black
            // triangle hanging below its foot at the bottom edge; X is snapped to half pixels for
            // crisp rendering.
            var dst = RangeToScreen(rangeX, 1);
            var src = RangeToScreen(rangeX, 0);

            dst.X = Math.Round(dst.X) + 0.5;
            src.X = Math.Round(src.X) + 0.5;

            var p = src + new Vector(5, 10);
            var q = p + new Vector(-10, 0);

            var pathGeometry = new PathGeometry();

            var pathFigure = new PathFigure();
            pathFigure.StartPoint = src;
            pathFigure.Segments.Add(new PolyLineSegment(new[] { src, p, q, src }, false));
            pathFigure.IsClosed = true;

            pathGeometry.Figures.Add(pathFigure);

            var drawingGroup = new DrawingGroup
            {
                Children = new DrawingCollection {
                    new GeometryDrawing { Pen = m_editor.LineStroke, Geometry = new LineGeometry(dst,  src) },
                    new GeometryDrawing { Geometry = pathGeometry, Brush = Brushes.Black }
                }
            };

            return drawingGroup;
        }

        /// <summary>
        /// Makes an area path, used for opacity mode, which is filled and contains a curve at the top.
        /// </summary>
        /// <returns>path geom or null</returns>
        private PathGeometry? CreateOpacityCurve()
        {
            var modelPoints = GetModelPointsOrEmpty();

            if (modelPoints.Length == 0)
            {
                return null;
            }

            // Make points collection ascending in X direction
            modelPoints = modelPoints.OrderBy(p => p.X).ToArray();

            var screenPoints = ModelToScreen(modelPoints);

            var pathGeometry = new PathGeometry();

            var pathFigure = new PathFigure();
            // The area is closed along the bottom edge, and both ends are held flat out to the
            // rectangle's sides; only the segment through the points after the first is stroked.
            pathFigure.StartPoint = new SysPoint(m_innerRect.Left, m_innerRect.Bottom);
            pathFigure.Segments.Add(new LineSegment(new SysPoint(screenPoints[0].X, m_innerRect.Bottom), false));
            pathFigure.Segments.Add(new LineSegment(screenPoints[0], false));

            if (screenPoints.Length > 1)
            {
                pathFigure.Segments.Add(new PolyLineSegment(screenPoints.Skip(1), true));
            }

            pathFigure.Segments.Add(new LineSegment(new SysPoint(m_innerRect.Right, screenPoints[screenPoints.Length - 1].Y), false));
            pathFigure.Segments.Add(new LineSegment(new SysPoint(m_innerRect.Right, m_innerRect.Bottom), false));

            pathGeometry.Figures.Add(pathFigure);

            return pathGeometry;
        }

        /// <summary>
        /// Makes a path used to display T-curve.
        /// </summary>
        /// <returns>path geom or null</returns>
        private PathGeometry CreateColorCurve()
        {
            var settings = new ChannelSettings();

            if (m_editor.CurveMode == CurveEditorModes.Gamma)
            {
                settings.Gamma = (float)m_editor.Gamma;
                settings.UseGradationCurve = false;
            }
            else
            {
                var modelPoints = GetModelPointsOrDefault().OrderBy(p => p.X).ToList();

                // Add a point at X = 0 with the first Y so the curve is defined from the start of
                // model space.
                if (modelPoints[0].X > 0)
                {
                    modelPoints.Insert(0, new SysPoint(0.0, modelPoints[0].Y));
                }

                settings.GradationCurvePoints = modelPoints.Select(p => new PointF((float)p.X, (float)p.Y)).ToArray();
                settings.UseGradationCurve = true;
            }

            var curveRange = GetCurveRange();

            double inner_left = m_innerRect.Left + m_innerRect.Width * curveRange.RangeMinN;
            double inner_top = m_innerRect.Top;
            double inner_width = m_innerRect.Width * curveRange.RangeWidthN;
            double inner_height = m_innerRect.Height;

            // Sample once per pixel across the range width. Count is limited to the pixels of the
            // whole inner rectangle, so a range much wider than the view cannot produce a huge
            // array. Endpoints are set to exactly 0 and 1 so that even a one-sample curve stays
            // defined.
            double step = 1 / inner_width;

            var srcMin = 0.0f;
            var srcMax = 1.0f;

            var count = 1 + (int)Math.Ceiling(inner_width);

            // Clamp to available pixels in canvas, but at least empty curve.
            count = Math.Max(1, Math.Min(count, 1 + (int)m_innerRect.Width));

            // One for each intensity value within range minimum and range maximum
            var srcValues = new float[count];
            srcValues[0] = srcMin;
            srcValues[count - 1] = srcMax;

            for (int i = 1; i < count - 1; i++)
            {
                srcValues[i] = (float)(i * step);
            }

            var dstValues = settings.Transform(srcValues);

            var screenPoints = new SysPoint[srcValues.Length + 1];
            for (int i = 0; i < srcValues.Length; i++)
            {
                screenPoints[i] = new SysPoint(srcValues[i] * inner_width + inner_left,
                                                m_innerRect.Height - dstValues[i] * inner_height + inner_top);
            }
            // The extra last point carries the final output level on to the right edge; the start
            // point does the same towards the left edge.
            screenPoints[^1] = new SysPoint(m_innerRect.Right, screenPoints[^2].Y);

            var pathGeometry = new PathGeometry();

            var pathFigure = new PathFigure();
            pathFigure.StartPoint = new SysPoint(m_innerRect.Left, screenPoints[0].Y);
            pathFigure.Segments.Add(new PolyLineSegment(screenPoints, true));

            pathGeometry.Figures.Add(pathFigure);

            return pathGeometry;
        }

        /// <summary>
        /// Makes a point on a path for a given x coordinate in canvas space.
        /// </summary>
        /// <param name="x">the x coordinate in canvas space</param>
        /// <returns>the point on path in canvas space</returns>
        private double? GetPointOnPath(double x)
        {
            var curveMode = m_editor.CurveMode;
            var curveRange = GetCurveRange();

            // Test bounds [r_min; r_max]
            double minX = m_innerRect.Left + m_innerRect.Width * curveRange.RangeMinN;
            double maxX = m_innerRect.Left + m_innerRect.Width * curveRange.RangeMaxN;

            // The path is evaluated only strictly inside the range; positions outside give no
            // point.
            if (x <= minX || x > maxX)
            {
                return null;
            }

            // F(x) = y
            if (curveMode == CurveEditorModes.Splines)
            {
                var modelPoints = GetModelPointsOrDefault().OrderBy(p => p.X).ToList();

                if (modelPoints[0].X > 0)
                {
                    modelPoints.Insert(0, new SysPoint(0.0, modelPoints[0].Y));
                }

                var settings = new ChannelSettings();
                settings.GradationCurvePoints = modelPoints.Select(p => new PointF((float)p.X, (float)p.Y)).ToArray();
                settings.UseGradationCurve = true;

                var inner_left = m_innerRect.Left + m_innerRect.Width * curveRange.RangeMinN;
                var inner_width = m_innerRect.Width * curveRange.RangeWidthN;

                var inner_height = m_innerRect.Height;

                // Only Y is needed here, so the model X passed to ModelToScreen is a placeholder.
                var srcValues = new[] { (float)((x - inner_left) / inner_width) };
                var dstValues = settings.Transform(srcValues);

                var point = new SysPoint(0, dstValues[0]);
                point = ModelToScreen(point);
                return point.Y;
            }

            // Assumes polypoints are in ascending order by x.
            else if (curveMode == CurveEditorModes.Opacity)
            {
                // Point x coordinate must be in canvas space so f(x) = y
                var xModel = ScreenToModel(new SysPoint(x, 0)).X;

                var sortedModelPoints = GetModelPointsOrDefault().OrderBy(p => p.X).ToList();

                // Take the last point to the left of x; with none, x lies before the first point
                // and there is no value.
                var index = sortedModelPoints.FindLastIndex(p => p.X < xModel);

                if (index == -1)
                {
                    return null;
                }

                if (index == (sortedModelPoints.Count - 1))
                {
                    // Make a constant line on last point
                    var yModel = sortedModelPoints[index].Y;
                    var point = new SysPoint(xModel, yModel);
                    point = ModelToScreen(point);
                    return point.Y;
                }
                else
                {
                    var p1 = sortedModelPoints[index];
                    var p2 = sortedModelPoints[index + 1];

                    // Line equation: y = k(x - x1) + y1
                    var yModel = (p2.Y - p1.Y) / (p2.X - p1.X) * (xModel - p1.X) + p1.Y;
                    var point = new SysPoint(xModel, yModel);
                    point = ModelToScreen(point);
                    return point.Y;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a point in model space to a point in canvas space.
        /// </summary>
        /// <param name="point">the model space coordinates</param>
        /// <returns>the canvas space coordinates</returns>
        private SysPoint ModelToScreen(SysPoint point)
        {
            CurveRange curveRange = GetCurveRange();
            double inner_left = m_innerRect.Left + m_innerRect.Width * curveRange.RangeMinN;
            double inner_width = m_innerRect.Width * curveRange.RangeWidthN;

            double innerTop = m_innerRect.Top;
            double innerHeight = m_innerRect.Height;

            return new SysPoint(point.X * inner_width + inner_left, m_innerRect.Height - point.Y * innerHeight + innerTop);
        }

        /// <summary>
        /// Converts many points in model space to points in canvas space.
        /// </summary>
        /// <param name="points">the model space coordinates</param>
        /// <returns>the canvas space coordinates</returns>
        private SysPoint[] ModelToScreen(SysPoint[] points)
        {
            CurveRange curveRange = GetCurveRange();
            double inner_left = m_innerRect.Left + m_innerRect.Width * curveRange.RangeMinN;
            double inner_width = m_innerRect.Width * curveRange.RangeWidthN;

            double inner_height = m_innerRect.Height;

            var newPoints = new SysPoint[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                var pt = points[i];
                // Uses Bottom - y*height, which equals the single-point overload's Height -
                // y*height + Top.
                newPoints[i] = new SysPoint(pt.X * inner_width + inner_left, m_innerRect.Bottom - pt.Y * inner_height);
            }

            return newPoints;
        }

        /// <summary>
        /// Converts a point in intensity space to point in canvas space, but in 2D.
        /// </summary>
        /// <param name="x">the intensity value in intensity space</param>
        /// <param name="y">normalized value - unity</param>
        /// <returns>the point in canvas space coordinates</returns>
        private SysPoint RangeToScreen(double x, double y)
        {
            var curveRange = GetCurveRange();

            double intensity_min = curveRange.IntensityMinimum;
            double inner_left = m_innerRect.Left;
            // Intensity to pixels over the full intensity window, not the displayed range.
            // Example: a width of 200 px over the window 0..255 gives 100 → 5 + 100*200/255 ≈ 83.4
            // with left padding 5.
            double scale = m_innerRect.Width / curveRange.IntensityWidth;

            double innerHeight = m_innerRect.Height;

            return new SysPoint((x - intensity_min) * scale + inner_left, m_innerRect.Bottom - y * innerHeight);
        }

        /// <summary>
        /// Converts an x coordinate in canvas space to intensity space.
        /// </summary>
        /// <param name="x">the x coordinate in canvas space</param>
        /// <returns>the intensity value in intensity space</returns>
        private double ScreenToRange(double x)
        {
            var curveRange = GetCurveRange();

            double intensity_min = curveRange.IntensityMinimum;
            double inner_left = m_innerRect.Left;
            double scale = m_innerRect.Width / curveRange.IntensityWidth;

            return (x - inner_left) / scale + intensity_min;
        }

        /// <summary>
        /// Converts a point in canvas space to a point in model space.
        /// </summary>
        /// <param name="point">the point in canvas space</param>
        /// <returns>the point in model space</returns>
        private SysPoint ScreenToModel(SysPoint point)
        {
            var curveRange = GetCurveRange();

            // Y is clamped to the inner rectangle so model Y stays in 0..1, while X is left
            // unclamped so callers can check or clamp it themselves.
            var inner_point_y = Math.Clamp(point.Y, m_innerRect.Top, m_innerRect.Bottom);

            double inner_left = m_innerRect.Left + m_innerRect.Width * curveRange.RangeMinN;
            double inner_width = m_innerRect.Width * curveRange.RangeWidthN;

            double inner_height = m_innerRect.Height;

            return new SysPoint((point.X - inner_left) / inner_width, (m_innerRect.Bottom - inner_point_y) / inner_height);
        }

        /// <summary>
        /// Falls back to CurveRange.Default when the editor has no range set.
        /// </summary>
        private CurveRange GetCurveRange()
        {
            return m_editor.CurveRange ?? CurveRange.Default;
        }

        /// <summary>
        /// Without points the curve is treated as the identity line from (0,0) to (1,1); editing
        /// operations use the empty variant instead.
        /// </summary>
        private SysPoint[] GetModelPointsOrDefault()
        {
            return m_editor.CurvePoints ?? new[] {
                new SysPoint(0, 0),
                new SysPoint(1, 1)
            };
        }

        private SysPoint[] GetModelPointsOrEmpty()
        {
            return m_editor.CurvePoints ?? Array.Empty<SysPoint>();
        }

        /// <summary>
        /// Checks whether the two values are close in terms of FLT_EPSILON.
        /// </summary>
        public static bool AreClose(double value1, double value2)
        {
            // Compares at float precision, which is the precision the curve points are converted
            // to for ChannelSettings.
            var v1 = (float)value1;
            var v2 = (float)value2;

            // in case they are Infinities (then epsilon check does not 
            // work)
            if (v1 == v2)
            {
                return true;
            }

            float eps = v1 - v2;

            return (eps > -FLT_EPSILON && FLT_EPSILON > eps);
        }
    }
}
