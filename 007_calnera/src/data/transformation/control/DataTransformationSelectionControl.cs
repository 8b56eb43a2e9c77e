/*
 * Lets the user pick one data transformation from a sortable list view, which toolbar buttons
 * switch between a view grouped by category and a flat list. initializeFromDescriptors rebuilds
 * the groups and items, picks the first selection and wires selection handling. After that, each
 * newly selected item updates SelectedDescriptor and raises SelectedDescriptorChanged. The control
 * also remembers the last selected index and restores it when a click leaves nothing selected, so
 * once the list has a selection it keeps one.
 */
using BrowserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
// using ShareUI.CS; (not in this code base; nothing of it is used here)
// using ShareUI.Controls; (not in this code base; nothing of it is used here)
using System.Drawing;
using calnera.data.transformation.Properties;

namespace calnera.data.transformation.control {
    internal class DataTransformationSelectionControl : System.Windows.Forms.UserControl
    {
        public event EventHandler SelectedDescriptorChanged;

        public DataTransformationDescriptorWrapper SelectedDescriptor { get; private set; }

        /// <summary>
        /// Index of the last selected item, or -1 when there is none; handleOnSelectedIndexChanged
        /// uses it to restore the selection.
        /// </summary>
        private int m_previousIndex = -1;

        public DataTransformationSelectionControl() {
            InitializeComponent();
            m_sortableListView.AutoResizeColumns(System.Windows.Forms.ColumnHeaderAutoResizeStyle.None);
        }

        public List<DataTransformationDescriptorWrapper> initializeFromDescriptors(ICollection<DataTransformationDescriptor> descriptors, DataTransformationDescriptorWrapper initialDescriptor)
        {
            // The handler is detached during the rebuild so that clearing, adding and preselecting
            // items do not raise SelectedDescriptorChanged; it is attached again near the end.
            m_sortableListView.ItemSelectionChanged -= handleOnSelectedItemChanged;
            m_sortableListView.BeginUpdate();
            m_sortableListView.Groups.Clear();
            m_sortableListView.Items.Clear();

            List<ListViewGroup> s = new List<ListViewGroup>();
            // First pass creates one group for each distinct non-empty category, in first-seen
            // order, with categories compared by exact string equality.
            foreach (DataTransformationDescriptor descriptor in descriptors)
            {
                if (!String.IsNullOrEmpty(descriptor.Category) && (s.Find((g) => { return String.Equals(g.Header, descriptor.Category); }) == null))
                {
                    var groupItem = new ListViewGroup();
                    groupItem.Header = descriptor.Category;
                    s.Add(groupItem);
                }
            }

            foreach (ListViewGroup groupItem in s)
            {
                m_sortableListView.Groups.Add(groupItem);
            }

            // Descriptors whose category is null, empty or unmatched fall into this trailing
            // group.
            ListViewGroup group = new ListViewGroup("Other Filters");
            m_sortableListView.Groups.Add(group);


            var items = new List<DataTransformationDescriptorWrapper>();
            foreach (DataTransformationDescriptor descriptor in descriptors)
            {
                ListViewGroup groupItem = s.Find((g) => { return String.Equals(g.Header, descriptor.Category); });
                if (groupItem == null)
                    groupItem = group;

                var item = new DataTransformationDescriptorWrapper(descriptor);

                // When the new wrapper's Name equals the initial descriptor's name, the caller's
                // wrapper object is used instead, so the list view and the returned list hold that
                // same instance.
                if (initialDescriptor != null && item.Name.Equals(initialDescriptor.Descriptor.Name))
                {
                    item = initialDescriptor;
                }

                item.Group = groupItem;

                m_sortableListView.Items.Add(item);
                items.Add(item);
            }

            if (m_sortableListView.Items.Count > 0)
            {
                // With no initial descriptor, the first crop transformation in insertion order is
                // chosen; failing that, item 0 is used.
                if (initialDescriptor == null)
                {
                    foreach (DataTransformationDescriptorWrapper item in m_sortableListView.Items)
                    {
                        if (item.Descriptor is calnera.data.transformation.general.CropTransformationDescriptor)
                        {
                            initialDescriptor = item;
                            break;
                        }
                    }
                }
                if(initialDescriptor == null)
                    initialDescriptor = (DataTransformationDescriptorWrapper)m_sortableListView.Items[0];

                initialDescriptor.Focused = true;
                initialDescriptor.Selected = true;
            }

            SelectedDescriptor = initialDescriptor;

            m_sortableListView.Sort();
            m_sortableListView.EndUpdate();
            // Read after Sort, so the stored index is the item's position in sorted order.
            m_previousIndex = initialDescriptor != null ? initialDescriptor.Index : -1;
            m_sortableListView.ItemSelectionChanged += handleOnSelectedItemChanged;


            // The single column is sized to the view width less 4 pixels, and the Resize handler
            // keeps it that way.
            m_sortableListView.Columns[0].Width = m_sortableListView.Width - 4;
            m_sortableListView.Resize += m_sortableListView_Resize;

            return items;
        }

