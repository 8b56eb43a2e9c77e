using calnera.browser;
using calnera.browser.commands;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// Creates a set of objects.
	/// The command can be undone (deletes the objects) and redone (restores them).
	/// This ist the counter part for undo of DeleteObjectCommand.
	/// </summary>
	public class AsyncCreateMultipleObjectsCommand : AbstractDeleteObjectCommand, IAsynchronousCommand
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AsyncCreateMultipleObjectsCommand(Document document) : base(document)
		{
		}

        public override string getDescription()
        {
            return "New objects";
        }

        /// <summary>
        /// No work happens here: the real work is done on a background task and recorded through
        /// Finish.
        /// </summary>
        public override bool execute()
        {
            // Execute is running in a separate task/thread, it must not deadlock with UI thread
            // This command is always put underneath an ExchangeObjectsCommand.
            // Therefore, the objects are removed by the ExchangeObjectsCommand after
            // executing this command (@see m_bgTask in ObjectActions :: DoAsynchronousOperation).
            //
            // Executing here means running and
            // and then undo immediately and do the work for redo here.
            //
            // Only to ensure (double) undo does not deadlock, the actions needed for groups are
            // already taken care of.
            return true;
        }

        public override bool undo()
        {
            DeleteStorageObjects();
            return true;
        }

        public override bool redo()
        {
            RestoreStorageObjects();
            return true;
        }

        /// <summary>
        /// The objects have to be recorded before commandFinished so that undo can delete them.
        /// </summary>
        public void Finish(long[] objectIds)
        {
            SetObjectIds(objectIds); 
            m_document.getCommandStack().commandFinished(this);
            RaiseObjectsAdded(m_instanceIds);
        }
    }
}
