/*
 * Draws a partial ring: an arc around one coordinate axis that starts at StartAngle and spans
 * AngleChange degrees, as a WPF UIElement3D. Changes to most of its dependency properties call
 * InvalidateModel, and OnUpdateModel then tessellates a mesh and recomputes BoundaryPoints. The
 * mesh is stored in the private Model property, whose callback passes it to Visual3DModel. The
 * cross-section is placed by projecting OriginVector off the axis and scaling it by the two radii,
 * then turned to StartAngle and swept in one-degree steps. freeze and unfreeze toggle IsFrozen;
 * while it is set, the callbacks and OnUpdateModel do nothing.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Point3DCollection = System.Windows.Media.Media3D.Point3DCollection;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace calnera.browser.CameraXYZ
{
    class CircleOverlay : UIElement3D
    {
        /// <summary>
        /// Degrees by which the starting cross-section is turned before the sweep begins.
        /// </summary>
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartAngle", typeof(Double), typeof(CircleOverlay),
                            new PropertyMetadata(0.0, new PropertyChangedCallback(PropertyChanged)));
        /// <summary>
        /// Signed span of the arc in degrees; its sign picks the sweep direction, and 0 gives four
        /// positions and no triangles.
        /// </summary>
        public static readonly DependencyProperty AngleChangeProperty =
            DependencyProperty.Register("AngleChange", typeof(Double), typeof(CircleOverlay),
                            new PropertyMetadata(0.0, new PropertyChangedCallback(PropertyChanged)));
        /// <summary>
        /// Direction from the origin at which the arc begins before StartAngle is applied; only its
        /// part off the axis is used.
        /// </summary>
        public static readonly DependencyProperty OriginVectorProperty =
            DependencyProperty.Register("OriginVector", typeof(Vector3D), typeof(CircleOverlay),
                            new PropertyMetadata(new Vector3D(0,0,1), new PropertyChangedCallback(PropertyChanged)));
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register("Axis", typeof(AxisType), typeof(CircleOverlay),
                 new PropertyMetadata(AxisType.X, new PropertyChangedCallback(PropertyChanged)));
        /// <summary>
        /// Extent of the arc along its axis; default 1.0.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(Double), typeof(CircleOverlay),
                            new PropertyMetadata(1.0, new PropertyChangedCallback(PropertyChanged)));
        public static readonly DependencyProperty MaterialProperty =
            DependencyProperty.Register("Material", typeof(Material), typeof(CircleOverlay),
                new PropertyMetadata(new DiffuseMaterial(), new PropertyChangedCallback(PropertyChanged)));
        public static readonly DependencyProperty BackMaterialProperty =
           DependencyProperty.Register("BackMaterial", typeof(Material), typeof(CircleOverlay),
               new PropertyMetadata(new DiffuseMaterial(), new PropertyChangedCallback(PropertyChanged)));

        /// <summary>
        /// While frozen, changes are dropped rather than queued, so unfreeze does not replay them.
        /// </summary>
        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleOverlay obj = (CircleOverlay)d;
            if (!obj.IsFrozen)
                obj.InvalidateModel();
        }

        public double InnerRadius
        {
            get { return (double)GetValue(InnerRadiusProperty); }
            set { SetValue(InnerRadiusProperty, value); }
        }
        public double OuterRadius
        {
            get { return (double)GetValue(OuterRadiusProperty); }
            set { SetValue(OuterRadiusProperty, value); }
        }
        /// <summary>
        /// InnerRadius and OuterRadius have no change callback, so setting them alone does not
        /// rebuild the mesh. The new values take effect at the next rebuild triggered by another
        /// property.
        /// </summary>
        public static readonly DependencyProperty InnerRadiusProperty =
          DependencyProperty.Register("InnerRadius", typeof(double), typeof(CircleOverlay),
              new PropertyMetadata(1.0));
        public static readonly DependencyProperty OuterRadiusProperty =
          DependencyProperty.Register("OuterRadius", typeof(double), typeof(CircleOverlay),
              new PropertyMetadata(1.1));
        /// <summary>
        /// Private and set only by OnUpdateModel; its callback passes the mesh to Visual3DModel
        /// unless frozen.
        /// </summary>
        private static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(Model3D), typeof(CircleOverlay), new PropertyMetadata(ModelPropertyChanged));
        private static void ModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircleOverlay obj = (CircleOverlay)d;
            if (!obj.IsFrozen)
                ((CircleOverlay)d).Visual3DModel = (Model3D)e.NewValue;
        }


        private Model3D Model
        {
            get { return (Model3D)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Stops new meshes from being built or shown, so the current Visual3DModel stays on
        /// screen.
        /// </summary>
        public void freeze()
        {
            IsFrozen = true;
        }
        public bool IsFrozen { get; private set; } = false;

        /// <summary>
        /// Only clears the flag; the mesh catches up at the next property change or InvalidateModel
        /// call.
        /// </summary>
        public void unfreeze()
        {
            IsFrozen = false;
        }

        /// <summary>
        /// Mesh positions with Z not below 0, refreshed with each mesh; null before the first one.
        /// </summary>
        public Point3DCollection BoundaryPoints;
        /// <summary>
        /// When frozen, the previous Model and BoundaryPoints stay as they are. Model is assigned
        /// before computeBoundaryPoints because that method reads the positions back from it.
        /// </summary>
        protected override void OnUpdateModel()
        {
            if (IsFrozen)
            {
                return;
            }
            GeometryModel3D m = new GeometryModel3D();
            m.Geometry = Tessellate(120);
            m.Material = Material;
            m.BackMaterial = BackMaterial;
            Model = m;
            BoundaryPoints = computeBoundaryPoints();
        }

        /// <summary>
        /// Adds one ring of four points per degree swept, with ring k at Positions 4k to 4k+3. As
        /// in Circle, the cross-section edges 0-1, 1-3, 0-2 and 2-3 are swept to the next ring as
        /// quads. No closing quads are added, so the arc stays open at both ends.
        /// </summary>
        private MeshGeometry3D Tessellate(int num_sides)
        {
            MeshGeometry3D geometry = new MeshGeometry3D();
            var initialPoints = GetInitialPoints();
            // The starting ring is turned before any sweeping, so StartAngle 90 with AngleChange
            // 30 covers 90 to 120 degrees as GetRotatedPoint measures them.
            Point3D point1 = GetRotatedPoint(initialPoints[0],StartAngle);
            Point3D point2 = GetRotatedPoint(initialPoints[1], StartAngle);
            Point3D point3 = GetRotatedPoint(initialPoints[2], StartAngle);
            Point3D point4 = GetRotatedPoint(initialPoints[3], StartAngle);
            geometry.Positions.Add(point1);
            geometry.Positions.Add(point2);
            geometry.Positions.Add(point3);
            geometry.Positions.Add(point4);
            
            // Each step turns by exactly one degree, +1 or -1, whatever the size of AngleChange.
            double sign = AngleChange < 0 ? -1 : 1;
            double angle = 0;
            // Runs while the swept angle is below |AngleChange|, so a fractional span is rounded
            // up. AngleChange 2.5 gives steps ending at 1, 2 and 3 degrees, for 16 positions.
            // AngleChange -2 gives two steps of -1 degree.
            for (int point_counter = 0; Math.Abs(angle) < Math.Abs(AngleChange); point_counter += 4)
            {
                Point3D p1 = GetRotatedPoint(point1, sign);
                Point3D p2 = GetRotatedPoint(point2, sign);
                Point3D p3 = GetRotatedPoint(point3, sign);
                Point3D p4 = GetRotatedPoint(point4, sign);
                geometry.Positions.Add(p1);
                geometry.Positions.Add(p2);
                geometry.Positions.Add(p3);
                geometry.Positions.Add(p4);
                // Axial outer surface:
                geometry.TriangleIndices.Add(point_counter);
                geometry.TriangleIndices.Add(point_counter + 4);
                geometry.TriangleIndices.Add(point_counter + 1);
                geometry.TriangleIndices.Add(point_counter + 4);
                geometry.TriangleIndices.Add(point_counter + 5);
                geometry.TriangleIndices.Add(point_counter + 1);

                // Axial inner surface:
                geometry.TriangleIndices.Add(point_counter + 1);
                geometry.TriangleIndices.Add(point_counter + 5);
                geometry.TriangleIndices.Add(point_counter + 7);
                geometry.TriangleIndices.Add(point_counter + 1);
                geometry.TriangleIndices.Add(point_counter + 7);
                geometry.TriangleIndices.Add(point_counter + 3);

                // Radial outer surface:
                geometry.TriangleIndices.Add(point_counter);
                geometry.TriangleIndices.Add(point_counter + 4);
                geometry.TriangleIndices.Add(point_counter + 6);
                geometry.TriangleIndices.Add(point_counter);
                geometry.TriangleIndices.Add(point_counter + 2);
                geometry.TriangleIndices.Add(point_counter + 6);

                // Radial inner surface:
                geometry.TriangleIndices.Add(point_counter + 2);
                geometry.TriangleIndices.Add(point_counter + 6);
                geometry.TriangleIndices.Add(point_counter + 7);
                geometry.TriangleIndices.Add(point_counter + 2);
                geometry.TriangleIndices.Add(point_counter + 7);
                geometry.TriangleIndices.Add(point_counter + 3);
                // Each step rotates the previous ring, so the one-degree turns add up.
                point1 = p1;
                point2 = p2;
                point3 = p3;
                point4 = p4;
                angle += sign;
            }


            return geometry;
        }

        /// <summary>
        /// Drops OriginVector's component along Axis, normalizes what is left, and scales it by
        /// OuterRadius and InnerRadius for the corners. OriginVector therefore needs a component
        /// off the axis. With the defaults (Axis X, OriginVector (0, 0, 1), Width 1, radii 1 and
        /// 1.1), the corners are (-0.5, 0, 1.1), (0.5, 0, 1.1), (-0.5, 0, 1) and (0.5, 0, 1). For
        /// Z, the corners follow the same different order as in Circle.
        /// </summary>
        private Point3DCollection GetInitialPoints()
        {
            Point3DCollection initialPoints = new Point3DCollection();
            if (Axis == AxisType.Y)
            {
                Vector3D origin = new Vector3D(OriginVector.X, 0, OriginVector.Z);
                origin.Normalize();
                initialPoints.Add(new Point3D(origin.X * OuterRadius, -Width/2, origin.Z*OuterRadius));
                initialPoints.Add(new Point3D(origin.X * OuterRadius, Width / 2, origin.Z * OuterRadius));
                initialPoints.Add(new Point3D(origin.X * InnerRadius, -Width / 2, origin.Z*InnerRadius));
                initialPoints.Add(new Point3D(origin.X * InnerRadius, Width / 2, origin.Z * InnerRadius));
            }
            else if (Axis == AxisType.Z)
            {
                Vector3D origin = new Vector3D(OriginVector.X, OriginVector.Y, 0);
                origin.Normalize();
                initialPoints.Add(new Point3D(origin.X * OuterRadius, origin.Y* OuterRadius, Width / 2));
                initialPoints.Add(new Point3D(origin.X* InnerRadius, origin.Y * InnerRadius, Width / 2));
                initialPoints.Add(new Point3D(origin.X * OuterRadius, origin.Y * OuterRadius, -Width / 2));
                initialPoints.Add(new Point3D(origin.X* InnerRadius, origin.Y * InnerRadius, -Width / 2));
            }
            else
            {
                Vector3D origin = new Vector3D(0, OriginVector.Y, OriginVector.Z);
                origin.Normalize();
                initialPoints.Add(new Point3D(-Width / 2, origin.Y * OuterRadius, origin.Z * OuterRadius));
                initialPoints.Add(new Point3D(Width/2, origin.Y * OuterRadius, origin.Z * OuterRadius));
                initialPoints.Add(new Point3D(-Width / 2, origin.Y * InnerRadius, origin.Z * InnerRadius));
                initialPoints.Add(new Point3D(Width / 2,  origin.Y * InnerRadius, origin.Z * InnerRadius));
            }
            return initialPoints;
        }

        public AxisType Axis
        {
            get { return (AxisType)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        public Material Material
        {
            get { return (Material)GetValue(MaterialProperty); }
            set { SetValue(MaterialProperty, value); }
        }

        public Material BackMaterial
        {
            get { return (Material)GetValue(BackMaterialProperty); }
            set { SetValue(BackMaterialProperty, value); }
        }

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }
        public double AngleChange
        {
            get { return (double)GetValue(AngleChangeProperty); }
            set { SetValue(AngleChangeProperty, value); }
        }
        public Vector3D OriginVector
        {
            get { return (Vector3D)GetValue(OriginVectorProperty); }
            set { SetValue(OriginVectorProperty, value); }
        }
        public Double Width
        {
            get { return (Double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public enum AxisType
        {
            X,
            Y,
            Z
        }

        /// <summary>
        /// Rotates about the Axis line through the origin by the given degrees. For X and the
        /// default branch, the angle is negated first, so a positive angle turns the opposite way
        /// about X to Circle's GetRotatedPoint.
        /// </summary>
        private Point3D GetRotatedPoint(Point3D point, double degree)
        {
            Matrix3D result = new Matrix3D();
            Vector3D rotationAxis;
            switch (Axis)
            {
                case AxisType.X:
                    rotationAxis = new Vector3D(1, 0, 0);
                    degree *= -1;
                    break;
                case AxisType.Y:
                    rotationAxis = new Vector3D(0, 1, 0);
                    break;
                case AxisType.Z:
                    rotationAxis = new Vector3D(0, 0, 1);
                    break;
                default:
                    rotationAxis = new Vector3D(1, 0, 0);
                    degree *= -1;
                    break;
            }
            Quaternion quaternion = new Quaternion(rotationAxis, degree); 
            result.RotateAt(quaternion, new Point3D(0, 0, 0));
            return result.Transform(point);
        }

        /// <summary>
        /// Keeps positions with Z of zero or more; for Axis Z, every point lies at Z = ±Width/2, so
        /// only the +Width/2 face remains.
        /// </summary>
        private Point3DCollection computeBoundaryPoints()
        {
            Point3DCollection points = new Point3DCollection();
            foreach (var point in ((MeshGeometry3D)((GeometryModel3D)this.Model).Geometry).Positions)
                if (!(point.Z < 0))
                    points.Add(point);
            return points;
        }
    }
}
