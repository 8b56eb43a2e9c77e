/*
 * Builds and applies 4×4 affine transforms that act on column vectors, with the translation held
 * in column 3. Static factories return new identity, rotation, inverse rotation, scaling, shearing
 * and translation matrices. mult and * compose matrices into new instances, while the indexer and
 * setToIdentity change an instance in place. Points use rows 0–2 including the translation;
 * vectors and extents use only the 3×3 block. Row 3 is never read when transforming, so no
 * perspective divide occurs. The pixel-box overload of transformBox converts to physical units,
 * uses the corner-based box overload and converts back.
 */
using System;
using calnera.objectstore.math;

namespace calnera.data.transformation.geometry
{
    public class TransformationMatrix
    {
        /// <summary>
        /// A fresh instance is all zero, so factories that do not start from the identity must set
        /// [3,3] to 1. Otherwise, in a product T * R, T's translation column would be multiplied by
        /// R[3,3] = 0 and lost.
        /// </summary>
        private double[,] m_matrix = new double[4, 4];

        /// <summary>
        /// Row first, then column; indices outside 0–3 throw IndexOutOfRangeException.
        /// </summary>
        public double this[int i, int j]
        {
            get { return m_matrix[i, j]; }
            set { m_matrix[i, j] = value; }
        }
        
        public static TransformationMatrix getIdentityMatrix()
        {
            var tm = new TransformationMatrix();
            for (int i = 0; i < 4; i++) tm.m_matrix[i, i] = 1.0;
            return tm;
        }

        /// <summary>
        /// Angles are in radians. The entries equal Rx(x)·Ry(y)·Rz(z), so a point is turned about z
        /// first, then y, then x. Example: x=y=0, z=π/2 gives row 0 = (0,-1,0) and row 1 = (1,0,0),
        /// which maps (1,0,0) to (0,1,0).
        /// </summary>
        public static TransformationMatrix getRotationMatrix(double x, double y, double z)
        {
            var tm = new TransformationMatrix();
            double cosdx = Math.Cos(x), sindx = Math.Sin(x);
            double cosdy = Math.Cos(y), sindy = Math.Sin(y);
            double cosdz = Math.Cos(z), sindz = Math.Sin(z);

            tm.m_matrix[0, 0] = cosdy * cosdz;
            tm.m_matrix[0, 1] = -cosdy * sindz;
            tm.m_matrix[0, 2] = sindy;

            tm.m_matrix[1, 0] = sindx * sindy * cosdz + cosdx * sindz;
            tm.m_matrix[1, 1] = -sindx * sindy * sindz + cosdx * cosdz;
            tm.m_matrix[1, 2] = -sindx * cosdy;

            tm.m_matrix[2, 0] = -cosdx * sindy * cosdz + sindx * sindz;
            tm.m_matrix[2, 1] =  cosdx * sindy * sindz + sindx * cosdz;
            tm.m_matrix[2, 2] =  cosdx * cosdy;

            tm.m_matrix[3, 3] = 1.0;

            return tm;
        }

        /// <summary>
        /// The entries equal Rz(-z)·Ry(-y)·Rx(-x), which is the transpose of getRotationMatrix with
        /// the same angles. Applying one after the other therefore returns the original point.
        /// </summary>
        public static TransformationMatrix getInverseRotationMatrix(double x, double y, double z)
        {
            var tm = new TransformationMatrix();

            double cosdx = Math.Cos(-x), sindx = Math.Sin(-x);
            double cosdy = Math.Cos(-y), sindy = Math.Sin(-y);
            double cosdz = Math.Cos(-z), sindz = Math.Sin(-z);

            tm.m_matrix[0, 0] =  cosdy * cosdz;
            tm.m_matrix[0, 1] = -cosdx * sindz + sindx * sindy * cosdz;
            tm.m_matrix[0, 2] =  sindx * sindz + cosdx * sindy * cosdz;

            tm.m_matrix[1, 0] = cosdy * sindz;
            tm.m_matrix[1, 1] = cosdx * cosdz + sindx * sindy * sindz;
            tm.m_matrix[1, 2] = -sindx * cosdz + cosdx * sindy * sindz;

            tm.m_matrix[2, 0] = -sindy;
            tm.m_matrix[2, 1] =  sindx * cosdy;
            tm.m_matrix[2, 2] =  cosdx * cosdy;

            tm.m_matrix[3, 3] = 1.0;

            return tm;
        }

        /// <summary>
        /// A zero factor collapses that axis and a negative one mirrors it; the translation stays
        /// zero.
        /// </summary>
        public static TransformationMatrix getScalingMatrix(double x, double y, double z)
        {
            var tm = getIdentityMatrix();
            tm.m_matrix[0, 0] = x;
            tm.m_matrix[1, 1] = y;
            tm.m_matrix[2, 2] = z;
            return tm;
        }

