/*
 * Contract for an object edited inside an ObjectEditSession. Initialize binds it to a session and
 * an object id, and GetStoreCommands then returns undoable object store commands given the names
 * already in use.
 */
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
using System.Collections.Generic;

namespace calnera.objectstore.edit
{
    public interface IObjectEditSupport
    {
        long ObjectId { get; }

        string ObjectName { get; }

        ObjectEditSession Session { get; }

        void Initialize(ObjectEditSession session, long objectId);

        IEnumerable<UndoableCommand> GetStoreCommands(ISet<string> usedNames);
    }
}
