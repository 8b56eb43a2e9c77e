/*
 * Gives grid models the events for item and summary item changes and defaults for the message and
 * bar chart flags, leaving the item collections and content loading to subclasses.
 */
using System;
using calnera.gridview;

using calnera.objectstoreui.preferences;


namespace calnera.gridview.data
{
    public abstract class AbstractGridViewModel : IGridViewModel
    {
        public abstract IGridViewItemCollection Items { get; }
        public abstract IGridViewItemCollection SummaryItems { get; }

        public event EventHandler ItemsChanged;
        public event EventHandler SummaryItemsChanged;

        public virtual string NoContentMessage { get; set; }

        /// <summary>
        /// Fills the row's cell values for the given columns; the renderer calls it for each row
        /// when no page cache is used.
        /// </summary>
        public abstract void GetContent(GridViewRow row, GridViewColumn[] columns);

        public virtual bool ShowBarchart => false;
        /// <summary>
        /// Read from ObjectPreferences once, when the model is created; later preference changes do
        /// not reach an existing model.
        /// </summary>
        public virtual bool ShowComparisonBarchart { get; }  = ObjectPreferences.ShowComparisonBarchart;

        protected AbstractGridViewModel()
        {
        }

        protected virtual void OnItemsChanged(EventArgs e)
        {
            this.ItemsChanged?.Invoke(this, e);
        }
        protected virtual void OnSummaryItemsChanged(EventArgs e)
        {
            this.SummaryItemsChanged?.Invoke(this, e);
        }
    }
}
