/*
 * Smooths a triangle mesh in place with repeated bi-Laplacian steps. Each pass builds a Laplacian
 * vector per vertex, using uniform or cotangent weights. It then takes the uniform Laplacian of
 * those vectors and moves every vertex against the result by lambda. The candidate positions go
 * into a scratch array first and are kept only if the summed squared face cross products have not
 * grown past the given ratio; otherwise iteration stops. The scratch arrays are allocated once and
 * cleared inside the helpers, so the helpers must run in the order Smooth calls them. Vertex
 * normals are rebuilt once at the end.
 */
using System;
using System.Threading.Tasks;
using SharpDX;

namespace calnera.eve.meshing
{
    public static class BiLaplacian
    {
        /// <summary>
        /// n is the number of passes. A maxSurfaceAreaMetricRatio of 0 turns off the growth check,
        /// because the break below also needs a nonzero ratio. Faces are only read.
        /// </summary>
        public static void Smooth(SmoothType type, Vertex[] vertices, Face[] faces, int n, float lambda,
            float maxSurfaceAreaMetricRatio)
        {
            // Only the Position of these entries is written and read back.
            Vertex[] newVertices = new Vertex[vertices.Length];

            float[] weights = new float[vertices.Length];
            Vector3[] dL0 = new Vector3[vertices.Length];
            Vector3[] dLn = new Vector3[vertices.Length];

            // Baseline for the first check. It is replaced by each accepted pass's metric, so the
            // ratio compares consecutive accepted meshes rather than comparing against the input.
            float surfaceAreaMetric_old = CalculateSurfaceAreaMetric(vertices, faces);

            for (int iter = 0; iter < n; iter++)
            {
                // ComputeLaplacianOfLaplacian clears the shared weights array that this call
                // fills, so dL0 must be complete before that second call.
                ComputeLaplacian(type, vertices, faces, weights, dL0);
                ComputeLaplacianOfLaplacian(vertices, faces, weights, dL0, dLn);

                CalculateNewVertexPositions(vertices, newVertices, dLn, lambda);
                float surfaceAreaMetric_new = CalculateSurfaceAreaMetric(newVertices, faces);
                // A rejected candidate leaves vertices as they were after the last accepted pass.
                // Example: old metric 2, new metric 3 and ratio 1.2 give 1.5 > 1.2, so the loop
                // breaks. With a ratio of 0, any candidate is accepted.
                if (!IsCandidateMeshValid(surfaceAreaMetric_old, surfaceAreaMetric_new,
                    maxSurfaceAreaMetricRatio) && maxSurfaceAreaMetricRatio != 0)
                    break;

                // Only positions are copied back; normals stay stale until the final recompute.
                for (int i = 0; i < vertices.Length; i++)
                    vertices[i].Position = newVertices[i].Position;

                surfaceAreaMetric_old = surfaceAreaMetric_new;
            }

            // Runs once after the loop, even when n is 0 or the first pass was rejected.
            RecomputeNormalsCore(vertices, faces);
        }

        /// <summary>
        /// Rejects the candidate when either metric is essentially zero, meaning a collapsed mesh
        /// or a baseline too small to divide by. It also rejects when the new metric exceeds the
        /// old one times the ratio.
        /// </summary>
        private static bool IsCandidateMeshValid(float surfaceAreaMetric_old, float surfaceAreaMetric_new,
            float maxSurfaceAreaMetricRatio)
        {
            if (surfaceAreaMetric_old < 1e-6f)
            {
                return false;
            }

            if (surfaceAreaMetric_new <= 1e-6f) return false;

            if (surfaceAreaMetric_new / surfaceAreaMetric_old > maxSurfaceAreaMetricRatio)
                return false;

            return true;
        }

        /// <summary>
        /// Sums the squared length of each face's edge cross product, which equals four times the
        /// squared face area; no square root is taken.
        /// </summary>
        private static float CalculateSurfaceAreaMetric(Vertex[] vertices, Face[] faces)
        {
            float surfaceAreaMetric = 0;
            foreach (Face face in faces)
            {
                Vector3 cross = CalculateFaceCross(vertices, face);
                surfaceAreaMetric += cross.LengthSquared();
            }

            return surfaceAreaMetric;
        }

        /// <summary>
        /// Each face adds its unnormalized cross product to all three of its vertices, so larger
        /// faces weigh more, and the face winding decides the direction.
        /// </summary>
        private static void RecomputeNormalsCore(Vertex[] vertices, Face[] faces)
        {
            for (int i = 0; i < vertices.Length; i++) vertices[i].Normal = Vector3.Zero;

            foreach (Face face in faces)
            {
                Vector3 cross = CalculateFaceCross(vertices, face);

                vertices[face.V0].Normal += cross;
                vertices[face.V1].Normal += cross;
                vertices[face.V2].Normal += cross;
            }

            for (int i = 0; i < vertices.Length; i++) vertices[i].Normal = Vector3.Normalize(vertices[i].Normal);
        }

