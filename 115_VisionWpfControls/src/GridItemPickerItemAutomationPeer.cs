/*
 * Represents one GridItemPicker cell to UI Automation as a data item that answers the
 * selection-item, grid-item and table-item patterns. Its position is the item's Row and Column,
 * and each cell spans a single row and column. The containing grid and the header lookups go
 * through the peer of ParentItemPicker. Selection changes write IsSelected directly, while Select
 * hands the item to the parent picker.
 */
using System;
using Vision.Wpf.Controls;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace Vision.Wpf.Controls
{
    internal class GridItemPickerItemAutomationPeer
        : FrameworkElementAutomationPeer, ISelectionItemProvider, IGridItemProvider, ITableItemProvider
    {
        public GridItemPickerItemAutomationPeer(GridItemPickerItem owner) : base(owner)
        {
        }

        /// <summary>
        /// The cast holds because the constructor only accepts a GridItemPickerItem.
        /// </summary>
        private GridItemPickerItem PickerItem => (GridItemPickerItem)base.Owner;

        public bool IsSelected => PickerItem.IsSelected;

        public IRawElementProviderSimple SelectionContainer => ContainingGrid;

        public int Column => PickerItem.Column;

        public int ColumnSpan => 1;

        public IRawElementProviderSimple ContainingGrid
        {
            get
            {
                // An item with no parent picker reports no containing grid, and therefore no
                // selection container.
                if (PickerItem.ParentItemPicker == null)
                {
                    return null;
                }

                var parentPeer = CreatePeerForElement(PickerItem.ParentItemPicker);
                return ProviderFromPeer(parentPeer);
            }
        }

        public int Row => PickerItem.Row;

        public int RowSpan => 1;

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Selection item, grid item and table item are all served by this peer.
            if (patternInterface == PatternInterface.SelectionItem || patternInterface == PatternInterface.GridItem
                || patternInterface == PatternInterface.TableItem)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        public void AddToSelection()
        {
            // Only this item's flag is set; whether other items remain selected is left to the
            // picker.
            if (!IsSelected)
            {
                PickerItem.IsSelected = true;
            }
        }
        
        public void RemoveFromSelection()
        {
            if (IsSelected)
            {
                PickerItem.IsSelected = false;
            }
        }

        public void Select()
        {
            // Needs a ParentItemPicker, which is dereferenced with no null check; the picker makes
            // this item the single selection.
            PickerItem.ParentItemPicker.MakeSingleSelection(PickerItem);
        }

        public IRawElementProviderSimple[] GetColumnHeaderItems()
        {
            // Get the header from the parent picker's column header peer
            if (CreatePeerForElement(PickerItem.ParentItemPicker) is GridItemPickerAutomationPeer parentPeer)
            {
                var headers = parentPeer.GetColumnHeaders();
                // Column indexes the header array directly: with 3 headers, Column 2 returns
                // headers[2] and Column 3 returns an empty array.
                if (headers.Length > Column)
                {
                    return new[] { headers[Column] };
                }
            }
            return Array.Empty<IRawElementProviderSimple>();
        }

        public IRawElementProviderSimple[] GetRowHeaderItems()
        {
            // Get the header from the parent picker's row header peer
            if (CreatePeerForElement(PickerItem.ParentItemPicker) is GridItemPickerAutomationPeer parentPeer)
            {
                var headers = parentPeer.GetRowHeaders();
                // Same bound check for rows: Row must be below the number of row headers.
                if (headers.Length > Row)
                {
                    return new[] { headers[Row] };
                }
            }
            return Array.Empty<IRawElementProviderSimple>();
        }

        protected override string GetClassNameCore()
        {
            return "GridItemPickerItem";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataItem;
        }
    }
}
