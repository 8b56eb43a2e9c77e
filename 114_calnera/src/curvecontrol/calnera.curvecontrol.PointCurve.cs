/*
 * Holds a curve as an array of points in native coordinates, kept in insertion order and sorted by
 * X only on demand. Add and RemoveAt replace the array with a new one rather than resizing it, so
 * an array obtained from Points earlier keeps its old contents. Writing through the indexer raises
 * PointChanged with a PointChangeEventArgs, and a handler that sets Cancelled makes the setter
 * restore the old value. GetDrawingPoints turns the sorted points into view pixels with Y flipped
 * for rendering, keeping those near the view plus one neighbour on each side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace calnera.curvecontrol
{
    #region PointChangeEventArgs
    public class PointChangeEventArgs : EventArgs
    {
        public PointChangeEventArgs(int index, PointF oldPosition, PointF newPosition)
        {
            Index = index;
            OldPosition = oldPosition;
            NewPosition = newPosition;
            Cancelled = false;
        }

        public PointF OldPosition { get; private set; }
        public PointF NewPosition { get; private set; }
        public int Index { get; private set; }
        /// <summary>
        /// A handler sets this to true to veto the change; the indexer then writes the old position
        /// back.
        /// </summary>
        public bool Cancelled { get; set; }
    }
    #endregion

    /// <summary>
    /// A point curve is a sorted list of points 
    /// ordered by x value.
    /// It does not require ascending points!  
    /// </summary>
    public class PointCurve
    {
        #region Fields
        /// <summary>
        /// Points (0/0 at lower left) 
        /// in native histogram coords
        /// </summary>
        protected PointF[] m_points = null;
        #endregion
        #region Constructors
        public PointCurve()
        {
            Init(new PointF[0]);
        }

        /// <summary>
        /// Every slot starts as the default point (0, 0).
        /// </summary>
        public PointCurve(int size)
        {
            Init(new PointF[size]);
        }

        /// <summary>
        /// The given array becomes the backing store itself, so later writes to it show in the
        /// curve.
        /// </summary>
        public PointCurve(params PointF[] points)
        {
            Init(points);
        }
        #endregion

        /// <summary>
        /// Only the points are copied; Visible, Active, Color, MaxPoints and Cubic keep this
        /// curve's values.
        /// </summary>
        public void CopyFrom(PointCurve other)
        {
            var len = other.m_points.Length;

            m_points = new PointF[len];
            Array.Copy(other.m_points, m_points, len);
        }

        public virtual int IndexOf(PointF p, SizeF epsilon)
        {
            for (int i = 0; i < m_points.Length; ++i)
            {
                var pp = m_points[i];
                // Distances exactly equal to epsilon still match; the first point within range on
                // both axes wins, otherwise -1 is returned.
                if (Math.Abs(p.X - pp.X) > epsilon.Width)
                    continue;
                if (Math.Abs(p.Y - pp.Y) > epsilon.Height)
                    continue;

                return i;
            }
            return -1;
        }

        /// <summary>
        /// Points (0/0 at lower left) 
        /// in native histogram coords
        /// </summary>
        public int ScaledIndexOf(PointF p, SizeF epsilon, Viewport viewport)
        {
            // Example: Size.Width 256 and ScaledSize.Width 512 give scaleX 0.5, so a probe at x =
            // 100 with epsilon 4 becomes x = 50 with epsilon 2 before the search.
            float scaleX = viewport.Size.Width / viewport.ScaledSize.Width;
            float scaleY = viewport.Size.Height / viewport.ScaledSize.Height;

            p.X *= scaleX;
            p.Y *= scaleY;

            epsilon.Width *= scaleX;
            epsilon.Height *= scaleY;

            return IndexOf(p, epsilon);
        }

        public virtual void Add(PointF p)
        {
            // At MaxPoints the point is dropped silently; new points go to the end, not into X
            // order.
            if (m_points.Length >= MaxPoints)
                return;

            var old = m_points;
            var pn = new PointF[old.Length + 1];
            old.CopyTo(pn, 0);
            pn[old.Length] = p;
            m_points = pn;
        }

        public void RemoveAt(int index)
        {
            var old = m_points;
            var pn = new PointF[old.Length - 1];

            // Example: removing index 1 of four points copies old[0] to pn[0] and old[2..3] to
            // pn[1..2].
            if (index > 0)
                Array.Copy(old, 0, pn, 0, index);

            var count = old.Length - index - 1;
            if (count > 0)
                Array.Copy(old, index + 1, pn, index, count);

            m_points = pn;
        }
        #region Properties
        public PointF[] Points
        {
            // Both accessors hand over the live array, so changes made through it or via the
            // setter raise no PointChanged.
            get { return m_points; }
            set { m_points = value; }
        }
        #endregion
        #region Events
        public event EventHandler<PointChangeEventArgs> PointChanged;
        #endregion
        #region Indexer
        public virtual PointF this[int index]
        {
            get { return m_points[index]; }
            set
            {
                var old = m_points[index];
                // Equal positions raise no event. The new value is stored before the handlers run,
                // so they see it in the curve; a cancel restores the old one without a second
                // event.
                if (old == value)
                    return;

                m_points[index] = value;

                var handler = PointChanged;

                if (handler != null)
                {
                    var args = new PointChangeEventArgs(index, old, value);
                    handler(this, args);

                    if (args.Cancelled)
                        m_points[index] = old;
                }
            }
        }
        #endregion
        #region Properties
        public int Count
        {
            get { return m_points.Length; }
        }

        public PointF[] GetSortedPoints()
        {
            // LINQ ordering is stable, so points with equal X keep their insertion order in the
            // new array.
            return (from point in m_points orderby point.X select point).ToArray();
        }

        public List<Point> GetDrawingPoints(Viewport viewport)
        {
            if (m_points == null || m_points.Length == 0)
                return null;

            var sortedPoints = GetSortedPoints();

            Rectangle viewRect = Rectangle.Ceiling(viewport.ViewSize);
            viewRect.X = 0;
            viewRect.Y = 0;
            var height = viewRect.Height;
            // Height is read before inflating so the flip uses the true view height; the 4-pixel
            // margin keeps points lying just outside the edges.
            viewRect.Inflate(4, 4);

            List<Point> intersectedPoints = new List<Point>();

            int leftIndex = -1;
            int rightIndex = -1;

            for (int index = 0; index < sortedPoints.Length; ++index)
            {
                var point1 = Point.Round(viewport.NativeToView(sortedPoints[index]));

                if (viewRect.Contains(point1))
                {
                    // invert y for rendering
                    point1.Y = height - point1.Y;

                    intersectedPoints.Add(point1);
                }

                // leftIndex is the first sorted point right of the inflated left edge and
                // rightIndex the last one left of the right edge. With view width 100 the limits
                // are -4 and 104; view X values -50, 10, 90, 200 give indices 1 and 2, so -50 is
                // inserted before and 200 appended after, letting lines run out of the view.
                if (leftIndex == -1 && point1.X > viewRect.Left)
                    leftIndex = index;
                if (rightIndex < index && point1.X < viewRect.Right)
                    rightIndex = index;
            }

            if (leftIndex > 0)
            {
                var point1 = Point.Round(viewport.NativeToView(sortedPoints[leftIndex - 1]));

                // invert y for rendering
                point1.Y = height - point1.Y;
                intersectedPoints.Insert(0, point1);
            }
            if (rightIndex > -1 && rightIndex < sortedPoints.Length - 1)
            {
                var point1 = Point.Round(viewport.NativeToView(sortedPoints[rightIndex + 1]));

                // invert y for rendering
                point1.Y = height - point1.Y;
                intersectedPoints.Add(point1);
            }

            return intersectedPoints;
        }

        public bool Visible { get; set; }
        public bool Active { get; set; }
        public Color Color { get; set; }
        /// <summary>
        /// Only Add enforces this limit; the constructors and the Points setter accept any length.
        /// </summary>
        public int MaxPoints { get; set; }
        public bool Cubic { get; set; }
        #endregion
        #region Methods
        protected void Init(PointF[] points)
        {
            m_points = points;
            Visible = true;
            Active = true;
            Color = Color.White;
            Cubic = false;
            MaxPoints = 16;
        }
        #endregion
    }
}
