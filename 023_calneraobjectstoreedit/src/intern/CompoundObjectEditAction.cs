/*
 * Groups several edit actions into one undo step. Redo runs the parts in insertion order and Undo
 * runs them in reverse, and each merges the objects the parts report into one HashSet with the
 * default comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.intern
{
    internal class CompoundObjectEditAction : IObjectEditAction
    {
        private List<IObjectEditAction> m_compoundActions = new List<IObjectEditAction>();

        public bool IsEmpty => m_compoundActions.Count == 0;

        public void AddAction(IObjectEditAction action)
        {
            m_compoundActions.Add(action);
        }

        public ObjectEditStateChange Redo()
        {
            var modifiedObjects = new HashSet<IObjectEditSupport>();

            foreach (var action in m_compoundActions)
            {
                var change = action.Redo();
                modifiedObjects.UnionWith(change.ModifiedObjects);
            }

            // The order of ModifiedObjects follows HashSet enumeration, not the order of the
            // actions that reported them.
            return new ObjectEditStateChange(modifiedObjects.ToArray());
        }

        public ObjectEditStateChange Undo()
        {
            if (m_compoundActions.Count == 0)
            {
                // An empty compound returns an empty change without building a set. Redo has no
                // such shortcut but also yields an empty array when there are no parts.
                return new ObjectEditStateChange(Array.Empty<IObjectEditSupport>());
            }

            var modifiedObjects = new HashSet<IObjectEditSupport>();

            // undo in reverse order
            for (int i = m_compoundActions.Count - 1; i >= 0; i--)
            {
                var change = m_compoundActions[i].Undo();
                modifiedObjects.UnionWith(change.ModifiedObjects);
            }

            return new ObjectEditStateChange(modifiedObjects.ToArray());
        }
    }
}
