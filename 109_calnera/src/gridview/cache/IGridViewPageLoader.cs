namespace calnera.gridview.cache
{
    /// <summary>
    /// Request content for a page
    /// </summary>
    public interface IGridViewPageLoader
    {
        /// <summary>
        /// Requests content for an existing grid view page
        /// </summary>
        /// <param name="page">Grid view page</param>
        void RequestExistingPage(GridViewPage page);

        /// <summary>
        /// Requests content for an empty grid view page
        /// </summary>
        /// <param name="page">Grid view page</param>
        void RequestNewPage(GridViewPage page);

        /// <summary>
        /// Cancels an request
        /// </summary>
        /// <param name="page">Grid view page</param>
        void CancelRequest(GridViewPage page);

        /// <summary>
        /// Cancels all requests
        /// </summary>
        void CancelAll();
    }
}
