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
        EditMultiple,
        // The draw tool's names: Edit is editing one object without an active app, ErrorUnset no function chosen yet.
        Edit = EditSingle, ErrorUnset = None,
        Shared = None, // the draw tool's name without an active app: nothing in edit, the next drawing makes a new object (Create)
    }
}
