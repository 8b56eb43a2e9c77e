using calnera.browser;
using calnera.objectstore.commands;
using System.Windows.Forms;
using BrowserControls.InputDialog;

namespace calnera.objectstoreui.actions
{
    partial class RenameObjectsAction
    {
        /// <summary>
        /// Asks for the new name (the first object's name is proposed) and renames every selected
        /// object in one undoable command, in the store the view shows. Cancelling, an empty name,
        /// a missing document or an empty selection rename nothing.
        /// </summary>
        static bool InternalRun(ViewerContext viewerContext, long[] objectIds)
        {
            var document = viewerContext.getDocument();
            if (document == null || objectIds == null || objectIds.Length == 0)
            {
                return false;
            }
            bool useAnalysis = viewerContext.getStackViewModel()?.ObjectSettings.UseAnalysis ?? false;

            string proposal;
            using (var commands = document.GetObjectStoreFactory(useAnalysis).CreateCommands())
            {
                proposal = commands.GetObject(objectIds[0])?.Name ?? string.Empty;
            }

            string instruction = objectIds.Length == 1 ? "New name of the object:" : string.Format("New name of the {0} objects:", objectIds.Length);
            using (var dialog = new InputDialog("Rename Objects", instruction, proposal))
            {
                if (dialog.ShowDialog() != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.InputValue))
                {
                    return false;
                }
                var command = new RenameObjectsCommand(document) { ObjectName = dialog.InputValue.Trim(), UseAnalysisStore = useAnalysis };
                command.SetObjectIds(objectIds);
                return Browser.ExecuteCommand(command);
            }
        }
    }
}
