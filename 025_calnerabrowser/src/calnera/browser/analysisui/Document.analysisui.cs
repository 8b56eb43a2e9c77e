namespace calnera.browser
{
    public partial class Document
    {
        private IRestorePointManager m_restorePointManager;

        /// <summary>
        /// The document's restore points.
        /// </summary>
        public virtual IRestorePointManager RestorePointManager => m_restorePointManager ??= new RestorePointManager();
    }
}
