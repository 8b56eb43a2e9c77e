using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using imagecore.interop;
using Microsoft.Extensions.Logging;

namespace calnera.browser.commands
{
    /// <summary>
    /// The undo/redo history a document keeps. Commands that support undo and go into the
    /// history are recorded when they have executed; asynchronous commands when they report
    /// their end through commandFinished.
    /// </summary>
    public class CommandStack : ICommandStack
    {
        private static readonly ConditionalWeakTable<Document, CommandStack> s_stacks = new ConditionalWeakTable<Document, CommandStack>();

        /// <summary>The command stack of the document, made on first use.</summary>
        public static CommandStack Of(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }
            return s_stacks.GetValue(document, d => new CommandStack());
        }

        private readonly object m_lock = new object();
        // The last entry is the top of each list.
        private readonly List<UndoableCommand> m_undo = new List<UndoableCommand>();
        private readonly List<UndoableCommand> m_redo = new List<UndoableCommand>();
        private Command m_pending;
        private UndoableCommand m_savedTop;

        public event EventHandler<CommandStackEventArgs> CommandStackChanged;

        public bool execute(Command command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            if (isLocked() || !command.canExecute())
            {
                return false;
            }
            bool asynchronous = command is IAsynchronousCommand;
            if (asynchronous)
            {
                lock (m_lock)
                {
                    m_pending = command;
                }
            }
            bool executed;
            try
            {
                executed = command.execute();
            }
            catch
            {
                Unlock(command);
                throw;
            }
            if (!executed)
            {
                Unlock(command);
                return false;
            }
            if (!asynchronous)
            {
                Record(command);
            }
            return true;
        }

        public void commandFinished(Command command)
        {
            Unlock(command);
            Record(command);
        }

        public bool isLocked()
        {
            lock (m_lock)
            {
                return m_pending != null;
            }
        }

        public bool canUndo()
        {
            lock (m_lock)
            {
                return m_pending == null && m_undo.Count > 0 && m_undo[m_undo.Count - 1].canUndo();
            }
        }

        public bool canRedo()
        {
            lock (m_lock)
            {
                return m_pending == null && m_redo.Count > 0;
            }
        }

        public bool undo()
        {
            UndoableCommand command;
            lock (m_lock)
            {
                if (m_pending != null || m_undo.Count == 0)
                {
                    return false;
                }
                command = m_undo[m_undo.Count - 1];
            }
            if (!command.canUndo() || !command.undo())
            {
                return false;
            }
            lock (m_lock)
            {
                m_undo.Remove(command);
                m_redo.Add(command);
            }
            Raise(CommandStackChange.Undo, command);
            return true;
        }

        public bool redo()
        {
            UndoableCommand command;
            lock (m_lock)
            {
                if (m_pending != null || m_redo.Count == 0)
                {
                    return false;
                }
                command = m_redo[m_redo.Count - 1];
            }
            if (!command.redo())
            {
                return false;
            }
            lock (m_lock)
            {
                m_redo.Remove(command);
                m_undo.Add(command);
            }
            Raise(CommandStackChange.Redo, command);
            return true;
        }

        public bool undo(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (!undo())
                {
                    return false;
                }
            }
            return true;
        }

        public bool redo(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (!redo())
                {
                    return false;
                }
            }
            return true;
        }

        public int getNumberOfUndos()
        {
            lock (m_lock)
            {
                return m_undo.Count;
            }
        }

        public int getNumberOfRedos()
        {
            lock (m_lock)
            {
                return m_redo.Count;
            }
        }

        public UndoableCommand getUndoCommand(int index)
        {
            lock (m_lock)
            {
                return FromTop(m_undo, index);
            }
        }

        public UndoableCommand getRedoCommand(int index)
        {
            lock (m_lock)
            {
                return FromTop(m_redo, index);
            }
        }

        public void UndoNotModifying(Command command)
        {
            List<UndoableCommand> targets;
            lock (m_lock)
            {
                if (command == null)
                {
                    targets = new List<UndoableCommand>();
                    for (int i = m_undo.Count - 1; i >= 0; i--)
                    {
                        if (!m_undo[i].IsModifying)
                        {
                            targets.Add(m_undo[i]);
                        }
                    }
                }
                else
                {
                    targets = new List<UndoableCommand>();
                    if (command is UndoableCommand undoable && m_undo.Contains(undoable))
                    {
                        targets.Add(undoable);
                    }
                    else if (command is UndoableCommand redoable && m_redo.Remove(redoable))
                    {
                        // Already undone: it only leaves the history.
                        redoable.Dispose();
                    }
                }
            }
            foreach (UndoableCommand target in targets)
            {
                if (target.canUndo())
                {
                    target.undo();
                }
                lock (m_lock)
                {
                    int index = m_undo.IndexOf(target);
                    // The saved state moves below the removed command, so its removal does not
                    // mark the document changed.
                    if (m_savedTop == target)
                    {
                        m_savedTop = index > 0 ? m_undo[index - 1] : null;
                    }
                    m_undo.RemoveAt(index);
                }
                Raise(CommandStackChange.Undo, target);
                target.Dispose();
            }
        }

        public bool isDirty()
        {
            lock (m_lock)
            {
                return FromTop(m_undo, 0) != m_savedTop;
            }
        }

        public void markSaved()
        {
            lock (m_lock)
            {
                m_savedTop = FromTop(m_undo, 0);
            }
            Raise(CommandStackChange.Saving, null);
        }

        private void Record(Command command)
        {
            var undoable = command as UndoableCommand;
            if (undoable != null && undoable.PutIntoHistory && undoable.hasUndoSupport())
            {
                List<UndoableCommand> dropped;
                lock (m_lock)
                {
                    m_undo.Add(undoable);
                    dropped = new List<UndoableCommand>(m_redo);
                    m_redo.Clear();
                }
                foreach (UndoableCommand redoable in dropped)
                {
                    redoable.Dispose();
                }
                WriteAuditTrail(undoable);
            }
            Raise(CommandStackChange.Execute, undoable);
        }

        private static void WriteAuditTrail(UndoableCommand command)
        {
            if (command.Document == null)
            {
                return;
            }
            try
            {
                AuditTrailEntry entry = command.AuditTrailEntry;
                if (entry != null)
                {
                    command.Document.AddAuditTrailEntry(entry);
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(typeof(CommandStack)).Error("The audit trail entry of '" + command.getDescription() + "' was not written.", e);
            }
        }

        private void Unlock(Command command)
        {
            lock (m_lock)
            {
                if (m_pending == command)
                {
                    m_pending = null;
                }
            }
        }

        private static UndoableCommand FromTop(List<UndoableCommand> list, int index)
        {
            int position = list.Count - 1 - index;
            return position >= 0 && position < list.Count ? list[position] : null;
        }

        private void Raise(CommandStackChange change, UndoableCommand command)
        {
            CommandStackChanged?.Invoke(this, new CommandStackEventArgs(change, command));
        }
    }
}
