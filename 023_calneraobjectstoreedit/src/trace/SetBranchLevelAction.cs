/*
 * Sets branch levels for chosen trace nodes and shifts their siblings to fit, as an undoable edit.
 * All the work happens in the constructor, which computes both the old and the new level of every
 * affected node. Redo and Undo only apply one array or the other through SetLevels and do not
 * touch the location provider.
 */
using calnera.objectstore.edit.intern;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    class SetBranchLevelAction : IObjectEditAction
    {
        TraceEditSupport m_trace;
        TraceNode[] m_nodes;
        int[] m_oldLevels;
        int[] m_newLevels;

        /// <summary>
        /// When levels is given, it needs at least as many entries as nodes; when it is null, every
        /// listed node gets a target of 0.
        /// </summary>
        public SetBranchLevelAction(TraceEditSupport trace, TraceNode[] nodes, int[] levels = null)
        {
            m_trace = trace;

            //create rearranged template
            var template = new Dictionary<TraceNode, int>();
            for (int i = 0; i < nodes.Length; ++i)
            {
                template[nodes[i]] = levels == null ? 0 : levels[i];
            }

            //save current branch levels
            var oldLevels = new Dictionary<TraceNode, int>();
            var newLevels = new Dictionary<TraceNode, int>();

            foreach (var node in nodes)
            {
                // A node already recorded was handled as a sibling of an earlier node, because
                // siblings are processed as one group under their shared parent.
                if (oldLevels.ContainsKey(node))
                {
                    continue;
                }

                var firstIncoming = trace.Trace.GetIncoming(node).FirstOrDefault();
                //not resolving the connected component is true to the current "behaviour"
                //also, if no levels are given, this section will do nothing because this means reset all levels on a connected component
                if (firstIncoming != null)
                {
                    var outgoing = trace.Trace.GetOutgoing(firstIncoming.StartNode);
                    int newLevel = int.MinValue; //get the maximum target level.

                    //get the lowest old branch level on the table
                    int oldLevel = int.MaxValue;
                    foreach (var edge in outgoing)
                    {
                        if (template.TryGetValue(edge.EndNode, out var targetBranchLevel))
                        {
                            newLevel = Math.Max(newLevel, targetBranchLevel);
                        }
                        else
                        {
                            oldLevel = Math.Min(oldLevel, edge.EndNode.BranchLevel);
                        }
                    }
                    foreach (var edge in outgoing)
                    {
                        if (template.TryGetValue(edge.EndNode, out var target))
                        {
                            newLevels[edge.EndNode] = target;
                        }
                        else
                        {
                            // Siblings not in the template keep their spacing but move up so that
                            // their lowest level sits one above the highest target. Example:
                            // target A=2 and untouched B=0, C=3 give oldLevel 0 and newLevel 2, so
                            // B becomes 3 and C becomes 6.
                            newLevels[edge.EndNode] = edge.EndNode.BranchLevel - oldLevel + newLevel + 1;
                        }
                        oldLevels[edge.EndNode] = edge.EndNode.BranchLevel;
                    }
                }
            }

            m_nodes = oldLevels.Keys.ToArray();
            m_oldLevels = m_nodes.Select(node => oldLevels[node]).ToArray();
            m_newLevels = m_nodes.Select(node => newLevels[node]).ToArray();
        }

        public ObjectEditStateChange Redo()
        {
            m_trace.Trace.SetLevels(m_nodes, m_newLevels);
            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }

        public ObjectEditStateChange Undo()
        {
            m_trace.Trace.SetLevels(m_nodes, m_oldLevels);
            return new ObjectEditStateChange(new IObjectEditSupport[] { m_trace });
        }
    }
}
