namespace calnera.objectstoreui.data
{
    /// <summary>
    /// Keys of the document user data the object views read.
    /// </summary>
    internal static class ObjectUserData
    {
        /// <summary>The analysis experiment attached to the document, as the analysis UI stores it.</summary>
        public const string Analysis = "analysis.ui.experiment";
    }
}
