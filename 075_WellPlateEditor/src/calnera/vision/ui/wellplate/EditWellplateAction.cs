/*
 * Plug-in that offers a well plate editor both as a menu action and as a command id.
 * registerActions adds the action with a document-based enabler and registers a command factory
 * for the id. The factory creates OpenWellplateEditorCommand, which finds a viewer context and
 * runs the action by its ID through the action manager. The action's Run passes that context to
 * WellplateEditor.Open, which activates an editor that is already open or creates one.
 */
using calnera.ImageAbstraction;

using calnera.browser;
using calnera.browser.commands;

using WellPlateEditor.dialog;


namespace calnera.vision.ui.wellplate
{
    // Declare the ui extensions (UIContributionInfo, UIContributionEnabler) as internal
    // since they are not part of the PlugIn's public API.
    // The UIContributionInfo will provide the necessary information for building up the ui.
    // The UIContributionEnabler object will regularly be queried by the framework whether its condition is fulfilled.  
    internal class EditWellplateAction : UIContributionInfo
    {
        /// <summary>
        /// Shared by registration and by OpenWellplateEditorCommand.execute, which runs the action
        /// through this key.
        /// </summary>
        internal const string ID = "calnera.vision.ui.wellplate.WellPlateEditor";

        public EditWellplateAction()
        {
            this.id = ID;
            this.label = "Edit Well Plate...";
            this.menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Data", "Tools");
        }

        /// <summary>
        /// viewerContext is the context the framework or OpenWellplateEditorCommand supplies.
        /// </summary>
        public override void Run(ViewerContext viewerContext, object userData)
        {
            WellplateEditor.Open(viewerContext);
        }
    }

    class OpenWellplateEditorCommand : calnera.browser.commands.Command
    {
        /// <summary>
        /// The factory compares incoming ids with this value using string equality.
        /// </summary>
        public static string ID = "calnera.vision.ui.wellplate.OpenWellPlateEditor";

        public OpenWellplateEditorCommand(calnera.browser.IContext context)
        {
            ExecutionContext = context;
        }

        public override bool execute()
        {
            if (ExecutionContext == null)
            {
                return false;
            }
            // The execution context may itself be a viewer context; otherwise one is looked up
            // through the document.
            var viewerContext = ExecutionContext as ViewerContext;
            if (viewerContext == null)
            {
                var document = ExecutionContext.getDocument();
                if (document == null)
                {
                    return false;
                }
                // The first ViewerDocumentLock among the document's locks supplies the viewer
                // context; other lock types are skipped.
                var documentLocks = Browser.DocumentHandler.getDocumentLocks(document);
                foreach (var lockobj in documentLocks)
                {
                    var lockdoc = lockobj as ViewerDocumentLock;
                    if (lockdoc != null)
                    {
                        viewerContext = lockdoc.ViewerContext;
                        break;
                    }
                }
            }
            if (viewerContext != null)
            {
                // The action runs by ID instead of calling the editor directly.
                BrowserUI.ActionManager.runAction(EditWellplateAction.ID, viewerContext);
                return true;
            }
            // Returns false when no viewer context was found, for example when the document has no
            // ViewerDocumentLock.
            return false;
        }

        public override string getDescription()
        {
            return "Open Well Plate Editor";
        }
    }

    class WellplateEditorCommandFactory : calnera.browser.commands.ICommandFactory
    {
        public calnera.browser.commands.Command getCommand(string commandId, calnera.browser.IContext context)
        {
            // Any other id gets null, meaning this factory does not handle it.
            if (commandId == OpenWellplateEditorCommand.ID)
            {
                return new OpenWellplateEditorCommand(context);
            }
            // not handled
            return null;
        }
    }

    // Declare the Plugin class as public, otherwise it won't be recognized as a PlugIn entry point by the loader code.
    public class Plugin : calnera.browser.runtime.IPlugin, calnera.browser.IActionProvider
    {
        public object getExtensionObject(string extensionPointId)
        {
            // The same plug-in object is returned for every extension point id.
            return this;
        }

        public void registerActions(calnera.browser.ActionManager actionManager)
        {
            // The action's enabled state comes from this enabler, built with the WellPlateSetup
            // modification.
            var documentAvailable = new calnera.browser.WritableDocumentAvailableActionEnabler(Modifications.WellPlateSetup);
            actionManager.addAction(new EditWellplateAction(), documentAvailable);
            // Lets the command id be executed globally, reaching the same action.
            Browser.GlobalCommandFactory.registerFactory(OpenWellplateEditorCommand.ID, new WellplateEditorCommandFactory());
        }
    }
}
