using System;

namespace calnera.browser.commands
{
    /// <summary>
    /// What happened on a command stack.
    /// </summary>
    public enum CommandStackChange
    {
        Execute,
        Undo,
        Redo,
        /// <summary>The document was saved; the current state is the saved one.</summary>
        Saving,
        Undone = Undo,
        Redone = Redo,
    }

    public class CommandStackEventArgs : EventArgs
    {
        public CommandStackEventArgs(CommandStackChange change, UndoableCommand command)
        {
            Change = change;
            Command = command;
        }

        public CommandStackChange Change { get; }

        /// <summary>The command executed, undone or redone; null for Saving.</summary>
        public UndoableCommand Command { get; }
    }
}
