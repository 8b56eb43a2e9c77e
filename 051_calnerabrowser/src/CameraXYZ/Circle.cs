/*
 * Builds a closed 3D ring around one coordinate axis as a WPF UIElement3D. Changing any of its
 * public dependency properties calls InvalidateModel, and WPF then runs OnUpdateModel. That method
 * tessellates a new mesh, stores it in the private Model property and recomputes BoundaryPoints.
 * Model's change callback hands the mesh to Visual3DModel for rendering. Tessellate takes a
 * four-point rectangular cross-section from GetInitialPoints, rotates it step by step about the
 * axis with GetRotatedPoint, and joins neighbouring cross-sections with quads.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
 
namespace calnera.browser.CameraXYZ
{
    class Circle : UIElement3D
    {
        /// <summary>
        /// Thickness of the ring along its axis for every AxisType; default 0.1.
        /// </summary>
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(Double), typeof(Circle),
                            new PropertyMetadata(0.1, new PropertyChangedCallback(PropertyChanged)));
        /// <summary>
        /// Selects both the cross-section in GetInitialPoints and the rotation axis in
        /// GetRotatedPoint.
        /// </summary>
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register("Axis", typeof(AxisType), typeof(Circle),
                 new PropertyMetadata(AxisType.X, new PropertyChangedCallback(PropertyChanged)));
        public static readonly DependencyProperty MaterialProperty =
            DependencyProperty.Register("Material", typeof(Material), typeof(Circle),
                new PropertyMetadata(new DiffuseMaterial(), new PropertyChangedCallback(PropertyChanged)));
        public static readonly DependencyProperty BackMaterialProperty =
           DependencyProperty.Register("BackMaterial", typeof(Material), typeof(Circle),
               new PropertyMetadata(new DiffuseMaterial(), new PropertyChangedCallback(PropertyChanged)));
        /// <summary>
        /// Distance of the ring's outer edge from the origin; default 1.0.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
           DependencyProperty.Register("Radius", typeof(double), typeof(Circle),
               new PropertyMetadata(1.0, new PropertyChangedCallback(PropertyChanged)));

        /// <summary>
        /// Shared by every public property, so that any change rebuilds the mesh at the next model
        /// update.
        /// </summary>
        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Circle)d).InvalidateModel();
        }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }
        /// <summary>
        /// Private and set only by OnUpdateModel; its callback forwards each new mesh to
        /// Visual3DModel, the model WPF draws.
        /// </summary>
        private static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(Model3D), typeof(Circle), new PropertyMetadata(ModelPropertyChanged));
        private static void ModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Circle)d).Visual3DModel = (Model3D)e.NewValue;
        }


        private Model3D Model
        {
            get { return (Model3D)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Mesh positions with Z not below 0, refreshed on each model update; null until the first
        /// one.
        /// </summary>
        public Point3DCollection BoundaryPoints;

        /// <summary>
        /// Model must be assigned before computeBoundaryPoints runs, because that method reads the
        /// positions back from Model. The ring is always built with 120 segments.
        /// </summary>
        protected override void OnUpdateModel()
        {
            GeometryModel3D m = new GeometryModel3D();
            m.Geometry = Tessellate(Radius, Width, 120);
            m.Material = Material;
            m.BackMaterial = BackMaterial;
            Model = m;
            BoundaryPoints = computeBoundaryPoints();
        }

        /// <summary>
        /// Produces num_sides rings of four points, with ring k at Positions 4k to 4k+3. Within a
        /// ring, the pairs 0-1, 1-3, 0-2 and 2-3 are the edges of the cross-section. Each edge is
        /// swept to the next ring as a quad of two triangles, so every segment adds 8 triangles.
        /// </summary>
        private MeshGeometry3D Tessellate(double radius, double width, int num_sides)
        {
            MeshGeometry3D geometry = new MeshGeometry3D();
            var initialPoints = GetInitialPoints(width, radius);
            Point3D point1 = initialPoints[0];
            Point3D point2 = initialPoints[1];
            Point3D point3 = initialPoints[2];
            Point3D point4 = initialPoints[3];
            geometry.Positions.Add(point1);
            geometry.Positions.Add(point2);
            geometry.Positions.Add(point3);
            geometry.Positions.Add(point4);

            // Both operands are integers, so the step is a whole number of degrees; 360 / 120
            // gives exactly 3.
            double angle = 360 / num_sides;
            // Runs num_sides - 1 times, each time rotating the previous ring by one step. For 120
            // sides, this adds 119 rings at 3 to 357 degrees, for 480 positions in all.
            for (int point_counter = 0; point_counter < (num_sides - 1) * 4; point_counter += 4)
            {

                Point3D p1 = GetRotatedPoint(point1, angle);
                Point3D p2 = GetRotatedPoint(point2, angle);
                Point3D p3 = GetRotatedPoint(point3, angle);
                Point3D p4 = GetRotatedPoint(point4, angle);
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
                geometry.TriangleIndices.Add(point_counter+2);
                geometry.TriangleIndices.Add(point_counter + 6);
                geometry.TriangleIndices.Add(point_counter +7);
                geometry.TriangleIndices.Add(point_counter + 2);
                geometry.TriangleIndices.Add(point_counter + 7);
                geometry.TriangleIndices.Add(point_counter + 3);
                // The new ring becomes the base for the next step, so the rotations accumulate
                // instead of each being computed from the first ring.
                point1 = p1;
                point2 = p2;
                point3 = p3;
                point4 = p4;
            }

            // close the circle
            var last6_index = geometry.Positions.Count - 4;
            // Axial outer surface:
            geometry.TriangleIndices.Add(last6_index);
            geometry.TriangleIndices.Add(0);
            geometry.TriangleIndices.Add(last6_index + 1);
            geometry.TriangleIndices.Add(0);
            geometry.TriangleIndices.Add(1);
            geometry.TriangleIndices.Add(last6_index + 1);

            // Axial inner surface:
            geometry.TriangleIndices.Add(last6_index + 1);
            geometry.TriangleIndices.Add(1);
            geometry.TriangleIndices.Add(3);
            geometry.TriangleIndices.Add(last6_index + 1);
            geometry.TriangleIndices.Add(3);
            geometry.TriangleIndices.Add(last6_index + 3);


            // Radial outer surface:
            geometry.TriangleIndices.Add(last6_index);
            geometry.TriangleIndices.Add(0);
            geometry.TriangleIndices.Add(2);
            geometry.TriangleIndices.Add(last6_index);
            geometry.TriangleIndices.Add(last6_index + 2);
            geometry.TriangleIndices.Add(2);

            // Radial inner surface:
            geometry.TriangleIndices.Add(last6_index + 2);
            geometry.TriangleIndices.Add(2);
            geometry.TriangleIndices.Add(3);
            geometry.TriangleIndices.Add(last6_index + 2);
            geometry.TriangleIndices.Add(3);
            geometry.TriangleIndices.Add(last6_index + 3);
            return geometry;
        }

        /// <summary>
        /// Returns the cross-section at angle 0. For X and Y, the order is the two outer corners at
        /// -width/2 and +width/2 along the axis, then the two inner ones. For Z, it is outer then
        /// inner at +width/2, followed by outer then inner at -width/2. The radial thickness is
        /// 0.05 for X and Y and 0.1 for Z. With the defaults and Axis X, the corners are (-0.05, 0,
        /// 1), (0.05, 0, 1), (-0.05, 0, 0.95) and (0.05, 0, 0.95).
        /// </summary>
        private Point3DCollection GetInitialPoints(double width, double radius)
        {
            Point3DCollection initialPoints = new Point3DCollection();
            if (Axis == AxisType.Y)
            {
                initialPoints.Add(new Point3D(0, -width/2, -radius));
                initialPoints.Add(new Point3D(0, width/2, -radius));
                initialPoints.Add(new Point3D(0, -width/2, -radius + 0.05));
                initialPoints.Add(new Point3D(0, width/2, -radius + 0.05));
            }
            else if (Axis == AxisType.Z)
            {
                initialPoints.Add(new Point3D(0, radius, width/2));
                initialPoints.Add(new Point3D(0, radius - 0.1, width/2));
                initialPoints.Add(new Point3D(0, radius, -width/2));
                initialPoints.Add(new Point3D(0, radius - 0.1, -width/2));
            }
            else
            {
                initialPoints.Add(new Point3D(-width / 2, 0, radius));
                initialPoints.Add(new Point3D(width / 2, 0, radius));
                initialPoints.Add(new Point3D(-width / 2, 0, radius - 0.05));
                initialPoints.Add(new Point3D(width / 2, 0, radius - 0.05));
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
        /// Rotates a point about the Axis line through the origin; WPF's Quaternion constructor
        /// takes the angle in degrees.
        /// </summary>
        private Point3D GetRotatedPoint(Point3D point, double degree)
        {
            // Starts as the identity, and RotateAt adds the rotation about the given centre.
            Matrix3D result = new Matrix3D();
            Vector3D rotationAxis;
            switch (Axis)
            {
                case AxisType.X:
                    rotationAxis = new Vector3D(1, 0, 0);
                    break;
                case AxisType.Y:
                    rotationAxis = new Vector3D(0, 1, 0);
                    break;
                case AxisType.Z:
                    rotationAxis = new Vector3D(0, 0, 1);
                    break;
                default:
                    rotationAxis = new Vector3D(1, 0,  0);
                    break;
            }
            Quaternion quaternion = new Quaternion(rotationAxis,degree);
            result.RotateAt(quaternion,new Point3D(0,0,0));
            return result.Transform(point);
        }

        /// <summary>
        /// Keeps positions with Z of zero or more, read back from Model. For Axis X or Y, this is
        /// the half of the ring on the positive-Z side. For Axis Z, every point lies at Z =
        /// ±width/2, so only the +width/2 face remains.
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
