/*
 * Stores a triangulated 3D hull as vertices plus, for each vertex, the cyclic list of its
 * neighbour indices. Each pair of consecutive neighbours forms a triangle with that vertex, and
 * the last neighbour wraps around to the first.
 */
using System.Collections.Generic;

namespace calnera.objectstore.math
{
    public class ConvexHull3D
    {
        public List<Point3D> Points { get; init; }
        public List<LinkedList<int>> AdjacencyList { get; init; }

        public ConvexHull3D()
        {
            Points = new List<Point3D>();
            AdjacencyList = new List<LinkedList<int>>();
        }

        public IEnumerable<Triangle3D> GetTriangles()
        {
            for (int current = 0; current < Points.Count; ++current)
            {
                if (AdjacencyList[current].Count != 0)
                {
                    var prev = AdjacencyList[current].Last.Value;
                    foreach (var next in AdjacencyList[current])
                    {
                        // A triangle listed around all three of its vertices is emitted only from
                        // its lowest index, so it appears once. Example: neighbours [1,2,3] of
                        // vertex 0 give (0,3,1), (0,1,2) and (0,2,3).
                        if (current < prev && current < next)
                        {
                            yield return new Triangle3D(Points[current], Points[prev], Points[next]);
                        }

                        prev = next;
                    }
                }
            }
        }

        public IEnumerable<Triangle3D> GetTriangles(int index)
        {
            if (AdjacencyList[index].Count == 0)
            {
                yield break;
            }

            var prev = AdjacencyList[index].Last.Value;
            foreach (var next in AdjacencyList[index])
            {
                yield return new Triangle3D(Points[index], Points[prev], Points[next]);
                prev = next;
            }
        }
    }
}
