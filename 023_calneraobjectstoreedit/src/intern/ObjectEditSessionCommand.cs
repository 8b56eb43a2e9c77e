/*
 * Wraps the store commands of an edit session into a single undoable command. Setting
 * ObjectEditCommands marks every inner command as kept out of history, so only the wrapper is
 * recorded there. execute and redo run the inner commands in array order; on the first failure
 * they undo the commands already run, last to first, and return false. After a successful execute,
 * the ids touched by delete, edit and create commands are collected into the three id arrays. undo
 * walks the inner commands backwards and stops at the first one that cannot be undone.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.objectstore.commands;
using calnera.objectstore.edit.intern;
using System.Linq;
using System.Collections.Generic;
using System;

namespace calnera.objectstore.edit.intern
{
    internal class ObjectEditSessionCommand : AbstractObjectCommand
    {
        private string m_description { get; }

        private UndoableCommand[] m_objectEditCommands;
        public UndoableCommand[] ObjectEditCommands
        {
            get
            {
                return m_objectEditCommands;
            }
            set
            {
                // The value must not be null, because the loop below enumerates it at once.
                m_objectEditCommands = value;

                // hide inner commands from command history
                foreach (var cmd in m_objectEditCommands)
                {
                    cmd.PutIntoHistory = false;
                }
            }
        }

        /// <summary>
        /// These arrays stay empty until a successful execute fills them. redo and undo leave them
        /// as they are.
        /// </summary>
        public long[] RemovedObjectIds { get; internal set; } = new long[0];
        public long[] ModifiedObjectIds { get; internal set; } = new long[0];
        public long[] CreatedObjectIds { get; internal set; } = new long[0];

        public ObjectEditSessionCommand(Document document, DocumentStorageType storageType, string description)
            : base(document)
        {
            // Only DocumentStorageType.Analysis selects the analysis store, and every other
            // storage type uses the default store.
            UseAnalysisStore = storageType == DocumentStorageType.Analysis;
            m_description = description;
        }

        public override string getDescription()
        {
            return m_description;
        }

        public override bool execute()
        {
            var ret = coreExecute();

            if (ret)
            {
                List<long> removedObjectIds = new List<long>();
                List<long> modifiedObjectIds = new List<long>();
                List<long> createdObjectIds = new List<long>();

                // A delete command can add several ids. A command matching none of the three base
                // types adds none, and a delete command is never also counted as an edit because
                // the checks are exclusive.
                foreach (var cmd in this.ObjectEditCommands)
                {
                    if (cmd is AbstractDeleteObjectCommand aDel)
                    {
                        removedObjectIds.AddRange(aDel.ObjectIds);
                    }
                    else if (cmd is AbstractEditObjectCommand aEd)
                    {
                        modifiedObjectIds.Add(aEd.ObjectId);
                    }
                    else if (cmd is AbstractCreateObjectCommand aCreate)
                    {
                        createdObjectIds.Add(aCreate.CreatedObjectId);
                    }
                }

                RemovedObjectIds = removedObjectIds.ToArray();
                ModifiedObjectIds = modifiedObjectIds.ToArray();
                CreatedObjectIds = createdObjectIds.ToArray();
            }

            return ret;
        }

        private bool coreExecute()
        {
            for (int i = 0; i < this.ObjectEditCommands.Length; i++)
            {
                // Stops at the first failure and undoes the commands that already ran, last to first.
                var command = this.ObjectEditCommands[i];
                // canExecute is tested first, so a command that cannot run is never executed.
                // Either failure is handled the same way.
                if (!command.canExecute() || !command.execute())
                {
                    return UndoFirst(i);
                }
            }

            return true;
        }

        public override bool redo()
        {
            for (int i = 0; i < this.ObjectEditCommands.Length; i++)
            {
                // Stops at the first failure and undoes the commands that were redone, last to first.
                if (!this.ObjectEditCommands[i].redo())
                {
                    return UndoFirst(i);
                }
            }

            return true;
        }

        /// <summary>
        /// count is the number of commands that completed, and the failing command at index count
        /// is not undone. For example, a failure at index 2 undoes index 1 and then index 0.
        /// </summary>
        private bool UndoFirst(int count)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                // Commands that cannot be undone are skipped, not treated as a stop. Undo results
                // are ignored, and the method always returns false so callers see the original
                // failure.
                if (this.ObjectEditCommands[i].canUndo())
                {
                    this.ObjectEditCommands[i].undo();
                }
            }
            return false;
        }

        public override bool undo()
        {
            foreach (var command in Enumerable.Reverse<UndoableCommand>(this.ObjectEditCommands))
            {
                // Unlike the rollback, this stops at the first failure, so the commands before
                // that one in the array stay applied and the method returns false.
                if (!command.canUndo() || !command.undo())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
