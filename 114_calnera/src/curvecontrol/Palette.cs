/*
 * Stores one byte per native x position along with display flags and a colour, and turns the
 * samples inside the view into screen points for drawing a polyline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.curvecontrol
{
    public class Palette
    {
        private byte[] m_values;

        public Palette(int size)
        {
            m_values = new byte[size];
            Visible = true;
            Active = true;
            Color = Color.White;
        }

        public Palette(byte[] values)
        {
            // The array is kept, not copied, so later changes by the caller show up in the curve;
            // the Values setter works the same way.
            m_values = values;
            Visible = true;
            Active = true;
            Color = Color.White;
        }

        /// <summary>
        /// Copies only the sample values into a new array; Visible, Active and Color stay as they
        /// were.
        /// </summary>
        public void CopyFrom(Palette other)
        {
            int i = other.m_values.Length;
            m_values = new byte[i];
            Array.Copy(other.m_values, m_values, i);
        }

        public List<Point>? GetDrawingPoints(Viewport viewport)
        {
            if (m_values == null || m_values.Length == 0)
            {
                return null;
            }
            List<Point> points = new List<Point>();
            // The view's left and right edges are converted to native x and clamped to valid
            // indices, so only visible samples are mapped. A view covering native 10.3 to 50.6
            // over 256 values gives indices 10 to 51.
            int xMin = Math.Max((int)Math.Floor(viewport.ViewToNative(new PointF(0, 0)).X), 0);
            int xMax = Math.Min((int)Math.Ceiling(viewport.ViewToNative(new PointF(viewport.ViewSize.Width, 0)).X),
                m_values.Length - 1);
            for (int i = xMin; i <= xMax; i++)
            {
                PointF point = viewport.NativeToView(new PointF(i, m_values[i]));
                // View Y grows downward, so it is flipped against the view height to put larger
                // values higher on screen.
                point.Y = viewport.ViewSize.Height - point.Y;
                points.Add(Point.Round(point));
            }
            return points;
        }

        public byte[] Values
        {
            get
            {
                return m_values;
            }
            set
            {
                m_values = value;
            }
        }

        public int Size
        {
            get
            {
                return m_values.Length;
            }
        }

        public bool Visible { get; set; }

        public bool Active { get; set; }

        public System.Drawing.Color Color { get; set; }
    }
}
