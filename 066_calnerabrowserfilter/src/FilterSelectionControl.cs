/*
 * Lists filter descriptors in a single-column sortable list, either grouped by category or as one
 * flat list. Two toolbar buttons behave as a radio pair that switches the list's group display.
 * InitializeFromDescriptors must be called to fill the list, and each call rebuilds the groups and
 * items from scratch. Selection changes update SelectedDescriptor and raise
 * SelectedDescriptorChanged only when the selected wrapper actually changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.browser.filter {
    class FilterSelectionControl : UserControl {
        private SortableListView m_listView;

        private ToolStrip toolStrip1;
        private ToolStripButton m_showTreeButton;
        private ToolStripButton m_showListButton;
        private System.ComponentModel.IContainer components = null;

        public FilterSelectionControl() {
            // A half-built control is disposed before the exception is rethrown.
            try {
                InitializeComponent();
            } catch {
                Dispose();
                throw;
            }
        }

        public event EventHandler SelectedDescriptorChanged;

        private FilterDescriptorWrapper m_selectedDescriptor;

        public FilterDescriptorWrapper SelectedDescriptor {
            get {
                return m_selectedDescriptor;
            }
        }

        public void InitializeFromDescriptors(ICollection<IFilterDescriptor> descriptors) {
            m_listView.BeginUpdate();
            m_listView.Groups.Clear();
            m_listView.Items.Clear();

            // find all categories in available filters
            SortedDictionary<string, ListViewGroup> groups = new SortedDictionary<string, ListViewGroup>();
            foreach (IFilterDescriptor descr in descriptors) {
                // Null categories get no group, and a repeated category is added only once. The
                // sorted dictionary orders groups by name, so "Color" then "Blur" yields Blur,
                // Color.
                if ((descr.getCategory() != null) && (!groups.ContainsKey(descr.getCategory()))) {
                    ListViewGroup group = new ListViewGroup();
                    group.Header = descr.getCategory();
                    groups.Add(descr.getCategory(), group);
                }
            }
            // create a group for all the categories.
            foreach (ListViewGroup group in groups.Values) {
                m_listView.Groups.Add(group);
            }
            
            // all the other filters
            ListViewGroup other = new ListViewGroup("Other Filters");
            // Added after the category groups, so "Other Filters" comes last.
            m_listView.Groups.Add(other);

            ListViewGroup g;

            // add filters to their matching categories
            foreach (IFilterDescriptor descr in descriptors) {
                // Reset on every pass, so a descriptor without a category is never left in the
                // previous descriptor's group.
                g = other;
                if (descr.getCategory() != null) {
                    // Finds a group for any non-null category, because the first loop created one
                    // for each.
                    groups.TryGetValue(descr.getCategory(), out g);
                }
                FilterDescriptorWrapper filter = new FilterDescriptorWrapper(descr);
                filter.Group = g;
                m_listView.Items.Add(filter);
            }

            m_listView.Sort();
            // A width of -1 sizes the column to its longest item.
            m_listView.Columns[0].Width = -1;

            m_listView.EndUpdate();
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterSelectionControl));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.m_listView = new BrowserControls.SortableListView();
            this.m_showTreeButton = new System.Windows.Forms.ToolStripButton();
            this.m_showListButton = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.m_showTreeButton,
                this.m_showListButton
            });
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(392, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
               
            this.m_showTreeButton.Checked = true;
            this.m_showTreeButton.CheckState = CheckState.Checked;
            this.m_showTreeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_showTreeButton.Image = (System.Drawing.Image)resources.GetObject("grouped");
            this.m_showTreeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_showTreeButton.Name = "m_showTreeButton";
            this.m_showTreeButton.Size = new System.Drawing.Size(23, 22);
            this.m_showTreeButton.Text = "showTreeButton";
            this.m_showTreeButton.ToolTipText = "List all filters grouped by category";

            this.m_showListButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.m_showListButton.Image = (System.Drawing.Image)resources.GetObject("bullets");
            this.m_showListButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_showListButton.Name = "m_showListButton";
            this.m_showListButton.Size = new System.Drawing.Size(23, 22);
            this.m_showListButton.Text = "showTreeButton";
            this.m_showListButton.ToolTipText = "List all filters sorted by name";

            this.m_showTreeButton.Click += switchListViewMode;
            this.m_showListButton.Click += switchListViewMode;

            // 
            // m_listView
            // 
            this.m_listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listView.Location = new System.Drawing.Point(0, 25);
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new System.Drawing.Size(392, 321);
            this.m_listView.TabIndex = 1;
            this.m_listView.UseCompatibleStateImageBehavior = false;
            this.m_listView.MultiSelect = false;
            this.m_listView.Columns.Add("Name");
            this.m_listView.HeaderStyle = ColumnHeaderStyle.None;
            m_listView.SortColumn = 0;
            m_listView.UseDefaultSorting = true;
            this.m_listView.View = View.Details;
            this.m_listView.GridLines = false;
            this.m_listView.FullRowSelect = true;
            this.m_listView.ShowItemToolTips = true;
            this.m_listView.SelectedIndexChanged += handleOnSelectedIndexChanged;

            // 
            // FilterSelectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_listView);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FilterSelectionControl";
            this.Size = new System.Drawing.Size(392, 346);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    if (components != null)
                        components.Dispose();
                }
            } finally {
                base.Dispose(disposing);
            }
        }

        protected override void OnResize(EventArgs e) {
	        base.OnResize(e);

            // resize header to client size
            Size size = m_listView.ClientSize;
            // The single name column is stretched to the client width so it fills the view.
            m_listView.Columns[0].Width = size.Width;
        }

        private void switchListViewMode(object sender, EventArgs e) {
            // A click on the already checked button changes nothing, which keeps exactly one
            // button checked. Clicking the list button while the tree button is checked leaves the
            // list button checked, the tree button unchecked, and ShowGroups false.
            if (!((ToolStripButton)sender).Checked) {
                m_showListButton.Checked = sender == m_showListButton;
                m_showTreeButton.Checked =  sender == m_showTreeButton;
                m_listView.ShowGroups = m_showTreeButton.Checked;
            }
        }

        private void handleOnSelectedIndexChanged(Object sender, EventArgs e) {
            if ((m_listView.SelectedItems != null) && (m_listView.SelectedItems.Count > 0)) {
                // The comparison is by reference, so reselecting the same item raises no event.
                if (m_selectedDescriptor != m_listView.SelectedItems[0]) {
                    m_selectedDescriptor = m_listView.SelectedItems[0] as FilterDescriptorWrapper;
                    OnSelectedDescriptorChanged();
                }
            } else {
                // The event fires on deselection only if something was selected before.
                if (m_selectedDescriptor != null) {
                    m_selectedDescriptor = null;
                    OnSelectedDescriptorChanged();
                }
            }
        }

        private void OnSelectedDescriptorChanged() {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler handler = SelectedDescriptorChanged;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
