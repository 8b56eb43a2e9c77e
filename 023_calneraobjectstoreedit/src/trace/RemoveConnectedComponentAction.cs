/*
 * Removes a connected part of a trace, made of per-component subsets and the connections between
 * components, as an undoable edit. The constructor saves the branch level of every affected node.
 * Redo takes all parts out of the location provider first and then out of the trace. Undo puts
 * them back into the trace, restores levels, and only then registers them with the location
 * provider again.
 */
using calnera.objectstore.edit.intern;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    class RemoveConnectedComponentAction : IObjectEditAction
    {
        TraceEditSupport m_trace;
        TraceSubset m_component;
        TraceNode[] m_oldLevelNodes;
        int[] m_oldLevels;


        public RemoveConnectedComponentAction(TraceEditSupport trace, TraceSubset connectedComponent)
        {
            m_trace = trace;
            m_component = connectedComponent;
            //save current branch levels
            var oldLevels = new Dictionary<TraceNode, int>();

            foreach (var node in m_component.Components.SelectMany(comp => comp.Nodes))
            {
                oldLevels[node] = node.BranchLevel;
            }

            // End nodes of cross-component connections are saved as well, whether or not they are
            // among the subsets' nodes, so Undo can restore their levels.
            foreach (var con in m_component.ComponentConnections)
            {
                oldLevels[con.EndNode] = con.EndNode.BranchLevel;
            }

            m_oldLevelNodes = oldLevels.Keys.ToArray();
            m_oldLevels = m_oldLevelNodes.Select(node => oldLevels[node]).ToArray();
        }

        public ObjectEditStateChange Redo()
        {
            //remove all elements from locationprovider
            m_trace.LocationProvider.Remove(m_trace, m_component.ComponentConnections);
            foreach (var comp in m_component.Components)
            {
                m_trace.LocationProvider.Remove(m_trace, comp.Edges);
                m_trace.LocationProvider.Remove(m_trace, comp.Nodes);
            }

            //remove the elements from the trace object
            m_trace.Trace.RemoveConnections(m_component.ComponentConnections);
            foreach (var comp in m_component.Components)
            {
                m_trace.Trace.RemoveEdges(comp.Edges);
                m_trace.Trace.RemoveNodes(comp.Component, comp.Nodes);
                // The component itself is dropped only when the subset covers all its nodes and
                // edges; otherwise it stays with its remaining parts.
                if (comp.Complete)
                {
                    m_trace.Trace.RemoveComponent(comp.Component);
                }
            }

            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }

        public ObjectEditStateChange Undo()
        {
            //add all elements back into the trace object
            foreach (var comp in m_component.Components)
            {
                if (comp.Complete)
                {
                    // A complete component has to exist again before its nodes can be added to it.
                    m_trace.Trace.AddComponent(comp.Component);
                }
                m_trace.Trace.AddNodes(comp.Component, comp.Nodes);
                m_trace.Trace.AddEdges(comp.Edges);
            }
            m_trace.Trace.AddConnections(m_component.ComponentConnections);
            //reconstruct the branch levels
            m_trace.Trace.SetLevels(m_oldLevelNodes, m_oldLevels);

            //add elements to locationprovider, now that they contain correct branch levels
            foreach (var comp in m_component.Components)
            {
                m_trace.LocationProvider.Add(m_trace, comp.Nodes);
                m_trace.LocationProvider.Add(m_trace, comp.Edges);
            }
            m_trace.LocationProvider.Add(m_trace, m_component.ComponentConnections);

            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }
    }
}
