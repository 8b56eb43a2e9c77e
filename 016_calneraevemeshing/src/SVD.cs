/*
 * Solves a symmetric 3x3 linear system in the least-squares sense through an eigen-decomposition.
 * GetSymmetricSVD diagonalizes A with cyclic Jacobi rotations, accumulating them in V;
 * GetPseudoInverse rebuilds V·diag(1/λ)·Vᵀ while zeroing the reciprocals of near-zero or huge
 * eigenvalues, so rank-deficient systems still give a finite answer. SolveSymmetric chains the two
 * and reports the squared residual.
 */
using SharpDX;
using System;

namespace calnera.eve.meshing
{
    internal static class SVD
    {
        /// <summary>
        /// Epsilon is both the relative stopping tolerance for the Jacobi sweeps and the cutoff for
        /// discarding eigenvalues; Sweeps caps the number of rotation passes.
        /// </summary>
        public const float Epsilon = 1e-6f;
        public const int Sweeps = 4;

        public static float SolveSymmetric(Matrix3x3 A, Vector3 b, out Vector3 x)
        {
            Matrix3x3 VTAV;
            Matrix3x3 V;
            GetSymmetricSVD(A, out VTAV, out V);

            Matrix3x3 Pinv;
            GetPseudoInverse(VTAV, V, out Pinv);

            // A and Pinv are both symmetric, so the row-vector multiply of Vector3.Transform
            // equals the matrix-times-vector product.
            x = Vector3.Transform(b, Pinv);
            return CalculateError(A, x, b);
        }

        public static float CalculateError(Matrix3x3 A, Vector3 x, Vector3 b)
        {
            // Returns |Ax − b|², which is zero when b lies in the range of A; QEFSolver.Solve
            // passes this on as its own result.
            Vector3 error = Vector3.Transform(x, A) - b;
            return Vector3.Dot(error, error);
        }

        private static void GetSymmetricSVD(Matrix3x3 A, out Matrix3x3 VTAV, out Matrix3x3 V)
        {
            // Only the upper triangle of A is read; mirroring it makes VTAV exactly symmetric
            // before any rotation.
            VTAV = NewSymmetricMatrix(A);
            V = Matrix3x3.Identity;
            // The tolerance scales with the matrix, so e.g. a norm of 100 stops sweeping once the
            // off-diagonal norm is at most 1e-4.
            float delta = Epsilon * FrobeniusNorm(VTAV);

            // Each rotation zeroes one off-diagonal pair but can refill the other two, hence
            // repeated sweeps; four sweeps bound the work even if the tolerance is not reached.
            for (int i = 0; i < Sweeps && IsNotDiagonalized(VTAV, delta); ++i)
            {
                Rotate12(ref VTAV, ref V);
                Rotate13(ref VTAV, ref V);
                Rotate23(ref VTAV, ref V);
            }
        }

        private static float Reciprocal(float x)
        {
            // Treats |x| below 1e-6 or above 1e6 as a singular direction and returns 0 for it;
            // e.g. eigenvalues (2, 1e-8, 0) give (0.5, 0, 0).
            return (Math.Abs(x) >= Epsilon) && (Math.Abs(1.0f / x) >= Epsilon)
                 ? 1.0f / x : 0.0f;
        }

