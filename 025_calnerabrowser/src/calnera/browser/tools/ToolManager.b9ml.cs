namespace calnera.browser
{
    public partial class ToolManager
    {
        /// <summary>
        /// Activates the registered tool with the id in the active viewer context, with no user
        /// state.
        /// </summary>
        public bool activateTool(string id)
        {
            return activateTool(id, null);
        }
    }
}
