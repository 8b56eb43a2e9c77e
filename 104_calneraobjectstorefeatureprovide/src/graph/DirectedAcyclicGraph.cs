/*
 * Stores graph nodes by long id and sorts them into roots without parents and leaves without
 * children, recomputed on every enumeration.
 */
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.featureprovider.graph
{
    public class DirectedAcyclicGraph<NodeData>
    {
        public IDictionary<long, Node<NodeData>> Nodes { get; set; }

        public IEnumerable<Node<NodeData>> RootNodes
        {
            get
            {
                return Nodes.Values.Where<Node<NodeData>>((node) => !node.HasParents);
            }
        }

        public IEnumerable<Node<NodeData>> LeafNodes
        {
            get
            {
                return Nodes.Values.Where<Node<NodeData>>((node) => !node.HasChildren);
            }
        }

        public bool IsEmpty
        {
            // A null node map counts as empty, same as one with no entries.
            get { return Nodes == null || Nodes.Count == 0; }
        }
    }
}
