using System.Drawing;

namespace calnera.browser.drawing
{
    public partial class PolylineAnnotationFigure
    {
        private int[] m_forcedDrawPointIndices;
        private Color m_forcedPointColor = Color.Yellow;

        /// <summary>Indices of points marked with a square of <see cref="ForcedPointColor"/> (e.g. the points on the shown plane); null for none.</summary>
        public int[] ForcedDrawPointIndices
        {
            get { return m_forcedDrawPointIndices; }
            set
            {
                m_forcedDrawPointIndices = value;
                Invalidate();
            }
        }

        public Color ForcedPointColor
        {
            get { return m_forcedPointColor; }
            set
            {
                m_forcedPointColor = value;
                Invalidate();
            }
        }

        private void DrawForcedPoints(Graphics graphics)
        {
            int[] indices = m_forcedDrawPointIndices;
            Point[] points = Points;
            if (indices == null || indices.Length == 0)
                return;
            using (Brush brush = new SolidBrush(m_forcedPointColor))
            {
                foreach (int i in indices)
                {
                    if (i >= 0 && i < points.Length)
                        graphics.FillRectangle(brush, points[i].X - EndPointMarkerSize, points[i].Y - EndPointMarkerSize, 2 * EndPointMarkerSize + 1, 2 * EndPointMarkerSize + 1);
                }
            }
        }
    }
}