        /// <summary>
        /// Each name gives row then column. For example, xy at [0,1] adds xy times y to the new x,
        /// so xy=0.5 maps (0,2,0) to (1,2,0).
        /// </summary>
        public static TransformationMatrix getShearingMatrix(double xy, double xz, double yx, double yz, double zx, double zy)
        {
            var tm = getIdentityMatrix();
            tm.m_matrix[0, 1] = xy;
            tm.m_matrix[0, 2] = xz;

            tm.m_matrix[1, 0] = yx;
            tm.m_matrix[1, 2] = yz;

            tm.m_matrix[2, 0] = zx;
            tm.m_matrix[2, 1] = zy;
            return tm;
        }

        public static TransformationMatrix getTranslationMatrix(double x, double y, double z)
        {
            var tm = getIdentityMatrix();
            tm.m_matrix[0, 3] = x;
            tm.m_matrix[1, 3] = y;
            tm.m_matrix[2, 3] = z;
            return tm;
        }


        public void setToIdentity()
        {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    m_matrix[i, j] = (i == j) ? 1 : 0;
        }

        /// <summary>
        /// Returns this·matrix as a new instance and changes neither operand. Applied to a point,
        /// the product performs matrix first and this second, so translation.mult(rotation) rotates
        /// and then translates.
        /// </summary>
        public TransformationMatrix mult(TransformationMatrix matrix)
        {
            var resultMatrix = new TransformationMatrix();

            // Each entry accumulates four products with +=, which relies on the new result
            // starting at zero.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        resultMatrix.m_matrix[i, j] += m_matrix[i, k] * matrix.m_matrix[k, j];

            return resultMatrix;
        }

        /// <summary>
        /// Same order as mult, so m1 * m2 applies m2 first; a null operand throws
        /// NullReferenceException.
        /// </summary>
        public static TransformationMatrix operator *(TransformationMatrix m1, TransformationMatrix m2)
        {
            return m1.mult(m2);
        }

        /// <summary>
        /// Treats the point as (X, Y, Z, 1), so column 3 adds the translation; the double results
        /// are narrowed to float.
        /// </summary>
        public Point3D transformPoint(Point3D point)
        {
            double x = m_matrix[0, 0] * point.X + m_matrix[0, 1] * point.Y + m_matrix[0, 2] * point.Z + m_matrix[0, 3];
            double y = m_matrix[1, 0] * point.X + m_matrix[1, 1] * point.Y + m_matrix[1, 2] * point.Z + m_matrix[1, 3];
            double z = m_matrix[2, 0] * point.X + m_matrix[2, 1] * point.Y + m_matrix[2, 2] * point.Z + m_matrix[2, 3];

            return new Point3D((float)x, (float)y, (float)z);
        }

        public TripletDouble transformPoint(TripletDouble point)
        {
            double tmpX = m_matrix[0, 0] * point.X + m_matrix[0, 1] * point.Y + m_matrix[0, 2] * point.Z + m_matrix[0, 3];
            double tmpY = m_matrix[1, 0] * point.X + m_matrix[1, 1] * point.Y + m_matrix[1, 2] * point.Z + m_matrix[1, 3];
            double tmpZ = m_matrix[2, 0] * point.X + m_matrix[2, 1] * point.Y + m_matrix[2, 2] * point.Z + m_matrix[2, 3];
            return new TripletDouble(tmpX, tmpY, tmpZ);
        }

        /// <summary>
        /// Treats the vector as (X, Y, Z, 0), so translation is skipped and only rotation, scaling
        /// and shearing act.
        /// </summary>
        public Vector3D transformVector(Vector3D vector)
        {
            double x = m_matrix[0, 0] * vector.X + m_matrix[0, 1] * vector.Y + m_matrix[0, 2] * vector.Z;
            double y = m_matrix[1, 0] * vector.X + m_matrix[1, 1] * vector.Y + m_matrix[1, 2] * vector.Z;
            double z = m_matrix[2, 0] * vector.X + m_matrix[2, 1] * vector.Y + m_matrix[2, 2] * vector.Z;

            return new Vector3D((float)x, (float)y, (float)z);
        }

        /// <summary>
        /// Summing absolute terms gives the side lengths of the axis-aligned box that encloses a
        /// box of the given sizes after the 3×3 part; translation is ignored. Example: a 90° turn
        /// about z maps sizes (2,1,0) to (1,2,0).
        /// </summary>
        internal Vector3D transformScalingVector(Vector3D vector)
        {
            double tmpX = Math.Abs(m_matrix[0, 0] * vector.X) + Math.Abs(m_matrix[0, 1] * vector.Y) + Math.Abs(m_matrix[0, 2] * vector.Z);
            double tmpY = Math.Abs(m_matrix[1, 0] * vector.X) + Math.Abs(m_matrix[1, 1] * vector.Y) + Math.Abs(m_matrix[1, 2] * vector.Z);
            double tmpZ = Math.Abs(m_matrix[2, 0] * vector.X) + Math.Abs(m_matrix[2, 1] * vector.Y) + Math.Abs(m_matrix[2, 2] * vector.Z);
            return new Vector3D((float)tmpX, (float)tmpY, (float)tmpZ);
        }

