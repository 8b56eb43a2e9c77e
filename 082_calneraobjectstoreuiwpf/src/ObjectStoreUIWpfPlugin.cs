/*
 * Connects the object-store style UI to the browser. Every extension-point lookup returns this
 * same instance. The browser then calls each interface method to register six style actions, all
 * tied to document availability, plus one context-menu entry for selection styles in the objects
 * dialog and one preference page. The menu-manager hook does nothing.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.objectstoreui.wpf.actions;

namespace calnera.objectstoreui.wpf;

class ObjectStoreUIWpfPlugin : IPlugin, IActionProvider, IMenuToolbarProvider, IPreferencePageProvider
{
    object IPlugin.getExtensionObject(string extensionPointId)
    {
        return this;
    }

    void IActionProvider.registerActions(ActionManager actionManager)
    {
        // One enabler instance is shared by all six actions, so each is available under the same
        // document condition.
        DocumentAvailableActionEnabler documentEnabler = new DocumentAvailableActionEnabler();

        actionManager.addAction(new NewObjectStyleAction(), documentEnabler);
        actionManager.addAction(new EditObjectStylesAction(), documentEnabler);
        actionManager.addAction(new ApplyStylesAction(), documentEnabler);
        actionManager.addAction(new ResetStylesAction(), documentEnabler);
        actionManager.addAction(new CreateTagStyleAction(), documentEnabler);
        actionManager.addAction(new CreateSelectionStyleAction(), documentEnabler);
    }

    void IMenuToolbarProvider.RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
    {
        HasSelectionValidator selectionValidator = new();

        // A separate CreateSelectionStyleAction instance is created here, and the selection
        // validator controls this menu entry instead of the document enabler.
        ActionMenuToolbarEntry entry = new(new CreateSelectionStyleAction(), selectionValidator, null);
        menuToolbarRegistry.AddEntry(new MenuToolbarLocation("context.objects.dialog", "edit"), entry);
    }

    void IMenuToolbarProvider.RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry)
    {
    }

    void IPreferencePageProvider.registerPreferencePages(PreferencePageRegistry registry)
    {
        registry.registerPreferencePage(new preferences.ObjectStylePreferencesPage());
    }
}
