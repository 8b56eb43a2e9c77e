/*
 * Enables an action only when the view selection's GetSingle returns a non-negative id and the
 * object store, chosen by the analysis setting, reports that object's type as Surface.
 */
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.types;
using System.Windows.Controls;

namespace calnera.eveviewer.actions
{
    class SurfaceSelectionAvailableActionEnabler : SelectionAvailableActionEnabler
    {
        public SurfaceSelectionAvailableActionEnabler() : base()
        { }

        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (viewerContext == null || !viewerContext.hasDocument()) return false;

			var selectedItem = viewerContext.getViewModel().getViewSelection().GetSingle();
			if (selectedItem < 0)
				return false;

			var document = viewerContext.getDocument();
			var objectViewSettings = viewerContext.getStackViewModel().ObjectSettings;
			// The commands object is disposed on return, after the single type lookup.
			using (IObjectStoreCommands objectStore = DocumentObjectStore.GetStore(document, objectViewSettings.UseAnalysis).CreateCommands())
			{
				return objectStore.GetObjectTypes(new long[] { selectedItem })[0] == ObjectTypes.Surface;
			}
        }
    }
}
