/*
 * Records an analysis operation run as a history entry on the document's command stack.
 * CreateAndExecute finds the document through the operation's primary output port, falling back to
 * the primary input port, and executes a new instance there. The command itself does no work:
 * execute and undo just report true and redo reports false. Revert undoes the entry again.
 * Commands whose IsModifying is set go through CommandUtil.Revert with its history checks and
 * prompt; all others go through the stack's UndoNotModifying.
 */
namespace calnera.analysis.integration
{
    using calnera.analysis.core;
    using calnera.analysis.preferences;
    using calnera.browser;
    using calnera.browser.commands;
    using calnera.ImageAbstraction;

    internal class OperationCommandImpl
        : Command, analysis.core.IAnalysisOperationCommand
    {
        private string m_description;

        public OperationCommandImpl(OperationAdapter adapter)
        {
            m_description = "Analysis: " + adapter.Name;
            OutputPort outputPort = adapter.Operation.GetPrimaryOutputPort();
            // Voxel output is marked Modifying; a missing or non-voxel output only needs an image
            // update.
            if (outputPort != null && outputPort.StorageType == StorageType.Voxel)
            {
                this.ChangeType = browser.commands.ChangeType.Modifying;
            }
            else
            {
                this.ChangeType = browser.commands.ChangeType.UpdateImage;
            }

            // This check comes after the port test, so the selection operation ends as UpdateImage
            // even when its output is voxel storage.
            if (adapter.OperationDescriptor.Identifier == "calnera.analysis.selection")
            {
                // In case of the selection operation we need to record the change
                // of the selection to trigger a repaint of the image area.
                this.ChangeType = browser.commands.ChangeType.UpdateImage;
            }

            PutIntoHistory = true;
        }

        public override bool hasUndoSupport()
        {
            return true;
        }

        public override bool canUndo()
        {
            return true;
        }

        public override string getDescription()
        {
            return m_description;
        }

        public override bool execute()
        {
            return true;
        }

        public override bool undo()
        {
            return true;
        }

        public override bool redo()
        {
            return false;
        }

        /// <summary>
        /// Prefers the output port's storage document over the input port's. Returns null when
        /// there is no operation or neither primary port has storage.
        /// </summary>
        private static Document GetDocument(OperationAdapter adapter)
        {
            if (adapter.Operation == null)
            {
                return null;
            }
            OutputPort outputPort = adapter.Operation.GetPrimaryOutputPort();
            if (outputPort != null && outputPort.Storage != null)
            {
                return (Document)outputPort.Storage.Document;
            }
            InputPort inputPort = adapter.Operation.GetPrimaryInputPort();
            if (inputPort != null && inputPort.Storage != null)
            {
                return (Document)inputPort.Storage.Document;
            }
            return null;
        }

        public static Command CreateAndExecute(OperationAdapter adapter)
        {
            Document document = GetDocument(adapter);
            // Without a document no command is created, and callers get null.
            if (document == null)
            {
                return null;
            }
            OperationCommandImpl cmd = new OperationCommandImpl(adapter);
            document.executeCommand(cmd);
            return cmd;
        }

        public static bool Revert(
            IErrorHandler errorHandler,
            OperationAdapter adapter,
            Command command,
            bool allowCancel)
        {
            // A null command or a missing document counts as success, since there is nothing
            // recorded to undo.
            if (command == null)
            {
                return true;
            }

            Document document = GetDocument(adapter);
            if (document == null)
            {
                return true;
            }

            if (command.IsModifying)
            {
                return CommandUtil.Revert(
                    errorHandler,
                    document,
                    command,
                    allowCancel);
            }
            document.getCommandStack().UndoNotModifying(command);
            return true;
        }
    }
}
