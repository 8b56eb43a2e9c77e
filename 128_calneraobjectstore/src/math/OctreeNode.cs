/*
 * A tree of nodes with bounds, objects and children, used to file objects at the deepest child
 * that contains them and to query nodes near a box. Add descends only through existing children;
 * the child array is set from outside and defaults to one shared empty array. GetNodesInRange
 * prunes by box distance, while GetAllObjects walks the tree breadth-first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.math
{
    #region Octree

    public class OctreeNode<ObjectType>
    {
        private static OctreeNode<ObjectType>[] EmptyChildList = new OctreeNode<ObjectType>[0];
        public OctreeNodeBounds Bounds { get; set; }

        public IEnumerable<OctreeNodeWithDistance<ObjectType>> GetNodesInRange(OctreeNodeBounds bounds, double maxDistance, bool sortByDistance = true)
        {
            var nodesInRange = new List<OctreeNodeWithDistance<ObjectType>>();
            GetNodesInRange(bounds, maxDistance, nodesInRange);

            if (sortByDistance)
            {
                // OrderBy is stable, so equal distances keep their depth-first discovery order.
                return nodesInRange.OrderBy(node => node.Distance).ToArray();
            }
            return nodesInRange;
        }

        private void GetNodesInRange(OctreeNodeBounds bounds, double maxDistance, ICollection<OctreeNodeWithDistance<ObjectType>> nodesInRange)
        {
            // A node without bounds is skipped together with its whole subtree.
            if (Bounds == null)
            {
                return;
            }

            var distance = Bounds.Distance(bounds);
            // Returning here also skips every child, which stays exact only if children lie inside
            // their parent's bounds.
            if (distance > maxDistance)
            {
                return;
            }

            // Nodes without objects are not reported, but their children are still searched.
            if (Objects.Count > 0)
            {
                nodesInRange.Add(new OctreeNodeWithDistance<ObjectType> { Node = this, Distance = distance });
            }

            foreach (var node in ChildNodes)
            {
                node.GetNodesInRange(bounds, maxDistance, nodesInRange);
            }
        }

        public IEnumerable<ObjectType> GetAllObjects()
        {
            var allNodes = GetAllNodes();

            foreach (var obj in allNodes.SelectMany(node => node.Objects))
            {
                yield return obj;
            }
        }

        private IEnumerable<OctreeNode<ObjectType>> GetAllNodes()
        {
            var queue = new Queue<OctreeNode<ObjectType>>();
            queue.Enqueue(this);

            while (queue.Any())
            {
                var node = queue.Dequeue();
                yield return node;
                foreach (var childNode in node.ChildNodes)
                {
                    queue.Enqueue(childNode);
                }
            }
        }

        /// <summary>
        /// The first child whose bounds pass containsFunction takes the object, so child order
        /// decides overlaps; if no child passes, the object stays in this node.
        /// </summary>
        public void Add(ObjectType obj, Func<OctreeNodeBounds, ObjectType, bool> containsFunction)
        {
            bool foundNode = false;

            foreach (var childNode in ChildNodes)
            {
                if (containsFunction(childNode.Bounds, obj))
                {
                    childNode.Add(obj, containsFunction);
                    foundNode = true;
                    break;
                }
            }

            if (!foundNode)
            {
                Objects.Add(obj);
            }
        }

        /// <summary>
        /// Removes objects throughout the subtree but keeps the node structure and bounds.
        /// </summary>
        public void Clear()
        {
            Objects.Clear();

            foreach (var childNode in ChildNodes)
            {
                childNode.Clear();
            }
        }

        public OctreeNode<ObjectType>[] ChildNodes { get; set; } = OctreeNode<ObjectType>.EmptyChildList;
        public List<ObjectType> Objects { get; set; } = new List<ObjectType>();
    }

    #endregion Octree
}
