namespace calnera.gridview
{
    /// <summary>
    /// Interface to access cell renderer methods
    /// </summary>
    /// <remarks>
    /// The grid view assumes, that an cell renderer accepts
    /// an object of type <see cref="CellRenderArgs"/> as paint information.
    /// </remarks>
    public interface IGridviewCellRenderer
    {
        /// <summary>
        /// Renders the cell content
        /// </summary>
        /// <remarks>
        /// This method is called on paint events of the cell area.
        /// </remarks>
        /// <param name="args">Arguments for cell rendering</param>
        void RenderContent(CellRenderArgs args);
    }
}
