/*
 * Shows the items of an IItemProvider either as toggle buttons on a toolbar, when there are no
 * more than ToolbarMaxIconCount of them, or in a MultiSelectComboBox that shares the same
 * provider. Selection flows both ways: the provider's SelectionChanged updates the checked
 * buttons, and button clicks write SelectedIndices back to the provider. The m_updatingToolStrip
 * flag stops each direction from re-triggering the other. A right-click records the button's item,
 * so the provider can fill the context menu for that item. Provider events and assignments that
 * arrive on another thread are marshalled to the UI thread with Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Log = log4net.LogManager;

namespace BrowserControls
{
    public class Item
    {
        private Image m_icon;

        public string Label { get; set; }
        /// <summary>
        /// The icon is loaded lazily: the first read with no icon calls IconLoader and caches the
        /// result. If the loader returns null, it is called again on the next read.
        /// </summary>
        public Image Icon
        {
            get
            {
                if (m_icon == null && IconLoader != null)
                {
                    m_icon = IconLoader();
                }
                return m_icon;
            }
            set
            {
                m_icon = value;
            }
        }
        public Func<Image> IconLoader { get; set; }
    }
    public class MultiIconControl : UserControl
    {

        private IItemProvider m_itemProvider;
        /// <summary>
        /// The setter does not rebuild, so a new limit takes effect only at the next RebuildItems.
        /// </summary>
        private int m_toolbarMaxIconCount = 5;
        private bool m_allowMultiSelection = true;
        /// <summary>
        /// This flag is true while code changes button Checked states, so
        /// HandleToolStripButtonCheckChanged ignores those changes instead of treating them as user
        /// clicks.
        /// </summary>
        private bool m_updatingToolStrip;
        /// <summary>
        /// Set by a right mouse-down on a button, then used and cleared when the context menu
        /// opens.
        /// </summary>
        private Item m_contextMenuTarget;
        private Size m_designedSize;
        private System.ComponentModel.IContainer components;
        private PlainColorToolStrip m_toolStrip;
        private MultiSelectComboBox m_comboBox;
        private System.Windows.Forms.ContextMenuStrip m_contextMenuStrip;

        public MultiIconControl()
        {
            this.InitializeComponent();
            // The size from InitializeComponent is kept until the first resize replaces it. The
            // handler removes itself, so only that first resize counts. RebuildItems restores this
            // size when switching to the combo box under AutoSize.
            m_designedSize = Size;
            Resize += HandleInitialResize;
        }

        /// <summary>
        /// Whatever size is proposed, the current Size is returned, so layout keeps the size that
        /// RebuildItems sets.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            return Size;
        }
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IItemProvider ItemProvider
        {
            get { return m_itemProvider; }
            set
            {
                if (InvokeRequired)
                {
                    // Invoke runs the assignment on the UI thread and waits for it to finish.
                    Invoke(new Action(() => ItemProvider = value));
                    return;
                }
                // Assigning the provider that is already set does no rewiring and no rebuild.
                if (m_itemProvider == value)
                {
                    return;
                }
                if (m_itemProvider != null)
                {
                    // The old provider is unsubscribed so that its events no longer update this
                    // control.
                    m_itemProvider.ItemsChanged -= HandleItemsChanged;
                    m_itemProvider.SelectionChanged -= HandleSelectionChanged;
                }
                m_itemProvider = value;
                if (m_itemProvider != null)
                {
                    m_itemProvider.ItemsChanged += HandleItemsChanged;
                    m_itemProvider.SelectionChanged += HandleSelectionChanged;
                }
                m_comboBox.ItemProvider = value;
                RebuildItems();
            }
        }
        [Description("Up to this number, the items are displayed in a toolbar.")]
        [System.ComponentModel.DefaultValue(5)]
        public int ToolbarMaxIconCount
        {
            get { return m_toolbarMaxIconCount; }
            set { m_toolbarMaxIconCount = value; }
        }

        [Description("Specifies whether or not more than one item can be selected by the user")]
        [System.ComponentModel.DefaultValue(true)]
        public bool MultiSelect
        {
            get { return m_allowMultiSelection; }
            set
            {
                m_allowMultiSelection = value;
                // The combo box gets the flag now, while the toolbar reads m_allowMultiSelection
                // each time a button is clicked.
                m_comboBox.MultiSelect = value;
            }
        }
        private void HandleInitialResize(object sender, EventArgs e)
        {
            Resize -= HandleInitialResize;
            m_designedSize = Size;
        }
        private void HandleItemsChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler(HandleItemsChanged), sender, e);
                return;
            }
            RebuildItems();
        }

        private void HandleSelectionChanged(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler(HandleSelectionChanged), sender, e);
                return;
            }
            // Events from a provider that is no longer the current one are ignored.
            if (m_itemProvider != sender)
            {
                return;
            }
            m_updatingToolStrip = true;
            try
            {
                ToolStripButton[] buttons = m_toolStrip.Items.OfType<ToolStripButton>().ToArray();
                for (int i = 0; i < buttons.Length; ++i)
                {
                    // Button i stands for item i, because PopulateToolbar adds one button per item
                    // in index order.
                    buttons[i].Checked = m_itemProvider.SelectedIndices.Contains(i);
                }

            }
            catch (Exception ex)
            {
                Log.GetLogger(typeof(MultiIconControl)).Error("Error while selecting.", ex);
                System.Windows.Forms.MessageBox.Show(ParentForm, "Internal error. See log file for details.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                m_updatingToolStrip = false;
            }
        }

        private void HandleToolStripButtonCheckChanged(object sender, EventArgs e)
        {
            if (m_updatingToolStrip)
            {
                return;
            }
            try
            {
                // Setting Checked on the other buttons below raises this handler again. The flag
                // makes those nested calls return at once.
                m_updatingToolStrip = true;
                ToolStripButton button = (ToolStripButton)sender;
                IEnumerable<ToolStripButton> otherButtons = m_toolStrip.Items.OfType<ToolStripButton>().Except(Enumerable.Repeat(button, 1));
                // A plain click, any modifier other than Ctrl alone, or any click while MultiSelect
                // is off, selects only the clicked button, and clicking a checked button leaves it
                // checked. A Ctrl-click toggles, but the last checked button cannot be cleared, so
                // at least one item stays selected.
                if (ModifierKeys != Keys.Control || !m_allowMultiSelection)
                {
                    foreach (ToolStripButton bt in otherButtons)
                    {
                        bt.Checked = false;
                    }
                    button.Checked = true;
                }
                else
                {
                    // CheckOnClick has already toggled the button. If the Ctrl-click cleared the
                    // only checked button, it is checked again.
                    if (!otherButtons.Any(b => b.Checked))
                    {
                        button.Checked = true;
                    }
                }
                UpdateSelectionFromToolStrip();
            }
            catch (Exception ex)
            {
                Log.GetLogger(typeof(MultiIconControl)).Error("Error while selecting.", ex);
                System.Windows.Forms.MessageBox.Show(ParentForm, "Internal error. See log file for details.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                m_updatingToolStrip = false;
            }
        }
        private void RebuildItems()
        {
            if (IsDisposed)
            {
                return;
            }
            SuspendLayout();
            // A null provider counts as zero items. With the default limit of 5, five items give
            // the toolbar and six give the combo box.
            if ((ItemProvider == null ? 0 : ItemProvider.Count) <= ToolbarMaxIconCount)
            {
                m_toolStrip.Visible = true;
                m_comboBox.Visible = false;
                PopulateToolbar();
                // Under AutoSize, the control takes the toolbar's size, or the remembered designed
                // size when the combo box is shown.
                if (AutoSize)
                {
                    Size = m_toolStrip.Size;
                }
            }
            else
            {
                m_toolStrip.Visible = false;
                m_comboBox.Visible = true;
                if (AutoSize)
                {
                    Size = m_designedSize;
                }
            }
            ResumeLayout();
        }
        private void PopulateToolbar()
        {
            // The toolbar is cleared before the null check, so a null provider leaves it empty.
            m_toolStrip.Items.Clear();
            if (ItemProvider == null)
            {
                return;
            }
            m_toolStrip.SuspendLayout();
            for (int i = 0; i < this.ItemProvider.Count; ++i)
            {
                Item item = ItemProvider[i];
                var btn = new ToolStripButton
                {
                    ToolTipText = item.Label,
                    Tag = item,
                    Image = item.Icon,
                    CheckOnClick = true,
                    Checked = ItemProvider.SelectedIndices != null && ItemProvider.SelectedIndices.Contains(i)
                };
                // A button with no icon shows its label as text.
                if (btn.Image == null)
                {
                    btn.Text = item.Label;
                }
                // The handlers are attached after Checked is set in the initializer, so the
                // initial state raises no selection update.
                btn.CheckedChanged += HandleToolStripButtonCheckChanged;
                btn.MouseDown += HandleToolStripButtonMouseDown;
                m_toolStrip.Items.Add(btn);
            }
            m_toolStrip.ResumeLayout();
        }
        private void HandleToolStripButtonMouseDown(object sender, MouseEventArgs e)
        {
            ToolStripButton button = (ToolStripButton)sender;
            // Only the right button records the target item.
            if (e.Button == MouseButtons.Right)
            {
                m_contextMenuTarget = (Item)button.Tag;
            }
        }
        private void UpdateSelectionFromToolStrip()
        {
            // Example: checked states [true, false, true] produce the indices [0, 2].
            bool[] selection = m_toolStrip.Items.OfType<ToolStripButton>().Select(b => b.Checked).ToArray();
            List<int> selectedIndices = new List<int>();
            for (int i = 0; i < selection.Length; ++i)
            {
                if (selection[i])
                {
                    selectedIndices.Add(i);
                }
            }
            this.m_itemProvider.SelectedIndices = selectedIndices;
        }
        private void HandleContextMenuStripOpen(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ContextMenuStrip cms = (ContextMenuStrip)sender;
            // The items are copied to an array before they are disposed, because disposing can
            // change the collection while it is being enumerated.
            foreach (ToolStripItem item in cms.Items.Cast<ToolStripItem>().ToArray())
            {
                item.Dispose();
            }
            cms.Items.Clear();
            if (this.ItemProvider != null)
            {
                // The target can be null when the menu opens without a right-click on a button.
                this.ItemProvider.FillItemContextMenu(m_contextMenuTarget, cms.Items);
            }
            // Clearing the target stops a later opening from reusing an earlier item.
            m_contextMenuTarget = null;
            // Opening is cancelled when the provider added no items, so no empty menu appears.
            e.Cancel = cms.Items.Count == 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The components container owns the context menu strip created in
                // InitializeComponent.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both the combo box and the toolbar are added as children. The toolbar sits at the origin
        /// with no grip and carries the context menu. RebuildItems decides which of the two is
        /// visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_comboBox = new MultiSelectComboBox();
            this.m_toolStrip = new PlainColorToolStrip();
            this.SuspendLayout();
            // 
            // m_contextMenuStrip
            // 
            this.m_contextMenuStrip.Name = "m_contextMenuStrip";
            this.m_contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            this.m_contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.HandleContextMenuStripOpen);
            // 
            // m_comboBox
            // 
            this.m_comboBox.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_comboBox.Location = new System.Drawing.Point(0, 2);
            this.m_comboBox.Name = "m_comboBox";
            this.m_comboBox.PopupControl = null;
            this.m_comboBox.PopupControlOwner = this.m_comboBox;
            this.m_comboBox.ProhibitEmptySelection = true;
            this.m_comboBox.Size = new System.Drawing.Size(150, 21);
            this.m_comboBox.TabIndex = 2;
            // 
            // m_toolStrip
            // 
            this.m_toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolStrip.ContextMenuStrip = this.m_contextMenuStrip;
            this.m_toolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.m_toolStrip.Size = new System.Drawing.Size(102, 25);
            this.m_toolStrip.TabIndex = 0;
            this.m_toolStrip.Text = "plainColorToolStrip1";
            // 
            // MultiIconControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_comboBox);
            this.Controls.Add(this.m_toolStrip);
            this.Name = "MultiIconControl";
            this.Size = new System.Drawing.Size(150, 25);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
