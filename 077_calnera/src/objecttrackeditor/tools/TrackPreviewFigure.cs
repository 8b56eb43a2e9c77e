/*
 * Shows the track preview as an open two-point line from P1 to P2. Each setter refreshes the
 * points only when the value changes.
 */
using System;
using System.Drawing;
using calnera.browser.drawing;

namespace calnera.objecttrackeditor.tools
{
    class TrackPreviewFigure : PolylineAnnotationFigure
    {
        public static Color DefaultColor = Color.White;
        Point m_p1;
        Point m_p2;

        public TrackPreviewFigure()
            : base(0)
        {
            ForegroundColor = DefaultColor;
            LineWidth = 2;
            Closed = false;

            m_p1 = Point.Empty;
            m_p2 = Point.Empty;
        }

        public Point P1
        {
            get { return m_p1; }
            set
            {
                if (!m_p1.Equals(value))
                {
                    m_p1 = value;
                    UpdatePoints();
                }
            }
        }

        public Point P2
        {
            get { return m_p2; }
            set
            {
                if (!m_p2.Equals(value))
                {
                    m_p2 = value;
                    UpdatePoints();
                }
            }
        }

        protected void UpdatePoints()
        {
            // Point.Empty is (0,0), so the points stay unset until both ends differ from it; an
            // end that lies exactly at the origin never counts as set.
            if (m_p1.IsEmpty || m_p2.IsEmpty)
                return;

            Points = new Point[] 
            { 
                    m_p1, m_p2
            };
        }



    }
}
