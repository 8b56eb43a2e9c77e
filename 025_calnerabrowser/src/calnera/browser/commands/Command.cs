using System;
using imagecore.interop;

namespace calnera.browser.commands
{
    /// <summary>
    /// An action on a document or viewer. A command executed through a document's command stack
    /// goes into its history when it supports undo.
    /// </summary>
    public abstract partial class Command : IDisposable
    {
        /// <summary>The document or viewer the command works in.</summary>
        public IContext ExecutionContext { get; set; }

        /// <summary>False keeps the command out of the undo history.</summary>
        public bool PutIntoHistory { get; set; } = true;

        /// <summary>
        /// True when the command changes the document so that it can only be undone in the order
        /// of the history.
        /// </summary>
        public virtual bool IsModifying => false;

        public abstract bool execute();

        public virtual bool canExecute()
        {
            return true;
        }

        public virtual bool hasUndoSupport()
        {
            return false;
        }

        public virtual bool canUndo()
        {
            return false;
        }

        public virtual bool undo()
        {
            return false;
        }

        public virtual bool redo()
        {
            return execute();
        }

        public virtual string getDescription()
        {
            return GetType().Name;
        }

        /// <summary>The entry the command leaves in its document's audit trail.</summary>
        public AuditTrailEntry AuditTrailEntry => CreateAuditTrailEntry();

        /// <summary>Describes what the command did; null leaves no entry.</summary>
        protected virtual AuditTrailEntry CreateAuditTrailEntry()
        {
            return new AuditTrailEntry { Operation = getDescription() };
        }

        /// <summary>Called when the command leaves the history for good.</summary>
        public virtual void Dispose()
        {
        }
    }
}