        private static void GetPseudoInverse(Matrix3x3 D, Matrix3x3 V, out Matrix3x3 Pinv)
        {
            float d11 = Reciprocal(D.M11);
            float d22 = Reciprocal(D.M22);
            float d33 = Reciprocal(D.M33);

            // Entry (i, j) is the sum over k of V[i,k]·d_k·V[j,k], that is V·diag(d)·Vᵀ, which is
            // symmetric.
            Pinv = new Matrix3x3(
                V.M11 * d11 * V.M11 + V.M12 * d22 * V.M12 + V.M13 * d33 * V.M13,    // 1
                V.M11 * d11 * V.M21 + V.M12 * d22 * V.M22 + V.M13 * d33 * V.M23,    // 2
                V.M11 * d11 * V.M31 + V.M12 * d22 * V.M32 + V.M13 * d33 * V.M33,    // 3
                V.M21 * d11 * V.M11 + V.M22 * d22 * V.M12 + V.M23 * d33 * V.M13,    // 4
                V.M21 * d11 * V.M21 + V.M22 * d22 * V.M22 + V.M23 * d33 * V.M23,    // 5
                V.M21 * d11 * V.M31 + V.M22 * d22 * V.M32 + V.M23 * d33 * V.M33,    // 6
                V.M31 * d11 * V.M11 + V.M32 * d22 * V.M12 + V.M33 * d33 * V.M13,    // 7
                V.M31 * d11 * V.M21 + V.M32 * d22 * V.M22 + V.M33 * d33 * V.M23,    // 8
                V.M31 * d11 * V.M31 + V.M32 * d22 * V.M32 + V.M33 * d33 * V.M33);   // 9
        }

        private static float FrobeniusNorm(Matrix3x3 A)
        {
            return (float)Math.Sqrt(
                A.M11 * A.M11 + A.M12 * A.M12 + A.M13 * A.M13 +
                A.M21 * A.M21 + A.M22 * A.M22 + A.M23 * A.M23 +
                A.M31 * A.M31 + A.M32 * A.M32 + A.M33 * A.M33);
        }

        private static bool IsNotDiagonalized(Matrix3x3 A, double delta)
        {
            // Norm of all six off-diagonal entries, compared against the scaled tolerance from
            // GetSymmetricSVD.
            return (Math.Sqrt(A.M12 * A.M12 + A.M13 * A.M13 + A.M21 * A.M21 +
                              A.M23 * A.M23 + A.M31 * A.M31 + A.M32 * A.M32) > delta);
        }

        private static Matrix3x3 NewSymmetricMatrix(Matrix3x3 A)
        {
            return new Matrix3x3(A.M11, A.M12, A.M13, A.M12, A.M22, A.M23, A.M13, A.M23, A.M33);
        }

        private static Matrix3x3 NewSymmetricMatrix(float M11, float M12, float M13, float M22, float M23, float M33)
        {
            return new Matrix3x3(M11, M12, M13, M12, M22, M23, M13, M23, M33);
        }

        private static void Rotate12(ref Matrix3x3 VTAV, ref Matrix3x3 V)
        {
            // An exact zero needs no rotation, and returning early also leaves V untouched.
            if (VTAV.M12 == 0.0f)
                return;

            float c, s;
            Schur2_Rot12(ref VTAV, out c, out s);
            Givens_PostRot12(ref V, c, s);
        }

        private static void Rotate13(ref Matrix3x3 VTAV, ref Matrix3x3 V)
        {
            if (VTAV.M13 == 0.0f)
                return;

            float c, s;
            Schur2_Rot13(ref VTAV, out c, out s);
            Givens_PostRot13(ref V, c, s);
        }

        private static void Rotate23(ref Matrix3x3 VTAV, ref Matrix3x3 V)
        {
            if (VTAV.M23 == 0.0f)
                return;

            float c, s;
            Schur2_Rot23(ref VTAV, out c, out s);
            Givens_PostRot23(ref V, c, s);
        }

        private static void CalcSymmetricGivensCoefficients(float a_pp, float a_pq, float a_qq, out float c, out float s)
        {
            if (a_pq == 0.0f)
            {
                c = 1.0f;
                s = 0.0f;
                return;
            }

            // tan is the smaller-magnitude root of t² + 2τt − 1 = 0, so |tan| ≤ 1 and the rotation
            // is at most 45 degrees, which keeps the update stable; for a_pp = a_qq = 1 and a_pq =
            // 1, τ = 0, tan = 1 and c = s = 1/√2.
            float tau = (a_qq - a_pp) / (2.0f * a_pq);
            float stt = (float)Math.Sqrt(1.0f + tau * tau);
            float tan = 1.0f / (tau >= 0.0f ? tau + stt : tau - stt);
            c = 1.0f / (float)Math.Sqrt(1.0f + tan * tan);
            s = tan * c;
        }

