/*
 * Enables surface commands only in one case: the context has a document and the selection yields
 * one id whose stored object type is Surface.
 */
using calnera.browser;
using calnera.eveviewer;
using calnera.objectstore;
using calnera.newvision.@object.Interfaces;
using calnera.objectstore.commands;

namespace calnera.eveviewer.actions
{
    internal class ConvertToObjectSelectionAvailableActionEnabler : SelectionAvailableActionEnabler
    {
        public ConvertToObjectSelectionAvailableActionEnabler() : base() { }

        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (viewerContext == null || viewerContext.hasDocument() == false) return false;
            var viewModel = viewerContext.getViewModel();
            long? id = viewModel.getViewSelection().GetSingle();
            if (id.HasValue == false) return false;
            Document document = viewerContext.getDocument();
            var objectSettings = viewerContext.getStackViewModel().ObjectSettings;
            // Opens a command set on the object store chosen by UseAnalysis, and the using block
            // disposes it after the lookup. GetObjectTypes takes an array, so the single id is
            // wrapped and element 0 of the result is its type.
            using (var commands = DocumentObjectStore.GetStore(document, objectSettings.UseAnalysis).CreateCommands())
            {
                return commands.GetObjectTypes(new[] { id.Value })[0] == (int)ObjectType.Surface;        
            }
        }
    }
}
