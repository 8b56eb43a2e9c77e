/*
 * Holds a chosen part of a trace: per-component subsets of nodes and edges, plus the component
 * connections among them. It is built from a set of trace parts. A node can be taken out together
 * with given edges and connections, and the subset can be copied along with a map from each
 * original part to its copy. ToLayout turns it into a standalone normalized layout with fresh ids.
 */
using calnera.objectstore.commands.trace;
using calnera.objectstore.trace;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    public class TraceSubset
    {
        public TraceComponentSubset[] Components { get; private set; }
        public TraceComponentConnection[] ComponentConnections { get; private set; }

        internal TraceSubset(Trace trace, ISet<TraceBase> connectedParts)
        {
            // Components and connections keep the trace's order, and only those in the set are
            // kept. Each component is narrowed to the set by TraceComponentSubset.
            Components = trace.Components.Where(connectedParts.Contains).Select(comp => new TraceComponentSubset(comp, connectedParts)).ToArray();
            ComponentConnections = trace.ComponentConnections.Where(connectedParts.Contains).ToArray();
        }

        internal TraceSubset(TraceComponentSubset[] components, TraceComponentConnection[] connections)
        {
            Components = components;
            ComponentConnections = connections;
        }

        internal void Remove(TraceComponent component, TraceNode node, TraceEdge[] edges, TraceComponentConnection[] connections)
        {
            // Connections are removed first, so they are dropped even when the component is not in
            // this subset.
            ComponentConnections = ComponentConnections.Remove(connections);
            TraceComponentSubset comp = Components.FirstOrDefault(comp => comp.Component == component);
            if (comp == null)
                return;

            var nodes = comp.Nodes.Length;
            var edgs = comp.Edges.Length;
            comp.Nodes = comp.Nodes.Remove(new[] { node });
            comp.Edges = comp.Edges.Remove(edges);

            // Comparing lengths tells whether anything was actually removed, and only then is the
            // component marked incomplete. A component left with no nodes and no edges is then
            // dropped from the subset.
            if (nodes != comp.Nodes.Length || edgs != comp.Edges.Length)
                comp.Complete = false;

            if (comp.Nodes.Length == 0 && comp.Edges.Length == 0)
                Components = Components.Remove(new[] { comp });
        }

        internal TraceSubset Clone(out Dictionary<TraceBase, TraceBase> partMapping)
        {
            Dictionary<TraceBase, TraceBase> mapping = new Dictionary<TraceBase, TraceBase>();
            // The component clones fill mapping, and the connection copies below look up their
            // endpoints in it. An endpoint that was not registered makes the dictionary lookup
            // throw KeyNotFoundException.
            TraceComponentSubset[] comps = Components.Select(comp => comp.Clone(mapping)).ToArray();
            TraceComponentConnection[] connections = ComponentConnections.Select(conn =>
                {
                    // Each copy gets id -1 and a new array holding the same supporting points. It
                    // is also added to the mapping so callers can translate connections too.
                    TraceComponentConnection connCopy = new TraceComponentConnection(-1, mapping[conn.StartComponent] as TraceComponent, mapping[conn.StartNode] as TraceNode,
                        mapping[conn.EndComponent] as TraceComponent, mapping[conn.EndNode] as TraceNode, conn.Directed, (TracePoint[])conn.SupportingPoints.Clone(),
                        conn.Color, conn.ReferenceObjectId);
                    mapping[conn] = connCopy;

                    return connCopy;
                }).ToArray();

            partMapping = mapping;
            return new TraceSubset(comps, connections);
        }

        internal TraceLayout ToLayout(TraceType type)
        {
            // One counter hands out ids in walk order: a component, then its nodes, then its
            // edges, then the next component, with connections last. For example, one component
            // with two nodes and one edge, plus one connection, gets ids 1, nodes 2 and 3, edge 4,
            // connection 5.
            int nextId = 1;
            Dictionary<TraceBase, TraceBase> mapping = new Dictionary<TraceBase, TraceBase>();
            TraceComponent[] components = Components.Select(component =>
            {
                int comp_id = nextId++;
                TraceNode[] nodes = component.Nodes.Select(node =>
                {
                    int node_id = nextId++;
                    TraceNode n = new TraceNode(node_id, node.Position, node.Type, node.Color, node.ReferenceObjectId);
                    // The branch values are not constructor arguments, so they are copied
                    // separately.
                    n.BranchDepth = node.BranchDepth;
                    n.BranchLevel = node.BranchLevel;
                    mapping[node] = n;
                    return n;
                }).ToArray();

                TraceEdge[] edges = component.Edges.Select(edge =>
                {
                    int edge_id = nextId++;
                    // Edge ends are looked up among the nodes copied so far, so both ends must be
                    // nodes of the subset or the lookup throws.
                    TraceEdge e = new TraceEdge(edge_id, mapping[edge.StartNode] as TraceNode, mapping[edge.EndNode] as TraceNode, edge.Directed, edge.SupportingPoints, edge.Color, edge.ReferenceObjectId);
                    return e;
                }).ToArray();

                TraceComponent comp = new TraceComponent(comp_id, nodes, edges, component.Component.Type, component.Component.Color, component.Component.ReferenceObjectId);
                mapping[component.Component] = comp;
                return comp;
            }).ToArray();
            TraceComponentConnection[] connections = ComponentConnections.Select(connection =>
            {
                // Connection endpoints must be components and nodes copied above; a missing one
                // throws KeyNotFoundException.
                TraceComponent startComp = mapping[connection.StartComponent] as TraceComponent;
                TraceNode startNode = mapping[connection.StartNode] as TraceNode;
                TraceComponent endComp = mapping[connection.EndComponent] as TraceComponent;
                TraceNode endNode = mapping[connection.EndNode] as TraceNode;

                int conn_id = nextId++;
                TraceComponentConnection connection2 = new TraceComponentConnection(conn_id, startComp, startNode, endComp, endNode, connection.Directed, connection.SupportingPoints, connection.Color, connection.ReferenceObjectId);
                return connection2;
            }).ToArray();

            TraceLayout layout = new TraceLayout() { Trace = new Trace(components, connections, type, 0) };
            TraceStructureNormalizer.Normalize(layout);
            return layout;
        }
    }
}
