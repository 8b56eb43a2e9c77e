namespace calnera.browser
{
    public partial class ToolManager
    {
        /// <summary>Whether a tool with the id is registered.</summary>
        public bool existsTool(string id)
        {
            return getTool(id) != null;
        }

        /// <summary>Activates the registered tool with the id in the active viewer context, without a user state.</summary>
        public bool activateTool(string id)
        {
            return activateTool(id, null);
        }
    }

    public partial class Tool
    {
        /// <summary>The id of the tool's contribution.</summary>
        public string getId()
        {
            return Info?.id;
        }
    }
}
