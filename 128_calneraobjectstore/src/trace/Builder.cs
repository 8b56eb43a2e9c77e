/*
 * Turns trees of TraceHierarchy points into neuron traces, one TraceLayout per root, whose
 * components are runs of type-compatible points. Chains of single-child points collapse into one
 * edge, with the intermediate points kept as supporting points. A change to an incompatible type
 * starts a new component, joined to its parent by a connection. The id counter and the component
 * and connection lists are instance fields filled during recursion, so enumerations of
 * ExtractTraces must not be interleaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.trace
{
    public class TraceBuilder
    {
        public List<TraceHierarchy> Roots { get; } = new List<TraceHierarchy>();
        /// <summary>
        /// One counter supplies ids for nodes, components, edges and connections alike. Ids are
        /// therefore unique within one trace, but they restart at 0 for the next root.
        /// </summary>
        int m_nextId;
        List<TraceComponent> m_components;
        List<TraceComponentConnection> m_connections;

        /// <summary>
        /// Lazily yields one layout per root and overwrites the Node and Component fields of the
        /// root's hierarchy. pixelSize is passed on to the structural analysis, which reads three
        /// entries, for x, y and z.
        /// </summary>
        public IEnumerable<TraceLayout> ExtractTraces(double[] pixelSize)
        {
            foreach (TraceHierarchy root in Roots)
            {
                m_nextId = 0;
                m_components = new List<TraceComponent>();
                m_connections = new List<TraceComponentConnection>();
                root.Node = new TraceNode(m_nextId++, root.Point, NodeType.Root, 0, 0);
                StartNewComponent(root);

                var result = new TraceLayout();
                result.Trace = new Trace(m_components.ToArray(), m_connections.ToArray(), TraceType.Neuron, 0);
                TraceStructureAnalyzer.InitializeStructuralInformation(result, pixelSize);
                yield return result;
            }
        }

        /// <summary>
        /// The node's Node must already be set. The component is added to m_components only after
        /// recursion, so components started deeper in the tree are listed before their parent.
        /// </summary>
        void StartNewComponent(TraceHierarchy node)
        {
            var nodes = new List<TraceNode>();
            var edges = new List<TraceEdge>();
            nodes.Add(node.Node);
            node.Component = new TraceComponent(m_nextId++, node.Type, 0, 0);
            GatherComponent(node, node, nodes, edges);
            node.Component.Nodes = nodes.ToArray();
            node.Component.Edges = edges.ToArray();
            m_components.Add(node.Component);
        }

        void GatherComponent(TraceHierarchy node, TraceHierarchy child, List<TraceNode> nodes, List<TraceEdge> edges)
        {
            var supportingPoints = new List<TracePoint>();
            // Example: dendrite chain A→B→C→D with D a leaf, starting with node == child == A. A
            // is skipped as a supporting point, B and C are collected, and the loop stops at D
            // because D has no children. The result is one edge A→D with supporting points B and
            // C.
            while (child.Children != null && child.Children.Length == 1 && AreTypesCompatible(node.Type, child.Type) && AreTypesCompatible(node.Type, child.Children[0].Type))
            {
                if (node != child)
                {
                    supportingPoints.Add(child.Point);
                }

                child = child.Children[0];
            }
            if (AreTypesCompatible(node.Type, child.Type))
            {
                // A point whose single child has an incompatible type also reaches this branch,
                // with isLeaf false, so it becomes a Branch node.
                bool isLeaf = (child.Children == null || child.Children.Length == 0);
                // On the initial call node and child are the same point, so no node or edge is
                // created for it.
                if (node != child)
                {
                    child.Node = new TraceNode(m_nextId++, child.Point, isLeaf ? NodeType.Leaf : NodeType.Branch, 0, 0);
                    child.Component = node.Component;
                    nodes.Add(child.Node);
                    edges.Add(new TraceEdge(m_nextId++, node.Node, child.Node, true, supportingPoints.ToArray(), 0, 0));
                }
                if (!isLeaf)
                {
                    foreach (TraceHierarchy newChild in child.Children)
                    {
                        // Each child becomes the start node for its own sub-chain, and all of them
                        // stay in the current component.
                        GatherComponent(child, newChild, nodes, edges);
                    }
                }
            }
            else
            {
                // An incompatible child becomes the root of a new component. supportingPoints is
                // empty here, because after any loop step child is always compatible.
                child.Node = new TraceNode(m_nextId++, child.Point, NodeType.Root, 0, 0);
                StartNewComponent(child);
                m_connections.Add(new TraceComponentConnection(m_nextId++, node.Component, node.Node, child.Component, child.Node, true, supportingPoints.ToArray(), 0, 0));
            }
        }

        /// <summary>
        /// Types are compatible when they are equal, or when they are Dendrite and ApicalDendrite
        /// in either order.
        /// </summary>
        static bool AreTypesCompatible(SemanticType type1, SemanticType type2)
        {
            if (type1 == type2)
            {
                return true;
            }

            switch (type1)
            {
                case SemanticType.Dendrite:
                    return type2 == SemanticType.ApicalDendrite;
                case SemanticType.ApicalDendrite:
                    return type2 == SemanticType.Dendrite;
            }

            return false;
        }
    }

    public class TraceHierarchy
    {
        /// <summary>
        /// Set by TraceBuilder during extraction and overwritten on each run.
        /// </summary>
        internal TraceNode Node;
        internal TraceComponent Component;
        public TracePoint Point { get; }
        public SemanticType Type { get; }
        public TraceHierarchy[] Children { get; private set; }

        public TraceHierarchy(TracePoint point, SemanticType type = SemanticType.Undefined)
        {
            Point = point;
            Type = type;
        }

        /// <summary>
        /// The first call stores the passed array itself. Later calls build a new, concatenated
        /// array.
        /// </summary>
        public void AddChildren(params TraceHierarchy[] children)
        {
            if (Children == null)
            {
                Children = children;
            }
            else
            {
                Children = System.Linq.Enumerable.ToArray<TraceHierarchy>(Children.Concat(children));
            }
        }
    }
}
