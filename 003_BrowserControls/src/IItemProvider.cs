using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Source of the items a MultiIconControl shows, with the indices of the selected ones.
    /// </summary>
    public interface IItemProvider
    {
        Item this[int index] { get; }

        int Count { get; }

        IEnumerable<int> SelectedIndices { get; set; }

        event EventHandler ItemsChanged;

        event EventHandler SelectionChanged;

        /// <summary>
        /// Adds the context menu entries for the given item (null when no item was right-clicked).
        /// </summary>
        void FillItemContextMenu(Item targetItem, ToolStripItemCollection items);
    }
}
