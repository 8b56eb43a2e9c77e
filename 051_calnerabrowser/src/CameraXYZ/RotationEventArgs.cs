using System;
using System.Windows.Media.Media3D;

namespace calnera.browser.CameraXYZ
{
    /// <summary>
    /// A turn of one ring of the spherical slider: the ring's total angle, the part turned by this
    /// step, the drag angle on screen, the axis, and (for the Z ring) the angle the drag started at.
    /// Angles in degrees.
    /// </summary>
    public class RotationEventArgs : EventArgs
    {
        public enum RotationAxisType
        {
            X,
            Y,
            Z
        }

        public RotationEventArgs(double totalRotationAngle, double partialRotationAngle, double dragRotationAngle, RotationAxisType axisType, double startAngle = 0)
        {
            TotalRotationAngle = totalRotationAngle;
            PartialRotationAngle = partialRotationAngle;
            DragRotationAngle = dragRotationAngle;
            AxisType = axisType;
            StartAngle = startAngle;
        }

        public double TotalRotationAngle { get; }

        public double PartialRotationAngle { get; }

        public double DragRotationAngle { get; }

        public RotationAxisType AxisType { get; }

        public double StartAngle { get; }

        /// <summary>The unit vector of the axis turned about.</summary>
        public Vector3D RotationAxis =>
            AxisType == RotationAxisType.X ? new Vector3D(1, 0, 0) :
            AxisType == RotationAxisType.Y ? new Vector3D(0, 1, 0) : new Vector3D(0, 0, 1);
    }
}
