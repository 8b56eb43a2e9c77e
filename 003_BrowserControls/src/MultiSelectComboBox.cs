using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Combo-box look-alike for the items of an IItemProvider: the box shows the labels of the
    /// selected items, a click drops down a list with one checkable entry per item. With
    /// MultiSelect off a choice replaces the selection; ProhibitEmptySelection keeps the last
    /// selected item from being unchecked.
    /// </summary>
    [ToolboxItem(false)]
    public class MultiSelectComboBox : Control
    {
        private IItemProvider m_itemProvider;
        private ToolStripDropDown m_dropDown;

        public MultiSelectComboBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            MultiSelect = true;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IItemProvider ItemProvider
        {
            get { return m_itemProvider; }
            set
            {
                if (m_itemProvider == value)
                    return;
                if (m_itemProvider != null)
                {
                    m_itemProvider.ItemsChanged -= HandleProviderChanged;
                    m_itemProvider.SelectionChanged -= HandleProviderChanged;
                }
                m_itemProvider = value;
                if (m_itemProvider != null)
                {
                    m_itemProvider.ItemsChanged += HandleProviderChanged;
                    m_itemProvider.SelectionChanged += HandleProviderChanged;
                }
                Invalidate();
            }
        }

        [DefaultValue(true)]
        public bool MultiSelect { get; set; }

        [DefaultValue(false)]
        public bool ProhibitEmptySelection { get; set; }

        /// <summary>
        /// Control shown as the drop-down instead of the item list; null uses the item list.
        /// </summary>
        [DefaultValue(null)]
        public Control PopupControl { get; set; }

        /// <summary>
        /// Control below which the drop-down opens; null opens it below this box.
        /// </summary>
        [DefaultValue(null)]
        public Control PopupControlOwner { get; set; }

        [Browsable(false)]
        public bool DroppedDown
        {
            get { return m_dropDown != null && m_dropDown.Visible; }
        }

        public override string Text
        {
            get
            {
                if (m_itemProvider == null || m_itemProvider.SelectedIndices == null)
                    return string.Empty;
                return string.Join(", ", m_itemProvider.SelectedIndices
                    .Where(i => i >= 0 && i < m_itemProvider.Count)
                    .Select(i => m_itemProvider[i].Label));
            }
            set { }
        }

        protected override Size DefaultSize
        {
            get { return new Size(150, 21); }
        }

        private void HandleProviderChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(HandleProviderChanged), sender, e);
                return;
            }
            Invalidate();
        }

        /// <summary>
        /// Applies a click on item <paramref name="index"/> to the provider's selection.
        /// </summary>
        public void ToggleItem(int index)
        {
            if (m_itemProvider == null)
                return;
            var selected = (m_itemProvider.SelectedIndices ?? Enumerable.Empty<int>()).ToList();
            if (selected.Contains(index))
            {
                if (ProhibitEmptySelection && selected.Count == 1)
                    return;
                selected.Remove(index);
            }
            else if (MultiSelect)
            {
                selected.Add(index);
                selected.Sort();
            }
            else
            {
                selected = new List<int> { index };
            }
            m_itemProvider.SelectedIndices = selected;
            Invalidate();
        }

        public void ShowDropDown()
        {
            Control owner = PopupControlOwner ?? this;
            m_dropDown?.Dispose();
            if (PopupControl != null)
            {
                m_dropDown = new ToolStripDropDown();
                m_dropDown.Items.Add(new ToolStripControlHost(PopupControl) { Margin = Padding.Empty, Padding = Padding.Empty });
            }
            else
            {
                var menu = new ContextMenuStrip();
                int count = m_itemProvider == null ? 0 : m_itemProvider.Count;
                var selected = m_itemProvider?.SelectedIndices?.ToList() ?? new List<int>();
                for (int i = 0; i < count; ++i)
                {
                    int index = i;
                    Item item = m_itemProvider[i];
                    var entry = new ToolStripMenuItem(item.Label, item.Icon) { Checked = selected.Contains(i) };
                    entry.Click += (s, e) => ToggleItem(index);
                    menu.Items.Add(entry);
                }
                m_dropDown = menu;
            }
            m_dropDown.Show(owner, new Point(0, owner.Height));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && Enabled)
                ShowDropDown();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle bounds = ClientRectangle;
            e.Graphics.Clear(Enabled ? SystemColors.Window : SystemColors.Control);
            ControlPaint.DrawBorder(e.Graphics, bounds, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            int buttonWidth = SystemInformation.VerticalScrollBarWidth;
            var buttonBounds = new Rectangle(bounds.Right - buttonWidth - 1, bounds.Top + 1, buttonWidth, bounds.Height - 2);
            ControlPaint.DrawComboButton(e.Graphics, buttonBounds, Enabled ? ButtonState.Normal : ButtonState.Inactive);
            var textBounds = new Rectangle(bounds.Left + 3, bounds.Top, buttonBounds.Left - bounds.Left - 3, bounds.Height);
            TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ItemProvider = null;
                m_dropDown?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
