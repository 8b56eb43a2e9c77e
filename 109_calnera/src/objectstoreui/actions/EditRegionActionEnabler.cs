/*
 * Enables region editing only when the view has a document, exactly one selected id (GetSingle
 * gives -1 otherwise), an object store factory, and an object whose type code is 20.
 */
using calnera.browser;
using calnera.objectstore;
using calnera.objectstoreui.data;

namespace calnera.objectstoreui.actions
{
    internal class EditRegionActionEnabler : SelectionAvailableActionEnabler
    {
        public EditRegionActionEnabler()
        {
        }

        public override bool isEnabled(ViewerContext viewerContext)
        {
            if (viewerContext == null || !viewerContext.hasDocument())
            {
                return false;
            }
            var id = viewerContext.getViewModel().getViewSelection().GetSingle();
            if (id == -1)
            {
                return false;
            }
            var factory = ObjectReferenceSource.Create(viewerContext).Factory;
            if(factory == null)
            {
                return false;
            }
            using var commands = factory.CreateCommands();
            var types = commands.GetObjectTypes([id]);
            // GetObjectTypes is queried with a single id, so index 0 is that object's type. The
            // commands object is disposed when the method returns.
            return types[0] == 20;
        }
    }
}
