/*
 * Pairs an octree node with its box distance from a range query, exposing the node's objects
 * directly.
 */
using System.Collections.Generic;

namespace calnera.objectstore.math
{
    public class OctreeNodeWithDistance<ObjectType>
    {
        public double Distance;
        public OctreeNode<ObjectType> Node;

        public IEnumerable<ObjectType> Objects => Node.Objects;

        public OctreeNodeWithDistance()
        {
        }
    }
}
