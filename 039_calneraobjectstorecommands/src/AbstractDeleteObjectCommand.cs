/*
 * Base for commands that soft-delete or restore the objects in m_instanceIds by toggling their
 * deleted flag in a single store session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.util;

namespace calnera.objectstore.commands
{
    public abstract class AbstractDeleteObjectCommand : AbstractMultiObjectCommand
    {
        public AbstractDeleteObjectCommand(calnera.browser.Document document) : base(document)
        {
        }

        public void DeleteStorageObjects()
        {
            ISet<Int64> changedParents;
            var ids = this.m_instanceIds;
            using (var commands = GetObjectStoreCommands())
            {
                commands.SetDeletedObjects(true, ids);
                // Recomputes ancestor bounds once these objects no longer count; parents whose
                // bounds changed are reported as changed after the removal event.
                changedParents = commands.UpdateAncestorBounds(ids);
            }
            // Events are raised only after the store session is disposed.
            RaiseObjectsRemoved(ids);
            if (changedParents.Count > 0)
            {
                RaiseObjectsChanged(changedParents.ToArray());
            }
            RaiseTagsChanged();
        }

        public void RestoreStorageObjects()
        {
            ISet<Int64> changedParents;
            var ids = this.m_instanceIds;
            using (var commands = GetObjectStoreCommands())
            {
                commands.SetDeletedObjects(false, ids);
                // Same bounds update as in deletion, because restored children count again.
                changedParents = commands.UpdateAncestorBounds(ids);
            }
            RaiseObjectsAdded(ids);
            if (changedParents.Count > 0)
            {
                RaiseObjectsChanged(changedParents.ToArray());
            }
            RaiseTagsChanged();
        }
    }
}
