using System;
using System.Drawing;
using System.Linq;

namespace calnera.browser.drawing
{
    public partial class PolylineAnnotationFigure
    {
        private Point[] m_zoomBasePoints;

        /// <summary>
        /// The points the figure was drawn with, from which <see cref="Resize"/> scales the shown points (like
        /// PathObjectFigure's ZoomBasePath), so repeated resizing does not add up rounding errors; null resizes the box only.
        /// </summary>
        public Point[] ZoomBasePoints
        {
            get { return m_zoomBasePoints; }
            set { m_zoomBasePoints = value; }
        }

        public override void Resize(Rectangle targetBounds)
        {
            Point[] basePoints = m_zoomBasePoints;
            if (basePoints == null || basePoints.Length == 0)
            {
                base.Resize(targetBounds);
                return;
            }
            // Maps the box of the base points onto the target box.
            Rectangle box = BoundsOf(basePoints);
            double scaleX = (double)targetBounds.Width / box.Width;
            double scaleY = (double)targetBounds.Height / box.Height;
            Points = basePoints.Select(p => new Point(targetBounds.X + (int)Math.Round((p.X - box.X) * scaleX),
                                                      targetBounds.Y + (int)Math.Round((p.Y - box.Y) * scaleY))).ToArray();
        }
    }
}
