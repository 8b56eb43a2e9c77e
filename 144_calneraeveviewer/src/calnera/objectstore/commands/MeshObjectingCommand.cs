using calnera.browser.commands;
using calnera.browser.interop;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// Converts a surface mesh into one or more segment objects.
    /// </summary>
    internal class MeshObjectingCommand : AbstractObjectCommand, IAsynchronousCommand
    {
        public long[] CreatedObjectIds { get; private set; }

        public DeleteObjectsCommand DeleteCreatedCommand { get; private set; }

        public MeshObjectingCommand(calnera.browser.Document document)
            : base(document)
        {}

        #region implemented abstract members of AbstractCommand

        /// <summary>
        /// This is only a dummy command, so that the mesh object command is recorded in the 
        /// command list. The actual change is performed in the meshing project so that the
        /// command can be run in background thread.
        /// </summary>
        /// <returns>
        /// The execute.
        /// </returns>
        public override bool execute()
        {
            return true;
        }

        /// <summary>
        /// Undo deletes the created segments by redoing the delete command. It returns false when
        /// the conversion has not finished, because the delete command is only built at that point.
        /// </summary>
        public override bool undo()
        {
            if (DeleteCreatedCommand == null)
                return false;

            if (!DeleteCreatedCommand.redo())
                return false;

            return true;
        }

        /// <summary>
        /// Redo restores the segments by undoing the delete command, so the object ids stay the
        /// same.
        /// </summary>
        public override bool redo()
        {
            if (DeleteCreatedCommand == null)
                return false;

            if (!DeleteCreatedCommand.undo())
                return false;

            return true;
        }

        public override string getDescription()
        {
            return "Converting surface";
        }

        #endregion

        #region asynchronous

        /// <summary>
        /// Called from the job after the conversion. The delete command captures the created ids
        /// and the store choice here, so set UseAnalysisStore before this call.
        /// </summary>
        internal void NotifyFinished(long[] createdObjectIds)
        {
            this.CreatedObjectIds = createdObjectIds;
            DeleteCreatedCommand = new DeleteObjectsCommand(m_document);
            DeleteCreatedCommand.SetObjectIds(CreatedObjectIds);
            DeleteCreatedCommand.UseAnalysisStore = UseAnalysisStore;
        }

        #endregion
    }
}
