/*
 * Splits a trace into subsets of linked parts by a breadth-first walk over edges and component
 * connections. GetConnectedComponents starts a walk at each node not yet covered.
 * GetConnectedComponent collects the nodes, components, edges and connections it reaches into one
 * set, and that set becomes a TraceSubset. The extraction type decides which directions and kinds
 * of links are followed, but nodes in nodesToFollow are followed whatever the type.
 */
using calnera.objectstore.trace;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    public class TraceConnectedComponentExtractor
    {
        /// <summary>
        /// A finished subset's nodes go into connectedParts, so a node already reached from an
        /// earlier start never begins a second walk.
        /// </summary>
        public static TraceSubset[] GetConnectedComponents(AugmentedTrace trace)
        {
            List<TraceSubset> comps = new List<TraceSubset>();
            HashSet<TraceBase> connectedParts = new HashSet<TraceBase>();

            foreach (TraceNode node in trace.Trace.Components.SelectMany(comp => comp.Nodes))
            {
                if (connectedParts.Contains(node))
                    continue;

                TraceSubset comp = GetConnectedComponent(trace, node, ExtractionConnectionType.All);
                comps.Add(comp);
                connectedParts.UnionWith(comp.Components.SelectMany(comp => comp.Nodes));
            }

            return comps.ToArray();
        }

        public static TraceSubset GetConnectedComponent(AugmentedTrace trace, TraceNode node, ExtractionConnectionType type, ISet<TraceNode> nodesToFollow = null)
        {
            var parts = new HashSet<TraceBase>();
            bool respectEdges = false;
            bool respectEdgeConnections = false;
            bool respectConnections = false;
            bool respectConnectedComponents = false;
            // A link whose far node is in nodesToFollow is followed even when the flags below
            // would not follow it; with no set, nothing is forced.
            Func<TraceNode, bool> containsMarked = nodesToFollow == null ? (n) => false : (n) => nodesToFollow.Contains(n);

            // The flags are only read in pairs. All follows every edge and connection both ways,
            // Edges follows edges both ways but no connections, Outgoing follows only outgoing
            // edges and outgoing connections, and any other value follows only marked nodes.
            switch (type) // if extraction is of type 'All', then everything is relevant
            {
                case ExtractionConnectionType.All:
                    respectEdges = true;
                    respectEdgeConnections = true;
                    respectConnections = true;
                    respectConnectedComponents = true;
                    break;

                case ExtractionConnectionType.Edges:
                    respectEdges = true;
                    respectEdgeConnections = true;
                    respectConnections = true;
                    break;

                case ExtractionConnectionType.Outgoing:
                    respectEdgeConnections = true;
                    respectConnections = true;
                    respectConnectedComponents = true;
                    break;
            }

            // A node reached by several edges can be queued more than once, yet the loop ends.
            // Each link is recorded before its far node is queued, so it queues at most once, and
            // a repeated node finds all its links already recorded.
            Queue<TraceNode> queue = new Queue<TraceNode>();

            // The start's component is added here because nodes reached over edges do not add
            // their component; only followed connections add the component on their far side.
            parts.Add(node);
            parts.Add(trace.GetComponent(node));
            queue.Enqueue(node);

            while (queue.Count > 0)
            {
                TraceNode comp = queue.Dequeue();

                // handle incoming edges
                foreach (var edge in trace.GetIncomingEdges(comp))
                {
                    if (parts.Contains(edge))
                        continue;

                    // The edge is kept even when its start node is not followed. For example, with
                    // Outgoing an incoming edge from X is in the subset but X is not visited.
                    parts.Add(edge);
                    if ((respectEdges && respectConnections) || containsMarked(edge.StartNode))
                    {
                        parts.Add(edge.StartNode);
                        queue.Enqueue(edge.StartNode);
                    }
                }

                // handle outgoing edges
                foreach (var edge in trace.GetOutgoingEdges(comp))
                {
                    if (parts.Contains(edge))
                        continue;

                    parts.Add(edge);
                    if ((respectEdgeConnections && respectConnections) || containsMarked(edge.EndNode))
                    {
                        parts.Add(edge.EndNode);
                        queue.Enqueue(edge.EndNode);
                    }
                }

                // handle incoming connections
                foreach (var conn in trace.GetIncomingConnections(comp))
                {
                    if (parts.Contains(conn))
                        continue;

                    parts.Add(conn);
                    if ((respectEdges && respectConnectedComponents) || containsMarked(conn.StartNode))
                    {
                        parts.Add(conn.StartNode);
                        parts.Add(conn.StartComponent);
                        queue.Enqueue(conn.StartNode);
                    }
                }

                // handle outgoing connections
                foreach (var conn in trace.GetOutgoingConnections(comp))
                {
                    if (parts.Contains(conn))
                        continue;

                    parts.Add(conn);
                    if ((respectEdgeConnections && respectConnectedComponents) || containsMarked(conn.EndNode))
                    {
                        parts.Add(conn.EndNode);
                        parts.Add(conn.EndComponent);
                        queue.Enqueue(conn.EndNode);
                    }
                }
            }

            return new TraceSubset(trace.Trace, parts);
        }
    }
}
