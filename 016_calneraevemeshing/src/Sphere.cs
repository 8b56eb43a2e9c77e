/*
 * Builds a hemisphere, or an ellipsoid cap when scale is not uniform, as vertex and triangle
 * arrays. Rings of segments vertices come from spinning a normal around direction, each new ring
 * is tilted a step further about rotAxis, neighbouring rings are joined by two triangles per
 * column, and one top vertex closes the cap with a fan.
 */
using System.Collections.Generic;
using System.Linq;
using SharpDX;

namespace calnera.eve.meshing
{
    public static class Sphere
    {
        public static MesherResult ProvideHalfSphere(Vector3 position, float radius, Vector3 direction = default, Vector3 scale = default, int segments = 10, Vector3 alignVertex = default)
        {
            int sweeps = segments;
            // Zero vectors mark omitted arguments, so an explicit zero direction, scale or
            // alignVertex behaves as if omitted.
            if (direction == default) direction = Vector3.Up;
            if (scale == default) scale = new Vector3(1, 1, 1);

            Vector3 initialNormal = default;
            if (alignVertex == default) initialNormal = VectorEx.SomeNormal(direction);
            else
            {
                // Dividing by scale undoes the stretch applied to vertices, so the first vertex of
                // the first ring lies toward alignVertex.
                initialNormal = (alignVertex - position) / scale;
                initialNormal.Normalize();
            }
            var rotAxis = Vector3.Cross(direction, initialNormal);

            var meshResult = new MesherResult();
            List<Vertex> vertices = new List<Vertex>();
            List<Face> faces = new List<Face>();
            List<int> sweepIndices = new List<int>();

            var normal = initialNormal;

            List<int> prevSweepIndices;
            for (int i = 0; i < sweeps; ++i)
            {
                prevSweepIndices = new List<int>(sweepIndices);
                sweepIndices.Clear();
                var tempNormal = normal;
                for (int seg = 0; seg < segments; ++seg)
                {
                    tempNormal.Normalize();
                    var vertex = position + tempNormal * scale * radius;
                    vertices.Add(new Vertex(vertex, tempNormal / scale));
                    tempNormal = VectorEx.Rotated(tempNormal, (360f / segments) * 3.1415926535f / 180f, direction);
                    sweepIndices.Add(vertices.Count - 1);
                }
                if (prevSweepIndices.Count > 0)
                {
                    for (int j = 0; j < prevSweepIndices.Count() - 1; ++j)
                    {
                        // Index j of each ring sits at the same angle around direction, so these
                        // two triangles fill the quad between columns j and j+1; the pair after
                        // the loop closes the seam.
                        faces.Add(new Face(prevSweepIndices[j], sweepIndices[j], prevSweepIndices[j + 1]));
                        faces.Add(new Face(sweepIndices[j], sweepIndices[j + 1], prevSweepIndices[j + 1]));
                    }
                    faces.Add(new Face(prevSweepIndices.Last(), sweepIndices.Last(), prevSweepIndices.First()));
                    faces.Add(new Face(sweepIndices.Last(), sweepIndices.First(), prevSweepIndices.First()));
                }

                // Tilt grows by 90/sweeps degrees per ring; with 10 segments the rings sit at 0,
                // 9, ..., 81 degrees and the top vertex supplies the final 90.
                normal = VectorEx.Rotated(normal, (-90f/ sweeps) * 3.1415926535f / 180f, rotAxis);
            }

            var topVertex = position + (direction * scale) * radius;
            vertices.Add(new Vertex(topVertex, direction));

            for (int i = 0; i < sweepIndices.Count() - 1; ++i)
            {
                // The top vertex was appended right after the last ring, so its index is the last
                // ring index plus 1; 10 segments give 101 vertices and 190 faces.
                faces.Add(new Face(sweepIndices[i], sweepIndices.Last() + 1, sweepIndices[i + 1]));
            }
            faces.Add(new Face(sweepIndices.Last(), sweepIndices.Last() + 1, sweepIndices.First()));

            meshResult.Vertices = vertices.ToArray();
            meshResult.Faces = faces.ToArray();
            return meshResult;
        }
    }
}
