using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
using calnera.analysis.utils;
using BrowserControls;
using Button = System.Windows.Forms.Button;

// ReSharper disable once CheckNamespace
namespace calnera.analysisui.settings
{
    internal partial class MultipleOptionsItemControl<T> : UserControl
    {
        /// <summary>
        /// This matches the designer width of the remove button and is overwritten in the
        /// constructor.
        /// </summary>
        private int m_removeWidth = 23;

        private OptionItemModel<T> m_selectedItem = new OptionItemModel<T>();
        
        public MultipleOptionsItemControl()
        {
            InitializeComponent();

            // Set style
            m_toolstrip.BackColor = BackColor;
            m_toolstrip.Renderer = new InputItemToolStripRenderer();
            m_selectButton.DropDownDirection = ToolStripDropDownDirection.BelowLeft;
            // Keeps the designed width so that IsRemovable can restore the button after it has
            // been collapsed to 0.
            m_removeWidth = m_removeButton.Width;

            // Set TableLayout columns and rows
            m_toolstrip.SuspendLayout();
            // LayoutSettings is only a TableLayoutSettings after LayoutStyle is set to Table, so
            // this order is required.
            m_toolstrip.LayoutStyle = ToolStripLayoutStyle.Table;
            var tableLayout = m_toolstrip.LayoutSettings as TableLayoutSettings;
            System.Diagnostics.Debug.Assert(tableLayout != null);
            tableLayout.RowCount = 1;
            tableLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 25));
            // Set column count based on existing items
            tableLayout.ColumnCount = m_toolstrip.Items.Count;
            // Add column style for each item in the toolstrip
            foreach (ToolStripItem item in m_toolstrip.Items.Cast<ToolStripItem>())
            {
                if (item == m_selectButton)
                {
                    item.Dock = DockStyle.Fill;
                    item.TextAlign = ContentAlignment.MiddleLeft;
                    tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                }
                else
                {
                    // Top and Bottom anchoring stretches the item to the 25 pixel row height.
                    item.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
                    item.Dock = DockStyle.None;
                    item.ImageAlign = ContentAlignment.MiddleCenter;
                    item.TextAlign = ContentAlignment.MiddleCenter;
                    tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 1));
                }
            }
            m_toolstrip.ResumeLayout(true);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            m_toolstrip.BackColor = BackColor;
        }

        /// <summary>
        /// Handles all clicks on items in the items list. Sets the item of "SelectedItem".
        /// </summary>
        /// <param name="sender">Will be the clicked option menu item.</param>
        /// <param name="e">Contains no meaningful data, or some such.</param>
        private void OnInputItemClick(object sender, EventArgs e)
        {
            var MenuItem = sender as OptionMenuItem;
            // The sender is always an OptionMenuItem, because this handler is only attached in the
            // OptionMenuItem constructor. SelectedItem is never null, so the new Item is written
            // into the current model.
            SelectedItem.Item = MenuItem.Item;
        }

        private void m_removeButton_Click(object sender, EventArgs e)
        {
            RemoveClicked?.Invoke(this, EventArgs.Empty);
        }

        private void m_selectButton_DropDownOpening(object sender, EventArgs e)
        {
            // Update checked state of all menu items to reflect the current selection
            foreach (var checkableMenu in m_selectButton.DropDownItems.OfType<ICheckedOptionMenuItem>())
                checkableMenu.UpdateCheckedState(SelectedItem?.Item);
        }

        #region IOptionItemControl Members
        public event EventHandler RemoveClicked;

        public OptionItemModel<T> SelectedItem
        {
            get { return m_selectedItem; }
            // A null value is replaced by an empty model, so readers and OnInputItemClick can
            // always use Item.
            set { m_selectedItem = value ?? new OptionItemModel<T>(); }
        }

        public string ButtonText
        {
            set { m_selectButton.Text = value; }
        }

        public string ButtonTooltip
        {
            set { m_selectButton.ToolTipText = value; }
        }

        public Image ButtonImage
        {
            set { m_selectButton.Image = value; }
        }

        public bool IsRemovable
        {
            set
            {
                m_toolstrip.SuspendLayout();
                if (value)
                {
                    // Show "Remove" button
                    m_removeButton.Width = m_removeWidth;
                    // Hide space to remove button
                    m_removeSpace.Width = 0;
                }
                else
                {
                    // Hide "Remove" button
                    m_removeButton.Width = 0;
                    m_removeSpace.Width = 0;
                }
                m_toolstrip.ResumeLayout(true);
            }
        }

        public int Indent
        {
            set
            {
                // Each indent level is 15 pixels, so an indent of 2 gives a 30 pixel spacer.
                m_space.Width = value*15;
            }
        }

        /// <summary>
        /// Inserts additional menu items into the dropdown. 
        /// </summary>
        /// <param name="items">The items to offer in the dropdown</param>
        public void SetAvailableItems(OptionItem<T>[] items, bool groupItems, bool showLatest)
        {
            // The dropdown is rebuilt from scratch on every call.
            m_selectButton.DropDownItems.Clear();

            // Show latest items first
            if (showLatest)
                m_selectButton.DropDownItems.AddRange(
                    items.Where(i => i.IsLatest).OrderBy(i => i.LatestIndex).Select(i => new OptionMenuItem(i, false, OnInputItemClick)).ToArray());

            if (groupItems)
            {
                // Add group separator
                if (showLatest)
                    m_selectButton.DropDownItems.Add(new ToolStripMenuCategory("All"));

                // GroupBy keeps the order in which each group first appears in items.
                foreach (var group in items.GroupBy(item => item.Group))
                {
                    // Add item directly if it's the only item in this group and named like the group
                    if (group.Count() == 1 && group.Key == group.First().Name)
                    {
                        var item = group.First();
                        m_selectButton.DropDownItems.Add(new OptionMenuItem(item, false, OnInputItemClick));
                    }
                    // Otherwise, add all items
                    else
                    {
                        // Create group item and add all items to it
                        var toolStripDropDownItem = new GroupMenuItem(group.Key);
                        toolStripDropDownItem.DropDownItems.AddRange(group.Select(i => new OptionMenuItem(i, false, OnInputItemClick)).ToArray());
                        m_selectButton.DropDownItems.Add(toolStripDropDownItem);
                    }

                }
            }
            // In case we're not grouping items, add all non-latest items
            else
            {
                // These items are created hidden, with their group in the text, and become visible
                // only while they are the current selection.
                m_selectButton.DropDownItems.AddRange(items.Where(i => !i.IsLatest).Select(i => new OptionMenuItem(i, true, OnInputItemClick)).ToArray());
            }
        }

        /// <summary>
        /// This lets DropDownOpening and GroupMenuItem update nested entries without knowing their
        /// concrete type.
        /// </summary>
        private interface ICheckedOptionMenuItem
        {
            bool UpdateCheckedState(OptionItem<T> item);
        }

        private class GroupMenuItem : ToolStripMenuItem, ICheckedOptionMenuItem
        {
            public GroupMenuItem(string name)
            {
                Text = name;
            }

            public bool UpdateCheckedState(OptionItem<T> checkedItem)
            {
                // Check if any items are checked
                var isChecked = false;
                // Every child is updated with no early exit, so all nested Checked states are
                // refreshed, not just the first match.
                foreach (var checkableMenu in DropDownItems.OfType<ICheckedOptionMenuItem>())
                {
                    if (checkableMenu.UpdateCheckedState(checkedItem))
                        isChecked = true;
                }
                // Show "Checked" symbol as long as we contain at least one checked item
                Image = isChecked ? Resources.OperationPartResources.checked_16 : null;
                return isChecked;
            }
        }

        private class OptionMenuItem : ToolStripMenuItem, ICheckedOptionMenuItem
        {
            public OptionMenuItem(OptionItem<T> item, bool isHidden, EventHandler clickHandler)
            {
                Item = item;
                IsHidden = isHidden;
                // Show alias + (type) if not in normal list
                Text = isHidden ? item.Name + $" ({item.Group})" : item.Name;
                Click += clickHandler;
            }

            /// <summary>
            /// Whether this item is hidden
            /// </summary>
            public bool IsHidden { get; }
            /// <summary>
            /// The item that this menu entry represents
            /// </summary>
            public OptionItem<T> Item { get; }

            public bool UpdateCheckedState(OptionItem<T> item)
            {
                Checked = item == Item;

                // Hidden items visibility controlled by checked state
                if (IsHidden)
                    Visible = Checked;

                return Checked;
            }
        }
        #endregion // IOptionItemControl Members
    }
}
