/*
 * Solves small dense linear systems and gives a projected length in 3D. The 2×2 solver multiplies
 * by Matrix22's inverse. The general square solver eliminates on copies of its inputs. The
 * symmetric 3×3 solver removes the last unknown by hand and falls back to the general solver when
 * A[2,2] is zero. The array solvers signal a singular system by leaving X null instead of
 * throwing.
 */
using System;

namespace calnera.objectstore.math
{
    public static class Algebra
    {
        /// <summary>
        /// Multiplies the right-hand side by the inverse matrix. Example: x+y=3 and x−y=1 give the
        /// inverse (0.5,0.5;0.5,−0.5), so x = 3·0.5+1·0.5 = 2 and y = 3·0.5−1·0.5 = 1.
        /// </summary>
        public static void SolveAxPlusByEqualsC(double a1, double b1, double c1, double a2, double b2, double c2, out double x, out double y)
        {
            var matrix = new Matrix22(a1, b1, a2, b2);
            matrix = matrix.Inverse;

            x = c1*matrix.m00 + c2*matrix.m01;
            y = c1*matrix.m10 + c2*matrix.m11;
        }

        /// <summary>
        /// Solves a system of linear equations, represented by a matrix equation AX=B.
        /// </summary>
        /// <param name="A">A matrix/ array of coefficients and variables in a system of organized equations.</param>
        /// <param name="B">A vector that contains a set of numbers/constant terms.</param>
        /// <param name="X">A solution vector that is a solution for a system of organized equations.</param>
        public static void SolveSquareAXEqualsB(double[,] A, double[] B, out double[] X)
        {
            if (A.GetLength(0) != B.Length)
            {
                throw new ArgumentException("Matrix A and vector B have different dimenion.");
            }

            if (A.GetLength(0) != A.GetLength(1))
            {
                throw new ArgumentException("Matrix A has to be a square matrix.");
            }

            X = null;
            // Elimination rewrites A and B in place, so these copies keep the caller's arrays
            // intact; the copy of B is what ends up in X.
            A = (double[,])A.Clone();
            B = (double[])B.Clone();
            var n = A.GetLength(0);
            for (var k = 0; k < n; ++k)
            {
                //pivoting
                for (var col = k; col < n; ++col)
                {
                    // Takes the first row at or below k whose entry in column k is nonzero, and
                    // swaps it together with its B entry into row k.
                    if (A[col, k] != 0.0)
                    {
                        if (col != k)
                        {
                            // swap rows column and row Xcol
                            MatrixExtensions.Swap(A, k, col);
                            VectorExtensions.Swap(B, k, col);
                        }
                        break;
                    }
                }

                // No row has a usable pivot, so the matrix is singular and X stays null.
                if (A[k, k] == 0.0)
                {
                    return;
                }

                if (A[k, k] != 1.0)
                {
                    //Scale the row by 1/a_kk
                    var koef = A[k, k];
                    for (var j = k + 1; j < n; ++j)
                    {
                        A[k, j] /= koef;
                    }
                    A[k, k] = 1.0;
                    B[k] /= (koef);
                }

                //Reduce the other row
                for (var i = k + 1; i < n; ++i)
                {
                    // After every k, A is upper triangular with a unit diagonal, which the
                    // back-substitution below relies on.
                    var koef = A[i, k];
                    for (var j = k + 1; j < n; ++j)
                    {
                        A[i, j] -= (A[k, j] * koef);
                    }
                    A[i, k] = 0.0;
                    B[i] -= (B[k] * koef);
                }
            }

            //Obtein the solution vector
            for (var k = n - 1; k > 0; --k)
            {
                // Back-substitution from the bottom row: each solved B[k] is removed from all rows
                // above it, leaving the solution in B.
                for (var i = k - 1; i >= 0; --i)
                {
                    B[i] -= (B[k] * A[i, k]);
                    A[i, k] = 0.0;
                }
            }
            X = B;
        }

        public static void Solve3x3SymmetrixAXEqualsB(double[,] A, double[] B, out double[] X)
        {
            if (A.GetLength(0) != 3)
            {
                throw new ArgumentOutOfRangeException("Dimension of Matrix A has to be 3.");
            }

            if (A.GetLength(0) != B.Length)
            {
                throw new ArgumentException("Matrix A and vector B have different dimension.");
            }

            if (A.GetLength(0) != A.GetLength(1))
            {
                throw new ArgumentException("Matrix A has to be a square matrix.");
            }

            X = null;
            var A00 = A[0, 0];
            var A01 = A[0, 1];
            var A02 = A[0, 2];
            var A11 = A[1, 1];
            var A12 = A[1, 2];
            var A22 = A[2, 2];
            var B0 = B[0];
            var B1 = B[1];
            var B2 = B[2];

            // The hand elimination below divides by A22, so a zero sends the full matrix, rebuilt
            // from the upper-triangle entries, to the general solver.
            if (A22 == 0)
            {
                SolveSquareAXEqualsB(new double[,] { { A00, A01, A02 }, { A01, A11, A12 }, { A02, A12, A22 } }, B, out X);
                return;
            }

            // Taking A22 times each of the first two equations minus a multiple of the third
            // cancels the last unknown. This leaves a 2×2 system with these coefficients, solved
            // by Cramer's rule below.
            var A_B0 = A00 * A22 - A02 * A02;
            var A_B1 = A11 * A22 - A12 * A12;
            var A_B2 = A01 * A22 - A02 * A12;

            var det = A_B0 * A_B1 - A_B2 * A_B2;
            // A singular reduced system leaves X null.
            if (det == 0)
            {
                return;
            }

            var nominatorx = A22 * B0 - A02 * B2;
            var nominatory = A22 * B1 - A12 * B2;

            var x1 = (nominatorx * A_B1 - nominatory * A_B2) / det;
            var x2 = (nominatory * A_B0 - nominatorx * A_B2) / det;
            // This back-substitution divides by A22, which is nonzero at this point.
            var x0 = (B2 - A02 * x1 - A12 * x2 ) / A22;

            X = new double[] {x1, x2, x0};
        }

        /// <summary>
        /// Projects the segment from the line's start to hypothenuseEnd onto the line direction,
        /// giving |h|·cos = dot/|a|. Example: start (0,0,0), direction (2,0,0) and end (3,4,0) give
        /// 6/2 = 3. Angles beyond 90° give negative lengths; a zero-length vector returns 0.
        /// </summary>
        public static double GetLengthAnkathete(Line3D ankathete, Point3D hypothenuseEnd)
        {
            var hypothenuse = new Line3D(ankathete.Point, hypothenuseEnd);

            if (ankathete.Vector.Length == 0 || hypothenuse.Vector.Length == 0)
            {
                return 0;
            }

            var cosAngle = Vector3D.ScalarProduct(ankathete.Vector, hypothenuse.Vector) / (ankathete.Vector.Length * hypothenuse.Vector.Length);
            var ankatheteLength = cosAngle * hypothenuse.Vector.Length;

            return ankatheteLength;
        }
    }
}
