/*
 * A model with empty item and summary collections whose GetContent leaves every row as it is.
 */
using calnera.gridview;

namespace calnera.gridview.data
{
    internal class EmptyGridViewModel : AbstractGridViewModel
    {
        private GridViewItemCollection m_items = new GridViewItemCollection();
        private GridViewItemCollection m_summaryItems = new GridViewItemCollection();

        public override IGridViewItemCollection Items => m_items;
        public override IGridViewItemCollection SummaryItems => m_summaryItems;

        /// <summary>
        /// Adds no cell values and leaves Finished unset.
        /// </summary>
        public override void GetContent(GridViewRow row, GridViewColumn[] columns)
        {

        }
    }
}
