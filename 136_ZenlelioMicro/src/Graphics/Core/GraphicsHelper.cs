using System;
using System.Windows;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>Plane geometry used by the graphic elements.</summary>
    public static class GraphicsHelper
    {
        /// <summary>Rotates the point about the centre by the angle in degrees (clockwise on screen, y down).</summary>
        public static Point RotatePointAngleInDegree(this Point point, double centerX, double centerY, double angleInDegree)
        {
            double radians = angleInDegree * Math.PI / 180.0;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            double dx = point.X - centerX;
            double dy = point.Y - centerY;
            return new Point(centerX + (dx * cos) - (dy * sin), centerY + (dx * sin) + (dy * cos));
        }

        /// <summary>Brings an angle in degrees into the range (-180, 180].</summary>
        public static double NormalizeAngle(double angleInDegree)
        {
            double angle = angleInDegree % 360.0;
            if (angle > 180.0)
            {
                angle -= 360.0;
            }
            else if (angle <= -180.0)
            {
                angle += 360.0;
            }

            return angle;
        }
    }
}
