/*
 * Abstract base for per-object edit helpers: Initialize records the edit session and object id,
 * and each subclass returns the undoable commands that store its edits, given the set of names
 * already in use.
 */
using calnera.browser.commands;
using System.Collections.Generic;

namespace calnera.objectstore.edit
{
    public abstract class ObjectEditSupport : IObjectEditSupport
    {
        public string ObjectName { get; protected set; } = "Object";

        public long ObjectId { get; private set; }

        public ObjectEditSession Session { get; private set; }

        public virtual void Initialize(ObjectEditSession session, long objectId)
        {
            Session = session;
            ObjectId = objectId;
        }

        /// <summary>
        /// The hash depends only on ObjectId, so it is zero before Initialize runs and changes if
        /// Initialize is called again with another id.
        /// </summary>
        public override int GetHashCode()
        {
            return ObjectId.GetHashCode();
        }

        public abstract IEnumerable<UndoableCommand> GetStoreCommands(ISet<string> usedNames);
    }
}
