/*
 * Moves a subset of one trace into another trace by cloning it once at construction. On Redo the
 * originals are removed from the source trace and the clones are added to the target trace. The
 * clone and the original-to-copy PartMapping come from TraceSubset.Clone. Each direction updates
 * the location provider of the trace it touches before and after changing that trace, then
 * reapplies the branch levels captured in the constructor, and reports both traces as changed.
 */
using calnera.objectstore.edit.intern;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    /// <summary>
    /// Move a component of a trace to another trace/object.
    /// </summary>
    internal class MoveTraceConnectedComponentAction : IObjectEditAction
    {
        /// <summary>
        /// Original-to-clone pairs produced by TraceSubset.Clone, exposed so callers can find the
        /// counterpart of any moved part.
        /// </summary>
        public Dictionary<TraceBase, TraceBase> PartMapping { get; }
        private TraceEditSupport m_sourceTrace;
        private TraceSubset m_sourceComponent;
        private TraceEditSupport m_targetTrace;
        private TraceSubset m_targetComponent;

        private TraceNode[] m_sourceLevelNodes;
        private int[] m_sourceLevels;

        private TraceNode[] m_targetLevelNodes;
        private int[] m_targetLevels;

        public MoveTraceConnectedComponentAction(TraceEditSupport sourceTrace, TraceEditSupport targetTrace, TraceSubset connectedComponent)
        {
            m_sourceTrace = sourceTrace;
            m_targetTrace = targetTrace;
            m_sourceComponent = connectedComponent;
            // The clone is made once here, so every Redo adds the same objects to the target
            // trace.
            m_targetComponent = connectedComponent.Clone(out var partMapping);
            PartMapping = partMapping;

            // Levels are read at construction in component order, one entry per node, and kept as
            // parallel arrays for SetLevels.
            m_sourceLevelNodes = m_sourceComponent.Components.SelectMany(comp => comp.Nodes).ToArray();
            m_sourceLevels = m_sourceLevelNodes.Select(node => node.BranchLevel).ToArray();

            m_targetLevelNodes = m_targetComponent.Components.SelectMany(comp => comp.Nodes).ToArray();
            m_targetLevels = m_targetLevelNodes.Select(node => node.BranchLevel).ToArray();
        }

        public ObjectEditStateChange Redo()
        {
            // remove associations of component in source trace
            m_sourceTrace.LocationProvider.Remove(m_sourceTrace, m_sourceComponent.ComponentConnections);
            foreach (var subSet in m_sourceComponent.Components)
            {
                m_sourceTrace.LocationProvider.Remove(m_sourceTrace, subSet.Edges);
                m_sourceTrace.LocationProvider.Remove(m_sourceTrace, subSet.Nodes);
            }

            // remove component in source trace
            m_sourceTrace.Trace.RemoveConnections(m_sourceComponent.ComponentConnections);
            foreach (var subSet in m_sourceComponent.Components)
            {
                m_sourceTrace.Trace.RemoveEdges(subSet.Edges);
                m_sourceTrace.Trace.RemoveNodes(subSet.Component, subSet.Nodes);
                // Only Complete subsets remove their component from the source trace. Partial ones
                // leave it in place with its remaining parts.
                if (subSet.Complete)
                {
                    m_sourceTrace.Trace.RemoveComponent(subSet.Component);
                }
            }

            // add component to target trace
            foreach (var subSet in m_targetComponent.Components)
            {
                // Unlike the source side, every cloned component is added to the target trace,
                // whatever its Complete flag.
                m_targetTrace.Trace.AddComponent(subSet.Component);
                m_targetTrace.Trace.AddNodes(subSet.Component, subSet.Nodes);
                m_targetTrace.Trace.AddEdges(subSet.Edges);
            }
            m_targetTrace.Trace.AddConnections(m_targetComponent.ComponentConnections);
            // update levels
            m_targetTrace.Trace.SetLevels(m_targetLevelNodes, m_targetLevels);
            // add associations
            foreach (var subSet in m_targetComponent.Components)
            {
                m_targetTrace.LocationProvider.Add(m_targetTrace, subSet.Nodes);
                m_targetTrace.LocationProvider.Add(m_targetTrace, subSet.Edges);
            }
            m_targetTrace.LocationProvider.Add(m_targetTrace, m_targetComponent.ComponentConnections);

            // Both traces are reported because both were modified.
            return new ObjectEditStateChange(m_sourceTrace, m_targetTrace);
        }

        public ObjectEditStateChange Undo()
        {
            // remove associations of component in target trace
            m_targetTrace.LocationProvider.Remove(m_targetTrace, m_targetComponent.ComponentConnections);
            foreach (var subSet in m_targetComponent.Components)
            {
                m_targetTrace.LocationProvider.Remove(m_targetTrace, subSet.Edges);
                m_targetTrace.LocationProvider.Remove(m_targetTrace, subSet.Nodes);
            }

            // remove component in target trace
            m_targetTrace.Trace.RemoveConnections(m_targetComponent.ComponentConnections);
            foreach (var subSet in m_targetComponent.Components)
            {
                m_targetTrace.Trace.RemoveEdges(subSet.Edges);
                m_targetTrace.Trace.RemoveNodes(subSet.Component, subSet.Nodes);
                // Mirrors Redo: every cloned component is taken out of the target trace again.
                m_targetTrace.Trace.RemoveComponent(subSet.Component);
            }

            // add component to source trace
            foreach (var subSet in m_sourceComponent.Components)
            {
                // Source components removed by Redo are restored before nodes are added into them.
                if (subSet.Complete)
                {
                    m_sourceTrace.Trace.AddComponent(subSet.Component);
                }
                m_sourceTrace.Trace.AddNodes(subSet.Component, subSet.Nodes);
                m_sourceTrace.Trace.AddEdges(subSet.Edges);
            }
            m_sourceTrace.Trace.AddConnections(m_sourceComponent.ComponentConnections);
            // update levels
            m_sourceTrace.Trace.SetLevels(m_sourceLevelNodes, m_sourceLevels);
            // add associations
            foreach (var subSet in m_sourceComponent.Components)
            {
                m_sourceTrace.LocationProvider.Add(m_sourceTrace, subSet.Nodes);
                m_sourceTrace.LocationProvider.Add(m_sourceTrace, subSet.Edges);
            }
            m_sourceTrace.LocationProvider.Add(m_sourceTrace, m_sourceComponent.ComponentConnections);

            return new ObjectEditStateChange(m_sourceTrace, m_targetTrace);
        }

    }
}