        internal void SelectTransformation(string transformationId)
        {
            if (string.IsNullOrWhiteSpace(transformationId))
                return;

            // i counts positions in Items order, the same indices that SelectedIndices uses. The
            // id match is case-sensitive, and a blank or unknown id leaves the selection
            // unchanged.
            int i = 0;
            int newSelectedIndex = -1;
            foreach (DataTransformationDescriptorWrapper item in m_sortableListView.Items)
            {
                if (transformationId.Equals(item.Descriptor.Id))
                {
                    newSelectedIndex = i;
                    break;
                }
                ++i;
            }

            if (newSelectedIndex == -1)
                return;

            // Replacing the selection raises ItemSelectionChanged, which updates
            // SelectedDescriptor and notifies subscribers.
            m_sortableListView.SelectedIndices.Clear();
            m_sortableListView.SelectedIndices.Add(newSelectedIndex);
        }

        #region private functions

        private void invokeDescriptorChanged()
        {
            // Copied to a local so the null check and the call see the same delegate.
            EventHandler handler = SelectedDescriptorChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void switchListViewMode(object sender, EventArgs e)
        {
            ToolStripButton button = sender as ToolStripButton;
            // The buttons do not check themselves on click, so Checked here is the state before
            // the click; clicking the active mode does nothing. Otherwise only the clicked button
            // ends up checked, and groups are shown only in grouped mode.
            if (button.Checked) return;
            m_showListButton.Checked = (sender == m_showListButton);
            m_showTreeButton.Checked = (sender == m_showTreeButton);
            m_sortableListView.ShowGroups = m_showTreeButton.Checked;
        }

        private void handleOnSelectedIndexChanged(object sender, EventArgs e)
        {
            // A click on empty space can clear the selection; the previous index is then selected
            // again.
            if (m_sortableListView.SelectedIndices.Count == 0 && m_previousIndex >= 0)
                m_sortableListView.SelectedIndices.Add(m_previousIndex);
        }

        private void handleOnSelectedItemChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Deselection events and reselection of the current item are ignored. The old item is
            // deselected before the new wrapper is stored and the event is raised.
            if (e.IsSelected && e.Item != SelectedDescriptor)
            {
                m_previousIndex = e.ItemIndex;
                if (SelectedDescriptor != null && SelectedDescriptor.Selected)
                    SelectedDescriptor.Selected = false;
                SelectedDescriptor = e.Item as DataTransformationDescriptorWrapper;
                invokeDescriptorChanged();
            }
        }

        private void m_sortableListView_Resize(object sender, EventArgs e)
        {
            m_sortableListView.Columns[0].Width = m_sortableListView.Width - 4;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_sortableListView = new BrowserControls.SortableListView();
            this.m_nameColumn = new System.Windows.Forms.ColumnHeader();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.m_showTreeButton = new System.Windows.Forms.ToolStripButton();
            this.m_showListButton = new System.Windows.Forms.ToolStripButton();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_sortableListView
            // 
            this.m_sortableListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_nameColumn});
            this.m_sortableListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_sortableListView.FullRowSelect = true;
            this.m_sortableListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_sortableListView.Location = new System.Drawing.Point(0, 25);
            this.m_sortableListView.MultiSelect = false;
            this.m_sortableListView.Name = "m_sortableListView";
            this.m_sortableListView.ShowItemToolTips = true;
            this.m_sortableListView.Size = new System.Drawing.Size(150, 125);
            this.m_sortableListView.SortColumn = 0;
            this.m_sortableListView.TabIndex = 1;
            this.m_sortableListView.UseCompatibleStateImageBehavior = false;
            this.m_sortableListView.UseDefaultSorting = true;
            this.m_sortableListView.View = System.Windows.Forms.View.Details;
            this.m_sortableListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.handleOnSelectedItemChanged);
            this.m_sortableListView.SelectedIndexChanged += new System.EventHandler(this.handleOnSelectedIndexChanged);
            // 
            // m_nameColumn
            // 
            this.m_nameColumn.Text = "Name";
            this.m_nameColumn.Width = 146;
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_showTreeButton,
            this.m_showListButton});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(150, 25);
            this.toolStrip.TabIndex = 1;
            this.toolStrip.Text = "toolStrip1";
            // 
            // m_showTreeButton
            // 
            this.m_showTreeButton.Checked = true;
            this.m_showTreeButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_showTreeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_showTreeButton.Image = global::calnera.data.transformation.Properties.Resources.grouped;
            this.m_showTreeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_showTreeButton.Name = "m_showTreeButton";
            this.m_showTreeButton.Size = new System.Drawing.Size(23, 22);
            this.m_showTreeButton.Text = "showTreeButton";
            this.m_showTreeButton.ToolTipText = "List all transformations grouped by category";
            this.m_showTreeButton.Click += new System.EventHandler(this.switchListViewMode);
            // 
            // m_showListButton
            // 
            this.m_showListButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_showListButton.Image = global::calnera.data.transformation.Properties.Resources.bullets;
            this.m_showListButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_showListButton.Name = "m_showListButton";
            this.m_showListButton.Size = new System.Drawing.Size(23, 22);
            this.m_showListButton.Text = "showListButton";
            this.m_showListButton.ToolTipText = "List all transformations sorted by name";
            this.m_showListButton.Click += new System.EventHandler(this.switchListViewMode);
            // 
            // DataTransformationSelectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_sortableListView);
            this.Controls.Add(this.toolStrip);
            this.Name = "DataTransformationSelectionControl";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private BrowserControls.SortableListView m_sortableListView;
        private ToolStrip toolStrip;
        private ToolStripButton m_showTreeButton;
        private ToolStripButton m_showListButton;
        private System.Windows.Forms.ColumnHeader m_nameColumn;
    }
}
