namespace calnera.objecttrackeditor.tools {
    /// <summary>
    /// Different modes of create/select/edit/delete
    /// </summary>
    internal enum ToolMode {
        /// <summary>
        /// Selection mode
        /// </summary>
        Select,
        /// <summary>
        /// Creation mode
        /// </summary>
        Create,
        /// <summary>
        /// Editing mode
        /// </summary>
        Edit,
        /// <summary>
        /// Deletion mode
        /// </summary>
        Delete
    }
}