        /// <summary>
        /// Cross product of edges V0→V1 and V0→V2; its length is twice the triangle area.
        /// </summary>
        private static Vector3 CalculateFaceCross(Vertex[] vertices, Face face)
        {
            Vector3 p0 = vertices[face.V0].Position;

            Vector3 v = vertices[face.V1].Position - p0;
            Vector3 w = vertices[face.V2].Position - p0;

            Vector3 cross = Vector3.Cross(v, w);
            return cross;
        }

        /// <summary>
        /// For each face, takes half the cotangent of each corner angle and credits it to the edge
        /// opposite that corner. An edge shared by two faces therefore ends with (cot α + cot β)/2.
        /// cotanW2 belongs to the angle at V0 (edge V1–V2), cotanW0 to V1 (edge V2–V0) and cotanW1
        /// to V2 (edge V0–V1). Example: V0=(0,0,0), V1=(1,0,0), V2=(0,1,0) give cotanW2=0 and
        /// cotanW0=cotanW1=0.5. That adds 1 to weights[V0] and 0.5 to each of V1 and V2.
        /// </summary>
        private static void ComputeCotanWeights(Vertex[] vertices, Face[] faces, float[] weights, Vector3[] weightedSum)
        {
            foreach (Face face in faces)
            {
                Vector3 e0 = vertices[face.V1].Position - vertices[face.V0].Position;
                Vector3 e1 = vertices[face.V2].Position - vertices[face.V1].Position;
                Vector3 e2 = vertices[face.V0].Position - vertices[face.V2].Position;

                Vector3 e1_neg = -e1;
                Vector3 e2_neg = -e2;

                float faceArea = 0.5f * Vector3.Cross(e0, e2_neg).Length();
                // Faces with area under 1e-6 add no neighbours and no weight, and skipping them
                // avoids dividing by a near-zero cross length.
                if (faceArea < 1e-6f) continue;

                // Each cotangent is the dot product over the cross length of the two edges leaving
                // the same corner. Obtuse angles give negative values.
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
        /// Each face credits every vertex with its successor in the face winding (V0 gets V1, V1
        /// gets V2, V2 gets V0) and one unit of weight. The weights therefore end as counts of
        /// incident faces.
        /// </summary>
        private static void ComputeUniformWeights(Vertex[] vertices, Face[] faces, float[] weights,
            Vector3[] weightedSum)
        {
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
        /// Leaves dL0[i] as the weighted neighbour average minus the vertex position. Example:
        /// weight 2 and sum (2,0,0) at a vertex at the origin give (1,0,0).
        /// </summary>
        private static void ComputeLaplacian(SmoothType type, Vertex[] vertices, Face[] faces, float[] weights,
            Vector3[] dL0)
        {
            Array.Clear(weights, 0, weights.Length);
            Array.Clear(dL0, 0, dL0.Length);

            switch (type)
            {
                case SmoothType.Uniform:
                    ComputeUniformWeights(vertices, faces, weights, dL0);
                    break;
                case SmoothType.Cotan:
                    ComputeCotanWeights(vertices, faces, weights, dL0);
                    break;
            }

            // Each iteration reads and writes only index i, so the iterations are independent.
            Parallel.For(0, vertices.Length, i =>
            {
                // A near-zero weight, as for a vertex in no non-degenerate face, yields a zero
                // vector instead of a division by near-zero.
                if (!MathUtil.NearEqual(weights[i], 0))
                {
                    Vector3 p = vertices[i].Position;
                    dL0[i] = dL0[i] / weights[i] - p;
                }
                else
                {
                    dL0[i] = Vector3.Zero;
                }
            });
        }

        /// <summary>
        /// Applies the uniform scheme to dL0 whatever the SmoothType: each vertex averages the dL0
        /// of its winding successors and subtracts its own dL0.
        /// </summary>
        private static void ComputeLaplacianOfLaplacian(Vertex[] vertices, Face[] faces, float[] weights, Vector3[] dL0,
            Vector3[] dLn)
        {
            Array.Clear(weights, 0, weights.Length);
            Array.Clear(dLn, 0, dLn.Length);

            foreach (Face face in faces)
            {
                weights[face.V0]++;
                weights[face.V1]++;
                weights[face.V2]++;

                dLn[face.V0] += dL0[face.V1];
                dLn[face.V1] += dL0[face.V2];
                dLn[face.V2] += dL0[face.V0];
            }

            Parallel.For(0, vertices.Length, i =>
            {
                if (!MathUtil.NearEqual(weights[i], 0))
                    dLn[i] = dLn[i] / weights[i] - dL0[i];
                else
                    dLn[i] = Vector3.Zero;
            });
        }

        /// <summary>
        /// Moves each vertex opposite its bi-Laplacian by lambda, reading only from vertices so the
        /// result can be checked before it is accepted.
        /// </summary>
        private static void CalculateNewVertexPositions(Vertex[] vertices, Vertex[] new_vertices, Vector3[] dL,
            float lambda)
        {
            Parallel.For(0, vertices.Length, i =>
            {
                Vector3 p = vertices[i].Position;
                new_vertices[i].Position = p - lambda * dL[i];
            });
        }
    }
}
