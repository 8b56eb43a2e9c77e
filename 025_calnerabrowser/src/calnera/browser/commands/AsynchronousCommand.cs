namespace calnera.browser.commands
{
    /// <summary>
    /// An undoable command whose execute starts a job; the command calls operationFinished once
    /// the job has ended.
    /// </summary>
    public abstract class AsynchronousCommand : UndoableCommand, IAsynchronousCommand
    {
        protected AsynchronousCommand(Document document)
            : base(document)
        {
        }

        protected AsynchronousCommand(Document document, ChangeType changeType)
            : base(document, changeType)
        {
        }

        /// <summary>Tells the document's command stack that the command's work has ended.</summary>
        protected void operationFinished()
        {
            if (Document != null)
            {
                CommandStack.Of(Document).commandFinished(this);
            }
        }
    }
}
