namespace calnera.browser
{
    public partial class ToolManager
    {
        /// <summary>
        /// Activates the registered tool with the id in the active viewer context; false for an
        /// unknown id or when the tool does not become active.
        /// </summary>
        public bool activateTool(string id, object userState)
        {
            ToolInfo info = getTool(id);
            return info != null && activateTool(info, BrowserUI.ViewerManager.getActiveViewerContext(), userState);
        }
    }
}
