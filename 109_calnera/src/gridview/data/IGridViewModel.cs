using System;

namespace calnera.gridview.data
{
    public interface IGridViewModel
    {
        event EventHandler ItemsChanged;
        event EventHandler SummaryItemsChanged;

        IGridViewItemCollection Items
        {
            get;
        }

        IGridViewItemCollection SummaryItems
        {
            get;
        }

        /// <summary>
        /// Fills the given row's content for the supplied columns; the page loader's LoadRow
        /// override is the expected caller.
        /// </summary>
        void GetContent(GridViewRow row, GridViewColumn[] columns);

        string NoContentMessage
        {
            get;
        }

        /// <summary>
        /// AbstractGridViewModel answers false to both, so a model without a barchart needs no
        /// override of these two properties.
        /// </summary>
        bool ShowBarchart
        {
            get;
        }

        bool ShowComparisonBarchart
        {
            get;
        }
    }
}
