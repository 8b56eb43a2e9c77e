/*
 * Keeps a list of point curves for editing, together with one selected point (a curve plus an
 * index, -1 for none) and an optional ghost point. Point edits go through AddPoint and
 * RemovePointAt, which change the curve and fire a model change; selection changes raise
 * SelectionChanged and then a model change built with false. PaintExtension draws visible inactive
 * curves, then visible active ones on top, then the ghost point, with PaintCurve drawing each
 * curve as a line followed by circular handles. GetPointAt hit-tests mouse positions against those
 * handles, and GetCurveValue evaluates a curve at a native X by linear or two-point cubic
 * interpolation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace calnera.curvecontrol
{
    /// <summary>
    /// Model for modifying and viewing 
    /// point curves
    /// </summary>
    public class PointModel : ModelExtensionBase
    {
        #region Fields
        private PointCurve m_selectedCurve = null;
        /// <summary>
        /// -1 means no point is selected; it is paired with m_selectedCurve, which is then null.
        /// </summary>
        private int m_selectedPoint = -1;
        protected List<PointCurve> m_curves = null;
        private PointF? m_ghostPoint = null;
        #endregion
        #region Constructor
        public PointModel()
        {
            m_curves = new List<PointCurve>();
            // Handles reach 4 pixels from their centre on each side, giving 8-pixel circles and a
            // 9-pixel hit box.
            PointExtent = new Padding(4);
        }
        #endregion

        #region Modifying Curves
        public void AddCurve(PointCurve curve)
        {
            m_curves.Add(curve);
        }

        public void RemoveCurve(PointCurve curve)
        {
            // Clearing first keeps the selection from pointing at a curve that is no longer in the
            // list.
            if (curve == SelectedCurve)
                ClearSelection();
            m_curves.Remove(curve);
        }

        public void Clear()
        {
            m_curves.Clear();
            ClearSelection();
        }

        public void ResetCurves(params PointCurve[] newCurves)
        {
            m_curves.Clear();
            // The array's curves are added to the list; the array itself is not kept.
            m_curves.AddRange(newCurves);
            ClearSelection();
        }
        #endregion
        #region Accessing Curves
        public ReadOnlyCollection<PointCurve> Curves
        {
            // The wrapper sits over the live list, so it reflects later additions and removals.
            get { return m_curves.AsReadOnly(); }
        }
        #endregion
        #region Point modification
        public virtual void AddPoint(PointCurve curve, PointF p)
        {
            curve.Add(p);
            // The change event fires even when Add dropped the point because the curve was already
            // at MaxPoints.
            FireModelChanged(ModelChangedEventArgs.Changed);
        }

        public virtual void RemovePointAt(PointCurve curve, int pointIndex)
        {
            curve.RemoveAt(pointIndex);
            FireModelChanged(ModelChangedEventArgs.Changed);
        }

        public virtual bool CanRemovePointAt(PointCurve curve, int pointIndex)
        {
            // Requires more than two points, so removals checked here always leave at least two.
            return (curve != null && curve.Count > 2 && pointIndex >= 0 && pointIndex < curve.Count);
        }
        #endregion
        #region Selection
        public void SetSelection(PointCurve curve, int pointIndex)
        {
            // Repeating the current selection raises nothing. Only a non-null curve is validated:
            // it must be in the list and the index must be below its Count, while a negative index
            // is not rejected.
            if (curve == SelectedCurve && pointIndex == SelectedPointIndex)
                return;

            if (curve != null)
            {
                if (pointIndex >= curve.Count)
                    throw new ArgumentOutOfRangeException("pointIndex");
                else if (!m_curves.Contains(curve))
                    throw new ArgumentOutOfRangeException("curve");
            }

            m_selectedCurve = curve;
            m_selectedPoint = pointIndex;

            OnSelectionChanged(EventArgs.Empty);
        }

        public void ClearSelection()
        {
            SetSelection(null, -1);
        }

        public PointCurve SelectedCurve 
        { 
            get { return m_selectedCurve; } 
        }
        
        public int SelectedPointIndex 
        { 
            get { return m_selectedPoint; } 
        }

        protected virtual void OnSelectionChanged(EventArgs args)
        {
            // Listeners receive EventArgs.Empty whatever args were passed in.
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
            FireModelChanged(new ModelChangedEventArgs(false));
        }
        #endregion
        #region Events
        public event EventHandler SelectionChanged;
        #endregion
        #region Point curve access / syncronization
        public void SyncTo(int index)
        {
            // Copies the points of the curve at index into every other curve; their other
            // properties stay as they were.
            var source = m_curves[index];
            foreach (var curve in m_curves)
            {
                if (curve != source)
                    curve.CopyFrom(source);
            }
        }

        public virtual bool GetCurveValue(PointCurve curve, float x, out float y)
        {
            y = 0;
            // Fewer than two points, or an x outside the sorted first and last X, yields false
            // with y left at 0.
            if (curve.Count < 2)
                return false;

            var points = curve.GetSortedPoints();
            var pStart = points[0];
            var pEnd = points[curve.Count - 1];

            // bounds check first
            if (x < pStart.X || x > pEnd.X)
                return false;

            // quick check extents and first point
            if (x == pStart.X)
                y = pStart.Y;
            else if (x == pEnd.X)
                y = pEnd.Y;
            else if (curve.Count == 2 && curve.Cubic)
            {
                // Two-point cubic: both branches put the curve above the straight line. Rising
                // from (0, 0) to (10, 100), x = 5 takes the else branch, where h becomes -100 and
                // xx is 5, so y = 125 * -100 / 1000 + 100 = 87.5. Falling from (0, 100) to (10,
                // 0), the first branch gives 125 * -100 / 1000 + 100 = 87.5 as well.
                var w = pEnd.X - pStart.X;
                var h = pEnd.Y - pStart.Y;
                var cube = w * w * w;

                if (h < 0)
                {
                    var xx = x - pStart.X;
                    var part = xx * xx * xx;
                    y = part * h / cube + pStart.Y;
                }
                else
                {
                    h = -h;
                    var xx = pEnd.X - x;
                    var part = xx * xx * xx;
                    y = part * h / cube + pEnd.Y;
                }
            }
            else
            {
                // find point on in line
                for (int i = 0; i < curve.Count; ++i)
                {
                    // Here pStart.X < x < pEnd.X, so the first sorted point with X >= x has index
                    // at least 1, and its predecessor has X below x, which keeps the slope's
                    // divisor above zero. Example: points (0, 0), (10, 20), (20, 0) and x = 15
                    // stop at i = 2 with slope -2, so y = 20 + 5 * -2 = 10.
                    var pEnd2 = points[i];
                    if (pEnd2.X >= x)
                    {
                        // does that point match?
                        // use it as target point
                        if (pEnd2.X == x)
                        {
                            y = pEnd2.Y;
                            break;
                        }
                        var pStart2 = points[i - 1];

                        // calculate dx/dy
                        var m1 = (pEnd2.Y - pStart2.Y) / (pEnd2.X - pStart2.X);
                        // calculate linear interpolation
                        y = pStart2.Y + (x - pStart2.X) * m1;
                        break;
                    }
                }
            }
            return true;
        }
        #endregion
        #region Drawing curve editing
        public override void PaintExtension(PaintEventArgs e)
        {
            // inactive curves first
            foreach (var curve in m_curves)
            {
                if (curve.Visible && !curve.Active)
                    PaintCurve(e, curve);
            }
            // active curves on top
            foreach (var curve in m_curves)
            {
                if (curve.Visible && curve.Active)
                    PaintCurve(e, curve);
            }

            // ghost point
            if (GhostPoint != null && m_curves.Any(c => c.Active))
            {
                var viewport = Base.Viewport;
                var point = Point.Round(viewport.NativeToView(GhostPoint.Value));
                // The ghost point is painted only inside the view and in the colour of the last
                // active curve; if no curve is active, it is not painted.
                viewport = Base.Viewport;
                var viewRect = Rectangle.Ceiling(viewport.ViewSize);
                viewRect.X = 0;
                viewRect.Y = 0;
                var height = viewRect.Height;
                // The ghost point is checked against the uninflated view rect, unlike curve
                // points, and is drawn as an active handle with no selection.
                if (viewRect.Contains(point))
                {
                    point.Y = height - point.Y;
                    PaintPoints(e, Enumerable.Repeat(point, 1), true,
                        m_curves.Last(c => c.Active).Color, null);
                }
            }
        }
        #endregion
        #region Internal Drawing
        /// <summary>
        /// Uses the same rounding and the same Y flip as GetDrawingPoints, so PaintPoints can find
        /// the selected handle by exact equality with a drawing point.
        /// </summary>
        public Point? GetSelectedDrawingPoint(Viewport viewport, PointCurve curve)
        {
            // point only for selected curve
            if (curve != SelectedCurve || SelectedCurve == null)
                return null;

            if (SelectedPointIndex < 0 || SelectedPointIndex >= curve.Count)
                return null;

            // get drawing point
            var point = Point.Round(viewport.NativeToView(curve[SelectedPointIndex]));
            var viewRect = Rectangle.Ceiling(viewport.ViewSize);
            viewRect.X = 0;
            viewRect.Y = 0;
            var height = viewRect.Height;

            // increase rect a bit
            viewRect = new Rectangle(
                viewRect.X - PointExtent.Left,
                viewRect.Y - PointExtent.Top,
                viewRect.Width + PointExtent.Horizontal,
                viewRect.Height + PointExtent.Vertical);

            // check within view frame
            if (viewRect.Contains(point))
            {
                // invert Y
                point.Y = height - point.Y;

                return point;
            }
            return null;
        }
        #endregion
        public virtual bool CanAddPoints 
        { 
            // Always true in this class; subclasses may override it.
            get { return true; } 
        }

        public Padding PointExtent 
        { 
            get; protected set; 
        }

        protected virtual void PaintCurve(PaintEventArgs e, PointCurve curve)
        {
            var g = e.Graphics;
            var drawingPoints = curve.GetDrawingPoints(Base.Viewport);
            if (drawingPoints == null || drawingPoints.Count == 0)
                return;

            var sm = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The cubic shape is used only for exactly two points, matching the cubic case of
            // GetCurveValue.
            if (curve.Count == 2 && curve.Cubic)
                PaintCubicTopLine(e, drawingPoints.ToArray(), curve.Active, curve.Color);
            else
                PaintTopLine(e, drawingPoints.ToArray(), curve.Active, curve.Color);

            PaintPoints(e, drawingPoints, curve.Active, curve.Color, GetSelectedDrawingPoint(Base.Viewport, curve));

            g.SmoothingMode = sm;
        }

        protected virtual void PaintTopLine(PaintEventArgs e, Point[] drawingPoints, bool active, Color color)
        {
            var g = e.Graphics;
            if (drawingPoints == null || drawingPoints.Length < 2)
                return;

            // Active curves are drawn 2 pixels wide and inactive ones 1 pixel wide.
            var width = active ? 2.0f : 1.0f;
            using (var mainPen = new Pen(color, width))
            {
                g.DrawLines(mainPen, drawingPoints);
            }
        }

        protected virtual void PaintCubicTopLine(PaintEventArgs e, Point[] drawingPoints, bool active, Color color)
        {
            var g = e.Graphics;
            var width = active ? 2.0f : 1.0f;
            using (var mainPen = new Pen(color, width))
            {
                for (int i = 1; i < drawingPoints.Length; ++i)
                {
                    var curve = GetCubicSegment(drawingPoints[i - 1], drawingPoints[i]);

                    if (curve.Length > 1)
                        g.DrawLines(mainPen, curve);
                }
            }
        }

        protected virtual void PaintPoints(PaintEventArgs e, IEnumerable<Point> drawingPoints, bool active, Color color, Point? selectedPoint)
        {
            var g = e.Graphics;
            var oldRegion = g.Clip;
            var clipBounds = g.ClipBounds;
            var extendedClipBounds = g.ClipBounds;
            extendedClipBounds = new RectangleF(extendedClipBounds.X - PointExtent.Left, extendedClipBounds.Y - PointExtent.Top,
                extendedClipBounds.Width + PointExtent.Horizontal, extendedClipBounds.Height + PointExtent.Vertical);
            // The clip is widened by PointExtent so handles centred on the clip edge are not cut,
            // and the old region is restored at the end.
            g.Clip = new Region(extendedClipBounds);

            // Inactive curves get no handles at all.
            if (active)
            {
                using (var pen = new Pen(color, 1.55f))
                {
                    using (var brushInactive = new SolidBrush(ControlPaint.Dark(color, 0.15f)))
                    {
                        using (var brushActive = new SolidBrush(color))
                        {
                            foreach (var point in drawingPoints)
                            {
                                // Handles are drawn only for points inside the original clip
                                // bounds; the selected one is filled with the full colour, the
                                // rest with the colour darkened by 0.15.
                                if (clipBounds.Contains(point))
                                {
                                    var size = PointExtent;
                                    if (selectedPoint.HasValue && selectedPoint.Value == point)
                                        g.FillEllipse(brushActive, point.X - size.Left, point.Y - size.Top, size.Horizontal, size.Vertical);
                                    else
                                        g.FillEllipse(brushInactive, point.X - size.Left, point.Y - size.Top, size.Horizontal, size.Vertical);
                                    g.DrawEllipse(pen, point.X - size.Left, point.Y - size.Top, size.Horizontal, size.Vertical);
                                }
                            }
                        }
                    }
                }
            }
            g.Clip = oldRegion;
        }

        private Point[] GetCubicSegment(Point p1, Point p2)
        {
            // Produces one point per pixel column from p1.X to p2.X, which relies on p2.X not
            // being less than p1.X, as sorted drawing points give. When both X values match, num
            // is 1, p2 overwrites p1, and PaintCubicTopLine skips the single-point result.
            var num = 1 + (p2.X - p1.X);
            var points = new Point[num];
            points[0] = p1;
            points[num - 1] = p2;

            var dx = (double)p2.X - p1.X;
            var dy = (double)p2.Y - p1.Y;
            var cube = (double)(dx * dx * dx);

            // With p1 (0, 0) and p2 (10, 100), i = 5 gives 125 * 100 / 1000 + 0 = 12.5, truncated
            // to 12, so values grow slowly near p1 and steepen towards p2. The other branch
            // mirrors this from p2: with p1 (0, 100) and p2 (10, 0), i = 5 also gives 12.
            if (dy > 0)
            {
                for (int i = 1; i < num - 1; ++i)
                {
                    var xx = (double)(i);
                    var part = xx * xx * xx;

                    points[i].X = i + p1.X;
                    points[i].Y = (int)(part * dy / cube + p1.Y);
                }
            }
            else
            {
                dy = -dy;

                for (int i = 1; i < num - 1; ++i)
                {
                    var xx = (double)(dx - i);
                    var part = xx * xx * xx;

                    points[i].X = i + p1.X;
                    points[i].Y = (int)(part * dy / cube + p2.Y);
                }
            }
            return points;
        }

        public bool GetPointAt(Point mousePos, Viewport viewport, out PointCurve curve, out int pointIndex)
        {
            // invert because we render flipped
            mousePos.Y = (int)(viewport.ViewSize.Height + 0.5) - mousePos.Y;

            // Curves are searched last to first, and every curve is checked regardless of Visible
            // or Active; the returned index refers to Points in stored order, not sorted order.
            foreach (var currentCurve in Curves.Reverse())
            {
                var currentPoints = currentCurve.Points.ToArray();
                for (int i = 0; i < currentPoints.Length; ++i)
                {
                    var point1 = Point.Round(viewport.NativeToView(currentPoints[i]));

                    if (IsPositionWithinDrawingPoint(mousePos, currentCurve, point1))
                    {
                        curve = currentCurve;
                        pointIndex = i;
                        return true;
                    }
                }
            }

            curve = null;
            pointIndex = -1;
            return false;
        }
        /// <summary>
        /// Point to visualize
        /// </summary>
        public PointF? GhostPoint
        {
            get
            {
                return m_ghostPoint;
            }
            set
            {
                // Setting only stores the value: no event is raised and nothing is invalidated
                // here.
                if (m_ghostPoint == value)
                    return;

                m_ghostPoint = value;
            }
        }

        protected virtual bool IsPositionWithinDrawingPoint(Point mousePos, PointCurve currentCurve, Point drawingPoint)
        {
            var pointRect = new Rectangle();

            // check if within top point area
            pointRect.X = drawingPoint.X - PointExtent.Left;
            pointRect.Y = drawingPoint.Y - PointExtent.Top;
            // The +1 makes both edges inclusive, because Rectangle.Contains excludes the right and
            // bottom edges; with PointExtent 4 the box covers 4 pixels on either side of the
            // centre.
            pointRect.Width = PointExtent.Horizontal + 1;
            pointRect.Height = PointExtent.Vertical + 1;

            if (pointRect.Contains(mousePos))
                return true;

            return false;
        }
    }
}
