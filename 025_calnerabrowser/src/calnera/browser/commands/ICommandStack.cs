using System;

namespace calnera.browser.commands
{
    /// <summary>
    /// The undo/redo history of a document.
    /// </summary>
    public interface ICommandStack
    {
        event EventHandler<CommandStackEventArgs> CommandStackChanged;

        /// <summary>Executes the command and records it when it supports undo.</summary>
        bool execute(Command command);

        /// <summary>Records an asynchronous command whose work has ended, and unlocks the stack.</summary>
        void commandFinished(Command command);

        /// <summary>True while an asynchronous command executed through the stack has not finished.</summary>
        bool isLocked();

        bool canUndo();

        bool canRedo();

        bool undo();

        bool redo();

        /// <summary>Undoes the last count commands; stops at the first that fails.</summary>
        bool undo(int count);

        bool redo(int count);

        int getNumberOfUndos();

        int getNumberOfRedos();

        /// <summary>The command index places below the top of the undo history (0 is the last one).</summary>
        UndoableCommand getUndoCommand(int index);

        UndoableCommand getRedoCommand(int index);

        /// <summary>
        /// Undoes the command and takes it out of the history without marking the document
        /// changed; null does so for every command in the undo history that is not modifying.
        /// </summary>
        void UndoNotModifying(Command command);

        /// <summary>True when the history is not at the state of the last save.</summary>
        bool isDirty();

        /// <summary>Marks the current state as saved.</summary>
        void markSaved();
    }
}
