using System;
using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace calnera.alignment
{
    /// <summary>
    /// The transformation maps a point of the moving image set onto the base image set, both in
    /// microns: base = Matrix * moving + Offset.
    /// </summary>
    public partial class RegistrationDescriptor
    {
        /// <summary>Back to the identity; no matrix error.</summary>
        protected void clearTransformation()
        {
            m_transformation = new RegistrationTransformation();
            m_lastMatrixError = null;
        }

        /// <summary>
        /// Rotation about X, then Y, then Z (degrees) and scaling of the moving image set about
        /// its center, then the translation (microns): base = A (m - c) + c + t.
        /// </summary>
        protected RegistrationTransformation calculateManualTransformation()
        {
            m_lastMatrixError = null;
            ManualTransformation manual = m_manualTransformation;
            RegistrationTransformation result = new RegistrationTransformation();
            double[,] rotation = RotationMatrix(manual.Rotation ?? new double[3]);
            double[] scaling = manual.Scaling ?? new double[] { 1, 1, 1 };
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    result.Matrix[i, j] = rotation[i, j] * scaling[j];
            double[] center = MovingCenter();
            for (int i = 0; i < 3; i++)
            {
                double ac = 0;
                for (int j = 0; j < 3; j++)
                    ac += result.Matrix[i, j] * center[j];
                result.Offset[i] = (manual.Translation != null ? manual.Translation[i] : 0.0) + center[i] - ac;
            }
            for (int j = 0; j < 3; j++)
            {
                if (scaling[j] == 0)
                    m_lastMatrixError = "A scaling of 0% cannot be used.";
            }
            return result;
        }

        /// <summary>
        /// The affine transformation that maps the moving landmarks best (least squares) onto the
        /// base landmarks, pair by pair in list order. Without landmarks it is the identity. When
        /// all landmarks lie in one plane of constant Z (2D image sets) only X and Y are fitted
        /// and Z is shifted by the mean difference.
        /// </summary>
        protected RegistrationTransformation calculateLandmarkTransformation()
        {
            m_lastMatrixError = null;
            int count = Math.Min(m_baseScopeLandmarkAnnotations.Count, m_movingScopeLandmarkAnnotations.Count);
            if (count == 0)
                return new RegistrationTransformation();
            List<double[]> basePoints = new List<double[]>(count);
            List<double[]> movingPoints = new List<double[]>(count);
            for (int i = 0; i < count; i++)
            {
                basePoints.Add(LandmarkPoint(m_baseScopeLandmarkAnnotations[i]));
                movingPoints.Add(LandmarkPoint(m_movingScopeLandmarkAnnotations[i]));
            }
            RegistrationTransformation result = FitAffine(movingPoints, basePoints);
            if (result == null)
            {
                m_lastMatrixError = "The landmarks do not define a transformation. Please place them so that they do not lie on one line.";
                return new RegistrationTransformation();
            }
            return result;
        }

        /// <summary>
        /// Rotation (degrees, about X, Y, Z), scaling and translation that make up the landmark
        /// transformation, for the manual editor.
        /// </summary>
        public ManualTransformation extractLandmarkTransformation()
        {
            RegistrationTransformation t = validateLandmarkAnnotations() ? calculateLandmarkTransformation() : m_transformation;
            ManualTransformation manual = new ManualTransformation();
            double[,] r = new double[3, 3];
            for (int j = 0; j < 3; j++)
            {
                double norm = Math.Sqrt(t.Matrix[0, j] * t.Matrix[0, j] + t.Matrix[1, j] * t.Matrix[1, j] + t.Matrix[2, j] * t.Matrix[2, j]);
                manual.Scaling[j] = norm;
                for (int i = 0; i < 3; i++)
                    r[i, j] = norm == 0 ? 0 : t.Matrix[i, j] / norm;
            }
            // r = Rz * Ry * Rx
            double sy = Math.Max(-1.0, Math.Min(1.0, -r[2, 0]));
            manual.Rotation[1] = Math.Asin(sy) * 180.0 / Math.PI;
            manual.Rotation[0] = Math.Atan2(r[2, 1], r[2, 2]) * 180.0 / Math.PI;
            manual.Rotation[2] = Math.Atan2(r[1, 0], r[0, 0]) * 180.0 / Math.PI;
            Array.Copy(t.Offset, manual.Translation, 3);
            return manual;
        }

        /// <summary>The center of the moving image set in microns (Z: half its depth).</summary>
        private double[] MovingCenter()
        {
            IImage5D im = MovingScope;
            if (im == null)
                return new double[3];
            System.Drawing.Rectangle bounds = im.Bounds.Bounds2D;
            return new double[]
            {
                0.5 * (bounds.Left + bounds.Right) * im.PixelSize.X,
                0.5 * (bounds.Top + bounds.Bottom) * im.PixelSize.Y,
                0.5 * im.Bounds.SizeZ * im.PixelSize.Z
            };
        }

        private double[] LandmarkPoint(long id)
        {
            calnera.objectstore.math.Point3D p = AnnotationHelper.getAnnotationCenterPointP(m_document, id);
            return new double[] { p.X, p.Y, p.Z };
        }

        internal static double[,] RotationMatrix(double[] degrees)
        {
            double ax = degrees[0] * Math.PI / 180.0, ay = degrees[1] * Math.PI / 180.0, az = degrees[2] * Math.PI / 180.0;
            double[,] rx = { { 1, 0, 0 }, { 0, Math.Cos(ax), -Math.Sin(ax) }, { 0, Math.Sin(ax), Math.Cos(ax) } };
            double[,] ry = { { Math.Cos(ay), 0, Math.Sin(ay) }, { 0, 1, 0 }, { -Math.Sin(ay), 0, Math.Cos(ay) } };
            double[,] rz = { { Math.Cos(az), -Math.Sin(az), 0 }, { Math.Sin(az), Math.Cos(az), 0 }, { 0, 0, 1 } };
            return Multiply(rz, Multiply(ry, rx));
        }

        private static double[,] Multiply(double[,] a, double[,] b)
        {
            double[,] c = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        c[i, j] += a[i, k] * b[k, j];
            return c;
        }

        /// <summary>Least-squares affine fit from -> to; null when the points do not span enough dimensions.</summary>
        internal static RegistrationTransformation FitAffine(IList<double[]> from, IList<double[]> to)
        {
            bool planar = true;
            for (int i = 1; i < from.Count; i++)
            {
                if (from[i][2] != from[0][2] || to[i][2] != to[0][2])
                    planar = false;
            }
            int dims = planar ? 2 : 3;
            int n = dims + 1;
            RegistrationTransformation result = new RegistrationTransformation();
            for (int row = 0; row < dims; row++)
            {
                double[,] a = new double[n, n];
                double[] b = new double[n];
                for (int p = 0; p < from.Count; p++)
                {
                    double[] x = new double[n];
                    for (int k = 0; k < dims; k++)
                        x[k] = from[p][k];
                    x[dims] = 1.0;
                    for (int r = 0; r < n; r++)
                    {
                        for (int c = 0; c < n; c++)
                            a[r, c] += x[r] * x[c];
                        b[r] += x[r] * to[p][row];
                    }
                }
                double[] solution = Solve(a, b);
                if (solution == null)
                    return null;
                for (int k = 0; k < 3; k++)
                    result.Matrix[row, k] = k < dims ? solution[k] : 0.0;
                result.Offset[row] = solution[dims];
            }
            if (planar)
            {
                double dz = 0;
                for (int p = 0; p < from.Count; p++)
                    dz += to[p][2] - from[p][2];
                result.Offset[2] = dz / from.Count;
            }
            return result;
        }

        /// <summary>Gaussian elimination with partial pivoting; null for a (nearly) singular system.</summary>
        private static double[] Solve(double[,] a, double[] b)
        {
            int n = b.Length;
            double scale = 0;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    scale = Math.Max(scale, Math.Abs(a[i, j]));
            if (scale == 0)
                return null;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                }
                if (Math.Abs(a[pivot, col]) <= 1e-12 * scale)
                    return null;
                if (pivot != col)
                {
                    for (int c = 0; c < n; c++)
                    {
                        double t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t;
                    }
                    double tb = b[col]; b[col] = b[pivot]; b[pivot] = tb;
                }
                for (int r = col + 1; r < n; r++)
                {
                    double f = a[r, col] / a[col, col];
                    for (int c = col; c < n; c++)
                        a[r, c] -= f * a[col, c];
                    b[r] -= f * b[col];
                }
            }
            double[] x = new double[n];
            for (int r = n - 1; r >= 0; r--)
            {
                double s = b[r];
                for (int c = r + 1; c < n; c++)
                    s -= a[r, c] * x[c];
                x[r] = s / a[r, r];
            }
            return x;
        }
    }
}
