/*
 * Smooths a triangle mesh in place with n plain Laplacian steps. Each pass gathers, per vertex, a
 * uniform or cotangent-weighted sum of neighbour positions. It then moves the vertex toward the
 * weighted average by lambda. There is no acceptance check, so every pass is kept. Normals are
 * rebuilt once after the last pass.
 */
using System;
using System.Threading.Tasks;
using SharpDX;

namespace calnera.eve.meshing
{
    internal static class Laplacian
    {
        /// <summary>
        /// Any type other than Uniform takes the cotangent path. The helpers clear both scratch
        /// arrays, so they can be reused across passes.
        /// </summary>
        public static void Smooth(SmoothType type, Vertex[] vertices, Face[] faces, int n, float lambda)
        {
            float[] weights = new float[vertices.Length];
            Vector3[] weightedSum = new Vector3[vertices.Length];

            for (int i = 0; i < n; i++)
            {
                if (type == SmoothType.Uniform)
                    ComputeLaplacianUniformCore(vertices, faces, weights, weightedSum);
                else
                    ComputeLaplacianCotanCore(vertices, faces, weights, weightedSum);

                SmoothCore(vertices, weights, weightedSum, lambda);
            }

            RecomputeNormalsCore(vertices, faces);
        }

        /// <summary>
        /// Area-weighted vertex normals: each face's unnormalized edge cross product is added to
        /// its three vertices, then each sum is normalized.
        /// </summary>
        private static void RecomputeNormalsCore(Vertex[] vertices, Face[] faces)
        {
            for (int i = 0; i < vertices.Length; i++) vertices[i].Normal = Vector3.Zero;

            foreach (Face face in faces)
            {
                Vector3 v = vertices[face.V1].Position - vertices[face.V0].Position;
                Vector3 w = vertices[face.V2].Position - vertices[face.V0].Position;
                Vector3 cross = Vector3.Cross(v, w);

                vertices[face.V0].Normal += cross;
                vertices[face.V1].Normal += cross;
                vertices[face.V2].Normal += cross;
            }

            for (int i = 0; i < vertices.Length; i++) vertices[i].Normal = Vector3.Normalize(vertices[i].Normal);
        }


        /// <summary>
        /// Each edge gets half the cotangent of the opposite angle from every adjacent face, and
        /// faces with area under 1e-6 are skipped.
        /// </summary>
        private static void ComputeLaplacianCotanCore(Vertex[] vertices, Face[] faces, float[] weights,
            Vector3[] weightedSum)
        {
            Array.Clear(weights, 0, weights.Length);
            Array.Clear(weightedSum, 0, weightedSum.Length);

            foreach (Face face in faces)
            {
                Vector3 e0 = vertices[face.V1].Position - vertices[face.V0].Position;
                Vector3 e1 = vertices[face.V2].Position - vertices[face.V1].Position;
                Vector3 e2 = vertices[face.V0].Position - vertices[face.V2].Position;

                Vector3 e1_neg = -e1;
                Vector3 e2_neg = -e2;

                float faceArea = 0.5f * Vector3.Cross(e0, e2_neg).Length();
                if (faceArea < 1e-6f) continue;

                float cotanW2 = Vector3.Dot(e2_neg, e0) / Vector3.Cross(e2_neg, e0).Length();
                float cotanW0 = Vector3.Dot(-e0, e1) / Vector3.Cross(-e0, e1).Length();
                float cotanW1 = Vector3.Dot(e1_neg, e2) / Vector3.Cross(e1_neg, e2).Length();

                cotanW0 *= .5f;
                cotanW1 *= .5f;
                cotanW2 *= .5f;

                weightedSum[face.V0] += vertices[face.V1].Position * cotanW1;
                weightedSum[face.V1] += vertices[face.V0].Position * cotanW1;

                weightedSum[face.V1] += vertices[face.V2].Position * cotanW2;
                weightedSum[face.V2] += vertices[face.V1].Position * cotanW2;

                weightedSum[face.V2] += vertices[face.V0].Position * cotanW0;
                weightedSum[face.V0] += vertices[face.V2].Position * cotanW0;

                weights[face.V0] += cotanW1 + cotanW0;
                weights[face.V1] += cotanW1 + cotanW2;
                weights[face.V2] += cotanW2 + cotanW0;
            }
        }

        /// <summary>
        /// Each face credits every vertex with its winding successor and one unit of weight.
        /// </summary>
        private static void ComputeLaplacianUniformCore(Vertex[] vertices, Face[] faces, float[] weights,
            Vector3[] weightedSum)
        {
            Array.Clear(weights, 0, weights.Length);
            Array.Clear(weightedSum, 0, weightedSum.Length);
            foreach (Face face in faces)
            {
                weights[face.V0]++;
                weights[face.V1]++;
                weights[face.V2]++;

                weightedSum[face.V0] += vertices[face.V1].Position;
                weightedSum[face.V1] += vertices[face.V2].Position;
                weightedSum[face.V2] += vertices[face.V0].Position;
            }
        }

        /// <summary>
        /// Example: lambda 0.5, a vertex at (0,0,0) and a neighbour average of (2,0,0) give a
        /// Laplacian of (2,0,0) and a new position of (1,0,0). Vertices with near-zero weight do
        /// not move. Each iteration reads only its own vertex and the precomputed sums, so the
        /// in-place update does not depend on iteration order.
        /// </summary>
        private static void SmoothCore(Vertex[] vertices, float[] weights, Vector3[] weightSum, float lambda)
        {
            Parallel.For(0, vertices.Length, i =>
            {
                if (!MathUtil.NearEqual(weights[i], 0))
                {
                    Vector3 p = vertices[i].Position;
                    Vector3 laplacianI = weightSum[i] / weights[i] - p;
                    vertices[i].Position = p + lambda * laplacianI;
                }
            });
        }
    }
}
