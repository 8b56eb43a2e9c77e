namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Style of tool
    /// </summary>
    public enum FunctionStyle
    {
        /// <summary>
        /// Unspecified function style
        /// </summary>
        None,

        /// <summary>
        /// Create a single object
        /// </summary>
        Create,

        /// <summary>
        /// Edit a single object
        /// </summary>
        EditSingle,

        /// <summary>
        /// Edit multiple objects
        /// </summary>
        EditMultiple
    }
}
