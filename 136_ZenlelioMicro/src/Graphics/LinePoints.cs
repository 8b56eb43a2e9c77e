/*
 * Mutable pair of WPF points; the readonly getters let reads on readonly instances skip a
 * defensive copy.
 */
using System.Windows;

namespace Zenlelio.Micro.Graphics
{
    public struct LinePoints
    {
        public LinePoints(Point point1, Point point2)
        {
            pj = point1;
            pk = point2;
        }

        public Point Point1
        {
            readonly get { return pj; }
            set { pj = value; }
        }

        public Point Point2
        {
            readonly get { return pk; }
            set { pk = value; }
        }

        private Point pj;

        private Point pk;
    }
}
