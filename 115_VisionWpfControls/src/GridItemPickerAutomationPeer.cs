/*
 * Exposes a GridItemPicker to UI Automation as a data grid, answering the table, grid and
 * selection patterns. Row and column counts use EffectiveDimension when HideEmptyRowsAndColumns is
 * set and Dimension otherwise. Cells are looked up by row-major index in the item container
 * generator, and headers come from the peers of the row and column header hosts. Children and
 * selection are built only from containers that already exist, through GetPeerForElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Vision.Wpf.Controls
{
    internal class GridItemPickerAutomationPeer
        : FrameworkElementAutomationPeer, ITableProvider, IGridProvider, ISelectionProvider
    {
        private GridItemPicker picker;

        public GridItemPickerAutomationPeer(GridItemPicker owner) : base(owner)
        {
            this.picker = owner;
        }

        public RowOrColumnMajor RowOrColumnMajor => RowOrColumnMajor.RowMajor;

        /// <summary>
        /// The counts switch with HideEmptyRowsAndColumns, so they report only the rows and columns
        /// shown when empty ones are hidden.
        /// </summary>
        public int ColumnCount => picker.HideEmptyRowsAndColumns ? picker.EffectiveDimension.Columns : picker.Dimension.Columns;

        public int RowCount => picker.HideEmptyRowsAndColumns ? picker.EffectiveDimension.Rows : picker.Dimension.Rows;


        public bool CanSelectMultiple => picker.CanMultiselect;

        public bool IsSelectionRequired => false;

        public IRawElementProviderSimple[] GetRowHeaders()
        {
            // Each child peer of the row header host is wrapped as a provider, and the result
            // keeps the host's child order.
            return (GetPeerForElement(picker.GetRowHeaderItemHost()) as ItemsControlAutomationPeer).GetChildren()
                .Select(c => ProviderFromPeer(c)).ToArray();
        }

        public IRawElementProviderSimple[] GetColumnHeaders()
        {
            // The null-conditional makes this return null when the column header host has no
            // ItemsControl peer.
            return (GetPeerForElement(picker.GetColumnHeaderItemHost()) as ItemsControlAutomationPeer)?.GetChildren()
                .Select(ProviderFromPeer).ToArray();
        }

        public IRawElementProviderSimple GetItem(int row, int column)
        {
            // Row-major index over Dimension.Columns: with 4 columns, row 2 column 1 gives 4*2+1 =
            // 9. The result is null when no container exists at that index.
            var index = picker.Dimension.Columns * row + column;
            var container = GetPeerForElement(picker.ItemContainerGenerator.ContainerFromIndex(index) as GridItemPickerItem);
            return container != null ? ProviderFromPeer(container) : null;
        }

        public IRawElementProviderSimple[] GetSelection()
        {
            // Null selected items are dropped first; items with no generated container map to null
            // and are filtered out below.
            var items = picker.SelectedItems.Cast<object>().Where(i => i != null)
                .Select(i => picker.ItemContainerGenerator.ContainerFromItem(i) as GridItemPickerItem);

            if (items != null && items.Any())
            {
                return items.Where(i => i != null).Select(GetPeerForElement).Where(i => i != null)
                    .Select(ProviderFromPeer).ToArray();
            }

            return Array.Empty<IRawElementProviderSimple>();
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var owner = (GridItemPicker)base.Owner;
            var children = new List<AutomationPeer>();

            // Children are listed only once all containers are generated; before that the peer
            // reports an empty list.
            if (owner.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                for (int i = 0; i < owner.Items.Count; i++)
                {
                    var item = owner.ItemContainerGenerator.ContainerFromIndex(i) as GridItemPickerItem;
                    if (item != null)
                    {
                        var peer = GetPeerForElement(item);
                        if (peer != null)
                        {
                            children.Add(peer);
                        }
                    }
                }
            }

            return children;
        }

        protected override string GetClassNameCore()
        {
            return "GridItemPicker";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataGrid;
        }

        /// <summary>
        /// Reuses the element's existing peer when FromElement finds one and creates one otherwise;
        /// a null element gives null.
        /// </summary>
        private static AutomationPeer GetPeerForElement(UIElement element)
        {
            if (element is null)
            {
                return null;
            }

            var peer = UIElementAutomationPeer.FromElement(element);
            if (peer is null)
            {
                peer = CreatePeerForElement(element);
            }

            return peer;
        }
    }
}
