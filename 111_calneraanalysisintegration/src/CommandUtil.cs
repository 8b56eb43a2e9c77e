/*
 * Undoes a given command on a document's command stack, together with every command ahead of it in
 * the undo list. Revert scans the undo list from index 0 up to the target and collects the
 * descriptions of the commands it passes. If the target is not in the undo list but is in the redo
 * list, it counts as already undone. Otherwise an error is reported and false returned. When other
 * commands must be undone too and allowCancel is set, the user is asked through the error handler
 * before the stack undoes them all.
 */
namespace calnera.analysis.integration
{
    using System;
    using System.Text;
    using calnera.analysis.core;
    using calnera.browser;
    using calnera.browser.commands;
    using calnera.ImageAbstraction;

    internal static class CommandUtil
    {
        public static bool Revert(
            IErrorHandler errorHandler,
            Document document,
            Command undoCommand,
            bool allowCancel)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (errorHandler == null)
            {
                // A null handler is replaced so the error paths below can report without null
                // checks.
                errorHandler = new NullErrorHandler();
            }

            ICommandStack stack = document.getCommandStack();

            int num = stack.getNumberOfUndos();

            // check whether command-specific undo can be used
            StringBuilder sb = new StringBuilder();
            int index = -1;
            int counter = 0;
            for (int i = 0; i < num; i++)
            {
                Command undoCommandCheck = stack.getUndoCommand(i);
                // Null entries are skipped without being listed or counted in counter, but they
                // still move i and so are included in the final undo count.
                if (undoCommandCheck == null)
                {
                    continue;
                }
                else if (undoCommandCheck == undoCommand)
                {
                    index = i;
                    break;
                }
                else
                {
                    counter++;
                    sb.AppendLine(undoCommandCheck.getDescription());
                    continue;
                }
            }
            if (index == -1)
            {
                // check whether command is already undone, if so - okay case
                int numRedos = stack.getNumberOfRedos();
                for (int i = 0; i < numRedos; i++)
                {
                    if (undoCommand == stack.getRedoCommand(i))
                    {
                        // The command sits in the redo list, so it is already undone and counts as
                        // success.
                        return true;
                    }
                }

                ErrorDescription ed
                    = new ErrorDescription(
                        "Due to the history limit, the analysis operation is " +
                        "not longer in the history and cannot be undone. You " +
                        "need to reset the analysis pipeline manually. Please " +
                        "note: a reset will remove all analysis objects.",
                        ErrorSolution.Continue);
                ed.ErrorType = ErrorDescriptionType.Error;
                ed.MainInstruction = "The analysis operation cannot be undone.";
                ed.EventId = AnalysisEventIds.AnalysisCore_OperationNoLongerInHistory;
                errorHandler.HandleError(ed);

                // The handler's answer is not used; without the command in history nothing can be
                // undone.
                return false;
            }

            // in addition to command specific undo also need global undo
            if (counter > 0 && allowCancel)
            {
                ErrorSolution def = new ErrorSolution("Undo");
                ErrorSolution cancel = ErrorSolution.Cancel;
                ErrorDescription ed
                    = new ErrorDescription(
                        $"In order to undo the analysis operation '{undoCommand.getDescription()}' " +
                        "additional command(s) must be undone. See details.",
                        sb.ToString(),
                        def,
                        cancel);
                ed.ErrorType = ErrorDescriptionType.Error;
                ed.EventId = AnalysisEventIds.AnalysisCore_MultipleUndosRequired;
                ed.MainInstruction = $"Do you want to undo {counter} commands?";
                ErrorSolution solution = errorHandler.HandleError(ed);
                // Any answer other than the Undo solution created above, including Cancel, returns
                // before anything is undone.
                if (solution != def)
                {
                    return false;
                }
            }

            // index is zero-based, so undoing index + 1 entries reaches the target itself.
            bool performedUndo = stack.undo(index + 1);

            return performedUndo;
        }
    }
}
