/*
 * Bundles several undoable commands so they execute, redo and undo as one step, and rolls back
 * when a child fails. Children run in list order. CreateObjectStylesForMLCommand and
 * SaveTrainingMetadataCommand children are the exception: ShouldBeExecutedDelayed moves them into
 * m_commandsToBeExecutedDelayed so they run after all others, and undo walks the list backwards
 * and again undoes those delayed ones last. m_hasExecuted links the calls: only a fully successful
 * execute or redo sets it, and undo needs it and resets it. The combined ChangeType is the OR of
 * the children's types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AnalysisClassifier;
using calnera.objectstore;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;


namespace calnera.browser.MachineLearningPalette.model
{
    class CombinedUndoableCommand : UndoableCommand
    {
        /// <summary>
        /// Children in the order given; execute runs them forwards and undo runs them backwards.
        /// Null entries are skipped by execute and undo.
        /// </summary>
        private List<UndoableCommand> m_undoableCommands;
        /// <summary>
        /// Filled as a side effect of ShouldBeExecutedDelayed during one execute or undo pass and
        /// cleared at the end of that pass, so it is empty between calls.
        /// </summary>
        private List<UndoableCommand> m_commandsToBeExecutedDelayed;
        private bool m_hasExecuted;
        private string m_description;
        public bool ReloadIds { get; set; }

        /// <summary>
        /// ChangeType starts empty and becomes the OR of the children's types.
        /// </summary>
        public CombinedUndoableCommand(Document document, params UndoableCommand[] commands) : base(document, default(ChangeType))
        {
            m_undoableCommands = new List<UndoableCommand>(commands ?? new UndoableCommand[0]);
            // The delayed list starts empty.
            m_commandsToBeExecutedDelayed = new List<UndoableCommand>();
            m_hasExecuted = false;
            ReloadIds = false;
            m_description = "combined Command";
            SetChangeType();
        }

        /// <summary>
        /// Here the given change is kept and the children's types are ORed onto it.
        /// </summary>
        public CombinedUndoableCommand(Document document, ChangeType change, params UndoableCommand[] commands) : base(document, change)
        {
            m_undoableCommands = new List<UndoableCommand>(commands ?? new UndoableCommand[0]);
            m_commandsToBeExecutedDelayed = new List<UndoableCommand>();
            m_hasExecuted = false;
            ReloadIds = false;
            m_description = "combined Command";
            SetChangeType();
        }

        public void AddUndoableCommand(UndoableCommand cmd)
        {
            m_undoableCommands.Add(cmd);
            // Bits are only ever added to ChangeType, never cleared.
            SetChangeType();
        }


        public override bool execute()
        {
            return execute(false);
        }

        public override bool redo()
        {
            return execute(true);
        }

        public override bool undo()
        {
            if (!m_hasExecuted)
                return false;

            bool success = canUndo();
            // ToArray().Reverse() undoes in reverse list order. For example, children A, S, B with
            // S delayed are undone as B, A, then S.
            foreach (UndoableCommand cmd in m_undoableCommands.ToArray().Reverse())
            {
                if (cmd != null && cmd.canUndo())
                {
                    if (!ShouldBeExecutedDelayed(cmd))
                    {
                        success = success && cmd.undo();
                    }
                }
            }
            // UndoDelayedCommands sits left of && so it runs and clears the delayed list even when
            // an earlier child undo failed or canUndo was false.
            success = UndoDelayedCommands() && success;
            m_hasExecuted = false;

            return success;
        }

        public override bool canUndo()
        {
            // False until an execute or redo has succeeded, and false if any child reports it
            // cannot undo.
            bool  undoable = m_hasExecuted;
            foreach (UndoableCommand cmd in m_undoableCommands)
            {
                undoable = undoable && cmd.canUndo();
            }

            return undoable;
        }

        public override bool canExecute()
        {
            bool executable = true;
            foreach (UndoableCommand cmd in m_undoableCommands)
            {
                executable = executable && cmd.canExecute();
            }

            return executable;
        }


        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public override string getDescription()
        {
            return m_description;
        }

        private void SetChangeType()
        {
            foreach (UndoableCommand cmd in m_undoableCommands)
            {
                ChangeType |= cmd.ChangeType;
            }
        }

        /// <summary>
        /// Returns true and records the child for a later pass; callers then skip it in their main
        /// loop.
        /// </summary>
        private bool ShouldBeExecutedDelayed(UndoableCommand cmd)
        {
            if (cmd is CreateObjectStylesForMLCommand || cmd is SaveTrainingMetadataCommand)
            {
                m_commandsToBeExecutedDelayed.Add(cmd);
                return true;
            } 
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Runs the delayed children in collection order with redo or execute. After the first
        /// failure the rest are skipped, the ones that ran are undone newest first, and the list is
        /// emptied either way.
        /// </summary>
        private bool ExecuteDelayedCommands(bool redo)
        {
            bool success = true;
            List<UndoableCommand> executed = new List<UndoableCommand>();
            foreach (UndoableCommand cmd in m_commandsToBeExecutedDelayed)
            {
                    success = success && (redo ? cmd.redo() : cmd.execute());
                    if (success) executed.Add(cmd);
            }
            if (!success)
            {
                foreach (UndoableCommand cmd in executed.ToArray().Reverse())
                {
                    if (cmd != null && cmd.canUndo())
                    {
                        cmd.undo();
                    }
                }
            }
            m_commandsToBeExecutedDelayed.Clear();
            return success;
        }

        private bool UndoDelayedCommands()
        {
            bool success = true;
            // Undoes in the order collected, which in an undo pass is already reverse list order.
            foreach (UndoableCommand cmd in m_commandsToBeExecutedDelayed)
            {
                success = success && cmd.undo();
            }
            m_commandsToBeExecutedDelayed.Clear();
            return success;
        }

        private bool execute(bool redo)
        {
            // If any child cannot execute, success is false from the start, so nothing runs and
            // nothing is rolled back.
            bool success = canExecute();
            List<UndoableCommand> executed = new List<UndoableCommand>();
            foreach (UndoableCommand cmd in m_undoableCommands)
            {
                if (cmd != null && cmd.canExecute())
                {
                    if (!ShouldBeExecutedDelayed(cmd))
                    {
                        // Once success is false, && stops any further child from running, but
                        // ShouldBeExecutedDelayed above still collects delayed children.
                        success = success && (redo ? cmd.redo() : cmd.execute());
                        if (success) executed.Add(cmd);
                    }

                }
            }
            // Delayed children run only if all other children succeeded, e.g. A and B run before
            // S.
            success = success && ExecuteDelayedCommands(redo);
            if (!success)
            {
                // On failure every child that has run is rolled back in reverse, and
                // m_hasExecuted stays false. Delayed commands roll back their own.
                foreach (UndoableCommand cmd in executed.ToArray().Reverse())
                {
                    if (cmd != null && cmd.canUndo())
                    {
                        cmd.undo();
                    }
                }
                // Drops delayed children that were collected but never run because an earlier
                // child failed.
                m_commandsToBeExecutedDelayed.Clear();
            }
            else
            {
                m_hasExecuted = true;
            }

            return success;

        }
        

    }
}