        private static void Schur2_Rot12(ref Matrix3x3 M, out float c, out float s)
        {
            CalcSymmetricGivensCoefficients(M.M11, M.M12, M.M22, out c, out s);

            float cc = c * c;
            float ss = s * s;
            // With c = s = 1/√2 on [[1,1],[1,1]], mix is 1, so the new diagonal becomes 0 and 2,
            // the eigenvalues, and M12 becomes 0.
            float mix = 2.0f * c * s * M.M12;

            M = NewSymmetricMatrix(
                cc * M.M11 - mix + ss * M.M22,   // 1
                0.0f,                           // 2
                c * M.M13 - s * M.M23,          // 3
                ss * M.M11 + mix + cc * M.M22,   // 5
                s * M.M13 + c * M.M23,          // 6
                M.M33);                         // 9
        }

        private static void Schur2_Rot13(ref Matrix3x3 M, out float c, out float s)
        {
            CalcSymmetricGivensCoefficients(M.M11, M.M13, M.M33, out c, out s);

            float cc = c * c;
            float ss = s * s;
            float mix = 2.0f * c * s * M.M13;

            M = NewSymmetricMatrix(
                cc * M.M11 - mix + ss * M.M33,   // 1
                c * M.M12 - s * M.M23,          // 2
                0.0f,                           // 3
                M.M22,                          // 5
                s * M.M12 + c * M.M23,          // 6
                ss * M.M11 + mix + cc * M.M33);   // 9
        }

        private static void Schur2_Rot23(ref Matrix3x3 M, out float c, out float s)
        {
            CalcSymmetricGivensCoefficients(M.M22, M.M23, M.M33, out c, out s);

            float cc = c * c;
            float ss = s * s;
            float mix = 2.0f * c * s * M.M23;

            M = NewSymmetricMatrix(
                M.M11,                          // 1
                c * M.M12 - s * M.M13,          // 2
                s * M.M12 + c * M.M13,          // 3
                cc * M.M22 - mix + ss * M.M33,   // 5
                0.0f,                           // 6
                ss * M.M22 + mix + cc * M.M33);   // 9
        }

        private static void Givens_PostRot12(ref Matrix3x3 M, float c, float s)
        {
            // Multiplies V on the right by the rotation: column 1 becomes c·col1 − s·col2 and
            // column 2 becomes s·col1 + c·col2, so V's columns converge to eigenvectors matching
            // VTAV's diagonal.
            M = new Matrix3x3(
                c * M.M11 - s * M.M12, s * M.M11 + c * M.M12, M.M13,    // 1 2 3
                c * M.M21 - s * M.M22, s * M.M21 + c * M.M22, M.M23,    // 4 5 6
                c * M.M31 - s * M.M32, s * M.M31 + c * M.M32, M.M33);   // 7 8 9
        }

        private static void Givens_PostRot13(ref Matrix3x3 M, float c, float s)
        {
            M = new Matrix3x3(
                c * M.M11 - s * M.M13, M.M12, s * M.M11 + c * M.M13,    // 1 2 3
                c * M.M21 - s * M.M23, M.M22, s * M.M21 + c * M.M23,    // 4 5 6
                c * M.M31 - s * M.M33, M.M32, s * M.M31 + c * M.M33);   // 7 8 9
        }

        private static void Givens_PostRot23(ref Matrix3x3 M, float c, float s)
        {
            M = new Matrix3x3(
                M.M11, c * M.M12 - s * M.M13, s * M.M12 + c * M.M13,    // 1 2 3
                M.M21, c * M.M22 - s * M.M23, s * M.M22 + c * M.M23,    // 4 5 6
                M.M31, c * M.M32 - s * M.M33, s * M.M32 + c * M.M33);   // 7 8 9
        }
    }
}
