/*
 * Represents a node in a graph that holds a data value and links to parent and child nodes.
 * Connect adds a link in both directions and creates the parent and child sets on first use, so
 * either set is null until then, and the count properties treat null as zero. Equality and hashing
 * depend on Id alone, so each set holds at most one node per Id.
 */
using System.Collections.Generic;

namespace calnera.objectstore.featureprovider.graph
{
    public class Node<NodeData>
    {
        public long Id { get; set; }
        public NodeData Data { get; set; }

        public ICollection<Node<NodeData>> Parents { get; private set; }
        public ICollection<Node<NodeData>> Children { get; private set; }

        public bool HasParents => ParentCount > 0;
        public int ParentCount => Parents?.Count ?? 0;

        public bool HasChildren => ChildCount > 0;
        public int ChildCount => Children?.Count ?? 0;

        /// <summary>
        /// Yields the parents first, then the children, so a node that is both a parent and a child
        /// of this node is returned twice.
        /// </summary>
        public IEnumerable<Node<NodeData>> Connections
        {
            get
            {
                if (Parents != null)
                {
                    foreach (var parent in Parents)
                    {
                        yield return parent;
                    }
                }
                if (Children != null)
                {
                    foreach (var child in Children)
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Connecting the same child twice, or a different node with the same Id, adds nothing the
        /// second time because both sets are hash sets keyed on Id.
        /// </summary>
        public void Connect(Node<NodeData> child)
        {
            if (Children == null)
            {
                Children = new HashSet<Node<NodeData>>();
            }

            Children.Add(child);

            if (child.Parents == null)
            {
                child.Parents = new HashSet<Node<NodeData>>();
            }

            child.Parents.Add(this);
        }

        public void Clear()
        {
            Children = null;
            Parents = null;
        }

        public void ClearChildren()
        {
            Children = null;
        }

        public void ClearParents()
        {
            Parents = null;
        }

        public override int GetHashCode()
        {
            // The cast keeps only the low 32 bits of the long Id, so Ids that differ only above
            // that share a hash code, and Equals still tells them apart.
            return (int)Id;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Node<NodeData>;

            if (other == null)
            {
                return false;
            }

            return other.Id == this.Id;
        }
    }
}
