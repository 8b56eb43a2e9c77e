using calnera.browser.menus;

namespace calnera.objectstoreui.menus
{
    /// <summary>
    /// Class to fill the menu content of the context menu in the objects dialog
    /// </summary>
    class ContextMenuManager : MenuToolbarManager
    {
        /// <summary>
        /// The order of Add calls sets the order of the groups in the context menu, with
        /// feature-value entries near the top.
        /// </summary>
        public ContextMenuManager()
            : base("context.objects.dialog")
        {
            Add(new GroupMenuManager("start"));
            Add(new FeatureValueMenuManager("features"));
            // Each named group gets a header only when it contributes items.
            Add(new CategoryMenuManager("edit", "Edit"));
            Add(new CategoryMenuManager("groups", "Groups"));
            Add(new CategoryMenuManager("tags", "Tags"));
            Add(new CategoryMenuManager("analysis", "Analysis"));
            Add(new CategoryMenuManager("tracks", "Tracks"));
            Add(new CategoryMenuManager("traces", "Traces"));
        }
    }
}
