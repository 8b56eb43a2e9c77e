using System.Linq;
using calnera.browser.commands;
using calnera.objectstore.commands;

namespace analysis.operations.ui.grouping {
    /// <summary>
    /// A command that asynchronously performs grouping of objects by their features.
    /// Derives from AbstractDeleteObjectCommand because undoing and redoing require the same logic as deleting objects.
    /// </summary>
    internal class AsyncGroupByFeatureCommand : AbstractDeleteObjectCommand, IAsynchronousCommand {
        #region CTOR

        public AsyncGroupByFeatureCommand(calnera.browser.Document document)
            : base(document) {
        }

        #endregion

        #region Miscellaneous Methods

        /// <summary>
        /// Does no work itself; grouping runs in the background and completes through
        /// NotifyFinsihed.
        /// </summary>
        public override bool execute() {
            return true;                              
        }

        /// <summary>
        /// Order matters: ids must be set before the command stack is told it finished, and objects
        /// are announced only after that, so listeners see a command already on the stack.
        /// </summary>
        internal void NotifyFinsihed(long[] createdGroups) {

            SetObjectIds(createdGroups);

            m_document.getCommandStack().commandFinished(this);

            RaiseObjectsAdded(m_instanceIds);

        }

        /// <summary>
        /// Undo deletes the created groups; redo restores them.
        /// </summary>
        public override bool undo() {
            DeleteStorageObjects();
            return true;
        }

        public override bool redo() {
            RestoreStorageObjects();
            return true;
        }

        public override string getDescription() {
            return "Group objects by feature";
        }

        #endregion        

       
    }
}