        internal TripletDouble transformScalingVector(TripletDouble vector)
        {
            double tmpX = Math.Abs(m_matrix[0, 0] * vector.X) + Math.Abs(m_matrix[0, 1] * vector.Y) + Math.Abs(m_matrix[0, 2] * vector.Z);
            double tmpY = Math.Abs(m_matrix[1, 0] * vector.X) + Math.Abs(m_matrix[1, 1] * vector.Y) + Math.Abs(m_matrix[1, 2] * vector.Z);
            double tmpZ = Math.Abs(m_matrix[2, 0] * vector.X) + Math.Abs(m_matrix[2, 1] * vector.Y) + Math.Abs(m_matrix[2, 2] * vector.Z);
            return new TripletDouble(tmpX, tmpY, tmpZ);
        }

        /// <summary>
        /// Each bound is moved back half a pixel and multiplied by originPixelSize to give physical
        /// coordinates. It is then transformed as a box, shifted by half an origin pixel, divided
        /// by destinationPixelSize and rounded. Example: with the identity matrix, pixel sizes of 1
        /// and bounds 2..5, the physical range is 1.5..4.5 and the result is 2..5 again.
        /// </summary>
        public BoxInt transformBox(BoxInt boundingBox, TripletDouble originPixelSize, TripletDouble destinationPixelSize)
        {
            var tmpOriginalPhysicalBoundingBox = new BoxDouble(
                (boundingBox.Lower.X - 0.5) * originPixelSize.X, (boundingBox.Lower.Y - 0.5) * originPixelSize.Y, (boundingBox.Lower.Z - 0.5) * originPixelSize.Z,
                (boundingBox.Upper.X - 0.5) * originPixelSize.X, (boundingBox.Upper.Y - 0.5) * originPixelSize.Y, (boundingBox.Upper.Z - 0.5) * originPixelSize.Z);
            tmpOriginalPhysicalBoundingBox = transformBox(tmpOriginalPhysicalBoundingBox);
            // By default Math.Round rounds midpoints to the even integer, so 2.5 gives 2 and 3.5
            // gives 4.
            return new BoxInt(
                (int)Math.Round((tmpOriginalPhysicalBoundingBox.Lower.X + 0.5 * originPixelSize.X) / destinationPixelSize.X),
                (int)Math.Round((tmpOriginalPhysicalBoundingBox.Lower.Y + 0.5 * originPixelSize.Y) / destinationPixelSize.Y),
                (int)Math.Round((tmpOriginalPhysicalBoundingBox.Lower.Z + 0.5 * originPixelSize.Z) / destinationPixelSize.Z),
                (int)Math.Round((tmpOriginalPhysicalBoundingBox.Upper.X + 0.5 * originPixelSize.X) / destinationPixelSize.X),
                (int)Math.Round((tmpOriginalPhysicalBoundingBox.Upper.Y + 0.5 * originPixelSize.Y) / destinationPixelSize.Y),
                (int)Math.Round((tmpOriginalPhysicalBoundingBox.Upper.Z + 0.5 * originPixelSize.Z) / destinationPixelSize.Z));
        }

        /// <summary>
        /// Only the 8 corners are mapped and their extremes kept, so a rotated box yields its
        /// axis-aligned bounds, which are usually larger than the box itself.
        /// </summary>
        public BoxDouble transformBox(BoxDouble boundingBox)
        {
            // Starting at the infinities lets the first corner set every minimum and maximum.
            double tmpMinX = double.PositiveInfinity, tmpMinY = double.PositiveInfinity, tmpMinZ = double.PositiveInfinity;
            double tmpMaxX = double.NegativeInfinity, tmpMaxY = double.NegativeInfinity, tmpMaxZ = double.NegativeInfinity;

            for (int ix = 0; ix < 2; ix++)
                for (int iy = 0; iy < 2; iy++)
                    for (int iz = 0; iz < 2; iz++)
                    {
                        // Each of ix, iy and iz is 0 or 1, choosing either Lower or Lower plus the
                        // box's Width, Height or Depth on that axis.
                        var tmpTriplet = new TripletDouble(
                            boundingBox.Lower.X + ix * boundingBox.Width,
                            boundingBox.Lower.Y + iy * boundingBox.Height,
                            boundingBox.Lower.Z + iz * boundingBox.Depth);
                        var tmpTransformedTriplet = transformPoint(tmpTriplet);
                        tmpMinX = Math.Min(tmpTransformedTriplet.X, tmpMinX);
                        tmpMinY = Math.Min(tmpTransformedTriplet.Y, tmpMinY);
                        tmpMinZ = Math.Min(tmpTransformedTriplet.Z, tmpMinZ);

                        tmpMaxX = Math.Max(tmpTransformedTriplet.X, tmpMaxX);
                        tmpMaxY = Math.Max(tmpTransformedTriplet.Y, tmpMaxY);
                        tmpMaxZ = Math.Max(tmpTransformedTriplet.Z, tmpMaxZ);
                    }
            return new BoxDouble(tmpMinX, tmpMinY, tmpMinZ, tmpMaxX, tmpMaxY, tmpMaxZ);
        }
    }
}
