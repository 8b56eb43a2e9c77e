/*
 * Groups object commands into one undoable step. AddCommand collects child commands and turns off
 * their own events; execute and redo run the children that can execute, in order, and record
 * created, deleted and modified ids from each child that reports a change. Undo runs the children
 * in reverse order. After each pass, DoRaiseEvents sends one batch of added, changed and removed
 * notifications built from those ids, with created and deleted swapped on undo. Redo clears the
 * recorded ids first, and undo does nothing until execute or redo has run once.
 */
using calnera.browser;
using calnera.objectstore.commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.commands
{
    public class CompoundObjectCommand : AbstractObjectCommand
    {
        /// <summary>
        /// Child commands in the order they were added; execute and redo follow this order and undo
        /// walks it backwards.
        /// </summary>
        private List<AbstractObjectCommand> m_cmdList;
        private List<long> m_createdObjectIds;
        private List<long> m_deletedObjectIds;
        /// <summary>
        /// A set, so an object edited by several children is reported once, while the created and
        /// deleted lists keep every id they are given.
        /// </summary>
        private HashSet<long> m_modifiedObjectIds;
        /// <summary>
        /// OR of every added child's IsModifying; one modifying child is enough to make the whole
        /// compound modifying.
        /// </summary>
        private bool m_combinedIsModifying;
        /// <summary>
        /// Set by execute and redo; undo and canUndo both depend on it.
        /// </summary>
        private bool m_hasExecuted;
        private string m_description;

        public CompoundObjectCommand(Document document)
                : base(document)
        {
            m_description = "Modifying objects";
            m_combinedIsModifying = false;
            m_hasExecuted = false;
            m_cmdList = new List<AbstractObjectCommand>();
            m_createdObjectIds = new List<long>();
            m_deletedObjectIds = new List<long>();
            m_modifiedObjectIds = new HashSet<long>();
        }

        public void AddCommand(AbstractObjectCommand cmd)
        {
            // Delete & co need to mark the document dirty
            m_combinedIsModifying |= cmd.IsModifying;
            // The child's RaiseEvents is switched off, so listeners are left to the single batch
            // that DoRaiseEvents sends after all children have run.
            cmd.RaiseEvents = false;
            m_cmdList.Add(cmd);
        }

        public ICollection<AbstractObjectCommand> Commands { get { return m_cmdList; } }

        public ICollection<long> CreatedObjectIds { get { return m_createdObjectIds; } }
        public ICollection<long> DeletedObjectIds { get { return m_deletedObjectIds; } }
        public ICollection<long> ModifiedObjectIds { get { return m_modifiedObjectIds; } }

        /// <summary>
        /// All ids of created, modified or deleted objects
        /// </summary>
        public ICollection<long> AffectedObjectIds { get { return m_modifiedObjectIds.Union(m_createdObjectIds).Union(m_deletedObjectIds).ToList(); } }

        public override bool execute()
        {
            bool changed = true;
            foreach (AbstractObjectCommand cmd in m_cmdList)
            {
                // A child whose canExecute is false is skipped and contributes no ids.
                if (cmd.canExecute())
                {
                    var cmdChanged = cmd.execute();

                    // Only children that report a change are tracked, so a no-op child adds
                    // nothing to the notification batch.
                    if (cmdChanged)
                    {
                        trackModifications(cmd);
                    }

                    changed = changed || cmdChanged;
                }
            }
            m_hasExecuted = true;
            DoRaiseEvents();
            return changed;
        }

        public override bool redo()
        {
            // Without clearing, ids recorded by execute would be added a second time, e.g. a
            // create child's new id would appear twice in CreatedObjectIds.
            m_createdObjectIds.Clear();
            m_deletedObjectIds.Clear();
            m_modifiedObjectIds.Clear();
            bool changed = true;
            foreach (AbstractObjectCommand cmd in m_cmdList)
            {
                if (cmd.canExecute())
                {
                    var cmdChanged = cmd.redo();

                    if (cmdChanged)
                    {
                        trackModifications(cmd);
                    }

                    changed = changed || cmdChanged;
                }
            }
            m_hasExecuted = true;
            DoRaiseEvents();
            return changed;
        }

        public override bool undo()
        {
            // Undo before any execute or redo returns false and touches no child.
            if (!m_hasExecuted)
                return false;

            bool changed = true;
            // undo in reverse order
            foreach (AbstractObjectCommand cmd in Enumerable.Reverse(m_cmdList.ToArray()))
            {
                // Reverse order means later steps are reverted first, e.g. an edit to an object
                // created earlier in the list is undone before that creation is.
                if (cmd.canUndo())
                {
                    var cmdChanged = cmd.undo();

                    changed = changed || cmdChanged;
                }
            }
            // The recorded ids are kept, and true swaps their roles: ids created by execute are
            // reported as removed, and deleted ids as added.
            DoRaiseEvents(true);
            return changed;
        }

        public override bool canUndo()
        {
            return m_hasExecuted;
        }


        public void SetDescription(string newDescription)
        {
            m_description = newDescription;
        }

        /// <summary>
        /// The first matching branch wins, so each command is recorded under one kind only;
        /// EditSegmentCommand is tested before the general edit case so that the objects it added
        /// are also recorded as created.
        /// </summary>
        protected void trackModifications(AbstractObjectCommand cmd)
        {
            if (cmd is AbstractCreateObjectCommand createCmd)
            {
                m_createdObjectIds.Add(createCmd.CreatedObjectId);
            }
            else if (cmd is AbstractDeleteObjectCommand delCmd)
            {
                m_deletedObjectIds.AddRange(delCmd.ObjectIds);
            }
            else if (cmd is EditSegmentCommand edSegCmd)
            {
                m_modifiedObjectIds.Add(edSegCmd.ObjectId);
                m_createdObjectIds.AddRange(edSegCmd.GetAddedObjects());
            }
            else if (cmd is AbstractEditObjectCommand editCmd)
            {
                m_modifiedObjectIds.Add(editCmd.ObjectId);
            }
            else if (cmd is AbstractMultiObjectCommand multiCmd)
            {
                m_modifiedObjectIds.UnionWith(multiCmd.ObjectIds);
            }
        }

        /// <summary>
        /// Notifications go out in the order added, changed, removed, with a tags notification
        /// whenever anything was added or removed. Example: undo of a compound that created ids 5
        /// and 6 raises ObjectsRemoved for [5, 6] and then TagsChanged.
        /// </summary>
        private void DoRaiseEvents(bool isUndo = false)
        {
            if (!RaiseEvents)
                return;

            var createdObjects = isUndo ? m_deletedObjectIds : m_createdObjectIds;
            var removedObjects = isUndo ? m_createdObjectIds : m_deletedObjectIds;

            if (createdObjects.Count > 0)
                RaiseObjectsAdded(createdObjects.ToArray());


            if (m_modifiedObjectIds.Count > 0)
                RaiseObjectsChanged(m_modifiedObjectIds.ToArray());

            if (removedObjects.Count > 0)
                RaiseObjectsRemoved(removedObjects.ToArray());


            if (createdObjects.Count > 0 || removedObjects.Count > 0)
                RaiseTagsChanged();
        }

        public override string getDescription()
        {
            return m_description;
        }

        public override bool IsModifying => m_combinedIsModifying;
    }
}
