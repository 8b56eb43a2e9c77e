/*
 * Mirrors the convert-to-object enabler but for groups. It returns true only when the context has
 * a document and the selection yields one id whose type is Group in the store chosen by
 * UseAnalysis.
 */
using calnera.browser;
using calnera.eveviewer;
using calnera.objectstore;
using calnera.newvision.@object.Interfaces;
using calnera.objectstore.commands;

namespace calnera.eveviewer.actions
{
    internal class GroupSelectionAvailableActionEnabler : SelectionAvailableActionEnabler
    {
        public GroupSelectionAvailableActionEnabler() : base() { }
        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (viewerContext == null || viewerContext.hasDocument() == false)
                return false;
            var viewModel = viewerContext.getViewModel();
            long? id = viewModel.getViewSelection().GetSingle();
            if (id.HasValue == false)
                return false;
            Document document = viewerContext.getDocument();
            var objectSettings = viewerContext.getStackViewModel().ObjectSettings;
            // The using block disposes the command set once the lookup returns. Index 0 of the
            // result is the type of the one id passed in.
            using (var commands = DocumentObjectStore.GetStore(document, objectSettings.UseAnalysis).CreateCommands())
            {
                return commands.GetObjectTypes(new[] { id.Value })[0] == (int)ObjectType.Group;
            }
        }
    }
}
