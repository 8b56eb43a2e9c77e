using System;

namespace calnera.objectstore.math
{
    /// <summary>
    /// All matrices are 4x4 homogeneous and row-major: [row, column], with translation in column 3.
    /// They are meant to multiply column vectors.
    /// </summary>
    public static class TransformationMatrix
    {
        /// <summary>
        /// Returns 4x4 identity matrix.
        /// </summary>
        /// <returns></returns>
        public static double[,] GetIdentityMatrix()
        {
            // new double[4,4] is zero-filled, so only the diagonal needs setting.
            double[,] matrix = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                matrix[i, i] = 1;
            }

            return matrix;
        }

        /// <summary>
        /// Returns matrix for rotation around x, y, z axis by angles given in radians. 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double[,] GetRotationMatrix(double x, double y, double z)
        {
            double[,] matrix = new double[4, 4];

            Double phix = x;
            Double phiy = y;
            Double phiz = z;

            Double cosx = Math.Cos(phix);
            Double sinx = Math.Sin(phix);

            Double cosy = Math.Cos(phiy);
            Double siny = Math.Sin(phiy);

            Double cosz = Math.Cos(phiz);
            Double sinz = Math.Sin(phiz);

            matrix[0, 0] = cosy * cosz;
            matrix[0, 1] = -cosy * sinz;
            matrix[0, 2] = siny;

            matrix[1, 0] = sinx * siny * cosz + cosx * sinz;
            matrix[1, 1] = -sinx * siny * sinz + cosx * cosz;
            matrix[1, 2] = -sinx * cosy;

            matrix[2, 0] = -cosx * siny * cosz + sinx * sinz;
            matrix[2, 1] = cosx * siny * sinz + sinx * cosz;
            matrix[2, 2] = cosx * cosy;

            // The homogeneous corner must be 1, otherwise w becomes 0 after the transform.
            matrix[3, 3] = 1;

            return matrix;
        }

        /// <summary>
        /// Builds the transpose of GetRotationMatrix(x,y,z), computed with the negated angles.
        /// Since a rotation is orthogonal, its transpose is its inverse, so this undoes that
        /// rotation.
        /// </summary>
        public static double[,] GetInverseRotationMatrix(double x, double y, double z)
        {
            double[,] matrix = new double[4, 4];

            // Negating the angle flips the sign of sin only: sin(-a) = -sin(a) and cos(-a) =
            // cos(a).
            Double phix = -x;
            Double phiy = -y;
            Double phiz = -z;

            Double cosx = Math.Cos(phix);
            Double sinx = Math.Sin(phix);

            Double cosy = Math.Cos(phiy);
            Double siny = Math.Sin(phiy);

            Double cosz = Math.Cos(phiz);
            Double sinz = Math.Sin(phiz);

            matrix[0, 0] = cosy * cosz;
            matrix[0, 1] = -cosx * sinz + sinx * siny * cosz;
            matrix[0, 2] = sinx * sinz + cosx * siny * cosz;

            matrix[1, 0] = cosy * sinz;
            matrix[1, 1] = cosx * cosz + sinx * siny * sinz;
            matrix[1, 2] = -sinx * cosz + cosx * siny * sinz;

            matrix[2, 0] = -siny;
            matrix[2, 1] = sinx * cosy;
            matrix[2, 2] = cosx * cosy;

            matrix[3, 3] = 1;

            return matrix;
        }

        /// <summary>
        /// Returns matrix for scaling by x, y, z factors. 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double[,] GetScalingMatrix(double x, double y, double z)
        {
            // A zero factor collapses that axis and makes the matrix non-invertible. A negative
            // factor mirrors the axis.
            double[,] matrix = new double[4, 4];
            matrix[0, 0] = x;
            matrix[1, 1] = y;
            matrix[2, 2] = z;

            matrix[3, 3] = 1;

            return matrix;
        }

        /// <summary>
        /// Returns matrix for shearing along x, y, z-axis.
        /// </summary>
        /// <param name="xy"></param>
        /// <param name="xz"></param>
        /// <param name="yx"></param>
        /// <param name="yz"></param>
        /// <param name="zx"></param>
        /// <param name="zy"></param>
        /// <returns></returns>
        public static double[,] GetShearingMatrix(double xy, double xz, double yx, double yz, double zx, double zy)
        {
            // Starts from identity so the diagonal stays 1. With only xy=2 set, (x,y,z) maps to
            // (x+2y, y, z).
            double[,] matrix = GetIdentityMatrix();

            matrix[0, 1] = xy; // shear x along y
            matrix[0, 2] = xz; // shear x along z
            matrix[1, 0] = yx; // shear y along x
            matrix[1, 2] = yz; // shear y along z
            matrix[2, 0] = zx; // shear z along x
            matrix[2, 1] = zy; // shear z along y

            return matrix;
        }

        /// <summary>
        /// Returns matrix for translation in x, y, z-axis
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static double[,] GetTranslationMatrix(double x, double y, double z)
        {
            double[,] matrix = GetIdentityMatrix();

            // Translation sits in column 3, so it applies only to points with w=1. For example,
            // (1,2,3,1) moved by (5,0,0) gives (6,2,3,1).
            matrix[0, 3] = x;
            matrix[1, 3] = y;
            matrix[2, 3] = z;

            return matrix;
        }
    }
}
