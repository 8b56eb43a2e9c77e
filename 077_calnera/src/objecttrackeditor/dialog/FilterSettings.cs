/*
 * A WinForms panel that narrows objects by one object type and a set of checked tags, kept in step
 * with a FilterSettingsViewModel. Model changes come in through OnItemsChanged, which copies the
 * tag list and has UpdateUI rebuild the visible tag list, filtered by the search text and sorted
 * by name. User edits go out through ApplyFilter, which sends the chosen type, the checked visible
 * tags and the All/Any mode to UpdateSelection. While the m_suspendUpdate counter is above zero,
 * the handlers ignore the changes that UpdateUI makes to the combo box and check boxes, so those
 * changes are not sent back to the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using BrowserControls;
using calnera.objecttrackeditor.Properties;
using calnera.objectstoreui.data;
using calnera.objectstoreui.dialog;

namespace calnera.objecttrackeditor.dialog
{
	internal class FilterSettings : UserControl
	{
		private IContainer components;

		private AutoCheckListView m_listview;

		private ClearTextBox m_searchTextBox;

		private ToolStripButton m_All;

		private ToolStripButton m_Any;

		private ToolStripButton m_clearFilterButton;

		private SafeComboBox m_typeFilter;

		private TableLayoutPanel typeLocationPanel;

		private FilterSettingsViewModel m_model;

		private ObjectTypeEntry[] m_typeEntries = ObjectTypeEntry.GetSpotEntries();

		private TagReference[] m_tagList = new TagReference[0];

		/// <summary>
		/// Same order as the list view's items, because ItemChecked looks up the tag by item index;
		/// the two must be replaced together.
		/// </summary>
		private TagReference[] m_visibleTagList = new TagReference[0];

		private ToolStripLabel m_tagsLabel;

		private System.Windows.Forms.Timer m_tagUpdateTimer;

		private ToolStripLabel m_filterLabel;

		private int m_suspendUpdate;

		private ToolStripMenuItem m_renameTagToolStripMenuItem;

		public FilterSettingsViewModel Model
		{
			get
			{
				return m_model;
			}
			set
			{
				// Moves both event subscriptions from the old model to the new one, then refreshes
				// at once; assigning null leaves the control detached.
				if (m_model != null)
				{
					m_model.ItemsChanged -= OnItemsChanged;
					m_model.SelectionChanged -= OnItemsChanged;
				}
				m_model = value;
				if (m_model != null)
				{
					m_model.ItemsChanged += OnItemsChanged;
					m_model.SelectionChanged += OnItemsChanged;
					OnItemsChanged(this, EventArgs.Empty);
				}
			}
		}

		public FilterSettings()
		{
			InitializeComponent();
			m_typeFilter.Items.AddRange(m_typeEntries);
		}

		private void m_Any_Click(object sender, EventArgs e)
		{
			// Any and All behave as a radio pair: clicking the one already checked does nothing,
			// otherwise the mode flips and the filter is sent again.
			if (!m_Any.Checked)
			{
				m_Any.Checked = true;
				m_All.Checked = false;
				ApplyFilter();
			}
		}

		private void m_All_Click(object sender, EventArgs e)
		{
			if (!m_All.Checked)
			{
				m_Any.Checked = false;
				m_All.Checked = true;
				ApplyFilter();
			}
		}

		private void OnItemsChanged(object sender, EventArgs e)
		{
			m_tagList = m_model.Items.ToArray();
			m_suspendUpdate++;
			UpdateUI();
			m_suspendUpdate--;
			UpdateStatus();
		}

		private void m_listview_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (m_suspendUpdate == 0)
			{
				// Restarting the timer on each toggle means a burst of quick check clicks sends
				// one ApplyFilter, when the timer first ticks.
				m_visibleTagList[e.Item.Index].Selected = e.Item.Checked;
				m_tagUpdateTimer.Stop();
				m_tagUpdateTimer.Start();
			}
		}

		private void m_filter_TextChanged(object sender, EventArgs e)
		{
			if (m_suspendUpdate == 0)
			{
				UpdateUI();
				UpdateStatus();
			}
		}

		private void UpdateUI()
		{
			m_suspendUpdate++;
			// FirstOrDefault yields null when no entry matches, which clears the combo box.
			m_typeFilter.SelectedItem = m_typeEntries.FirstOrDefault((ObjectTypeEntry x) => x.Type == m_model.Selection.ObjectType);
			// Unions the known tag names with the selected ones, so a selected tag missing from
			// Items still appears checked; items {a,b} with selection {c} give a and b unchecked,
			// c checked.
			HashSet<string> hashSet = new HashSet<string>(m_tagList.Select((TagReference tag) => tag.TagName));
			TagReference[] array;
			if (m_model.Selection.Tags != null && m_model.Selection.Tags.Length != 0)
			{
				hashSet.UnionWith(m_model.Selection.Tags);
				array = hashSet.Select((string tag) => new TagReference
				{
					Selected = m_model.Selection.Tags.Contains(tag),
					TagName = tag
				}).ToArray();
			}
			else
			{
				array = hashSet.Select((string tag) => new TagReference
				{
					Selected = false,
					TagName = tag
				}).ToArray();
			}
			string text = m_searchTextBox.Text;
			// Selected tags always stay visible; the others must contain the text, ignoring case.
			TagReference[] array2 = string.IsNullOrWhiteSpace(text) ? array : array.Where((TagReference x) => x.Selected || x.TagName.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0).ToArray();
			array2 = array2.OrderBy((TagReference x) => x.TagName).ToArray();
			// The list view is repopulated only when AreSame reports a difference; otherwise only
			// the array is swapped, so later checks write into the new objects.
			if (!TagReference.AreSame(m_visibleTagList, array2))
			{
				m_visibleTagList = array2;
				ListViewItem[] items = m_visibleTagList.Select((TagReference x) => new ListViewItem
				{
					Text = x.TagName,
					Checked = x.Selected
				}).ToArray();
				m_listview.BeginUpdate();
				m_listview.Items.Clear();
				m_listview.Items.AddRange(items);
				m_listview.EndUpdate();
			}
			else
			{
				m_visibleTagList = array2;
			}
			bool enabled = (m_model.Selection.Tags != null && m_model.Selection.Tags.Length != 0) || m_model.Selection.ObjectType.HasValue;
			m_clearFilterButton.Enabled = enabled;
			m_suspendUpdate--;
		}

		private void ApplyFilter()
		{
			int? objectType = null;
			// UpdateUI keeps every selected tag visible, so reading checks from the visible list
			// drops none of them.
			string[] tags = m_visibleTagList.Where((TagReference tag) => tag.Selected).Select((TagReference t) => t.TagName).ToArray();
			bool modal = m_All.Checked;
			if (m_typeFilter.SelectedItem is ObjectTypeEntry objectTypeEntry)
			{
				objectType = objectTypeEntry.Type;
			}
			m_model.UpdateSelection(objectType, tags, modal);
		}

		private void UpdateStatus()
		{
			m_tagsLabel.Text = $"Tags: {m_model.Items.Count}";
		}

		private void m_typeFilter_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_suspendUpdate == 0)
			{
				ApplyFilter();
			}
		}

		private void clearFilterButton_Click(object sender, EventArgs e)
		{
			m_model.UpdateSelection(null, null, false);
		}

		private void m_listview_SizeChanged(object sender, EventArgs e)
		{
			// Keeps the single headerless column as wide as the view.
			m_listview.Columns[0].Width = m_listview.ClientSize.Width;
		}

		private void m_tagUpdateTimer_Tick(object sender, EventArgs e)
		{
			ApplyFilter();
			UpdateStatus();
			// Stopping here makes the timer fire once per burst of clicks.
			m_tagUpdateTimer.Stop();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
            this.m_listview = new BrowserControls.AutoCheckListView();
            System.Windows.Forms.ColumnHeader columnHeader = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.ContextMenuStrip contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            System.Windows.Forms.ToolStripMenuItem toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_renameTagToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            BrowserControls.PlainColorToolStrip plainColorToolStrip = new BrowserControls.PlainColorToolStrip();
            this.m_tagsLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_All = new System.Windows.Forms.ToolStripButton();
            this.m_Any = new System.Windows.Forms.ToolStripButton();
            BrowserControls.PlainColorToolStrip header = new BrowserControls.PlainColorToolStrip();
            this.m_filterLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_clearFilterButton = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.Panel panel2 = new System.Windows.Forms.Panel();
            System.Windows.Forms.Panel panel3 = new System.Windows.Forms.Panel();
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            this.m_searchTextBox = new BrowserControls.ClearTextBox();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.TableLayoutPanel tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_typeFilter = new BrowserControls.SafeComboBox();
            this.typeLocationPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_tagUpdateTimer = new System.Windows.Forms.Timer(this.components);
            panel.SuspendLayout();
            contextMenuStrip.SuspendLayout();
            plainColorToolStrip.SuspendLayout();
            header.SuspendLayout();
            tableLayoutPanel.SuspendLayout();
            this.typeLocationPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            panel.BackColor = System.Drawing.SystemColors.Window;
            panel.Controls.Add(this.m_listview);
            panel.Dock = System.Windows.Forms.DockStyle.Fill;
            panel.Location = new System.Drawing.Point(0, 123);
            panel.Name = "tagContentPanel";
            panel.Padding = new System.Windows.Forms.Padding(9, 1, 0, 0);
            panel.Size = new System.Drawing.Size(254, 177);
            panel.TabIndex = 5;
            // 
            // m_listview
            // 
            this.m_listview.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_listview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader});
            this.m_listview.ContextMenuStrip = contextMenuStrip;
            this.m_listview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listview.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_listview.Location = new System.Drawing.Point(9, 1);
            this.m_listview.Name = "m_listview";
            this.m_listview.Size = new System.Drawing.Size(245, 176);
            this.m_listview.TabIndex = 0;
            this.m_listview.UseCompatibleStateImageBehavior = false;
            this.m_listview.View = System.Windows.Forms.View.Details;
            this.m_listview.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.m_listview_ItemChecked);
            this.m_listview.SizeChanged += new System.EventHandler(this.m_listview_SizeChanged);
            // 
            // columnHeader
            // 
            columnHeader.Width = 241;
            // 
            // contextMenuStrip
            // 
            contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripMenuItem,
            this.m_renameTagToolStripMenuItem});
            contextMenuStrip.Name = "tagContextMenu";
            contextMenuStrip.Size = new System.Drawing.Size(140, 48);
            // 
            // toolStripMenuItem
            // 
            toolStripMenuItem.Name = "removeTagToolStripMenuItem";
            toolStripMenuItem.Size = new System.Drawing.Size(139, 22);
            toolStripMenuItem.Text = "Delete Tag";
            // 
            // m_renameTagToolStripMenuItem
            // 
            this.m_renameTagToolStripMenuItem.Name = "m_renameTagToolStripMenuItem";
            this.m_renameTagToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
            this.m_renameTagToolStripMenuItem.Text = "Rename Tag";
            // 
            // plainColorToolStrip
            // 
            plainColorToolStrip.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            plainColorToolStrip.BackColor = System.Drawing.Color.FromArgb(207, 214, 229);
            plainColorToolStrip.CanOverflow = false;
            tableLayoutPanel.SetColumnSpan(plainColorToolStrip, 2);
            plainColorToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            plainColorToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            plainColorToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_tagsLabel,
            this.m_All,
            this.m_Any});
            plainColorToolStrip.Location = new System.Drawing.Point(0, 1);
            plainColorToolStrip.Name = "tagToolStrip";
            plainColorToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            plainColorToolStrip.Size = new System.Drawing.Size(254, 25);
            plainColorToolStrip.TabIndex = 1;
            // 
            // m_tagsLabel
            // 
            this.m_tagsLabel.Name = "m_tagsLabel";
            this.m_tagsLabel.Size = new System.Drawing.Size(34, 22);
            this.m_tagsLabel.Text = "Tags:";
            // 
            // m_All
            // 
            this.m_All.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_All.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_All.Image = global::calnera.objecttrackeditor.Properties.Resources.Intersect_16x;
            this.m_All.Name = "m_All";
            this.m_All.Size = new System.Drawing.Size(23, 22);
            this.m_All.Text = "Show objects with all selected tags.";
            this.m_All.Click += new System.EventHandler(this.m_All_Click);
            // 
            // m_Any
            // 
            this.m_Any.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_Any.Checked = true;
            this.m_Any.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_Any.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_Any.Image = global::calnera.objecttrackeditor.Properties.Resources.Union_16x;
            this.m_Any.Name = "m_Any";
            this.m_Any.Size = new System.Drawing.Size(23, 22);
            this.m_Any.Text = "Show objects with any selected tag.";
            this.m_Any.Click += new System.EventHandler(this.m_Any_Click);
            // 
            // header
            // 
            header.BackColor = System.Drawing.SystemColors.ScrollBar;
            header.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            header.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_filterLabel,
            this.m_clearFilterButton});
            header.Location = new System.Drawing.Point(0, 0);
            header.Name = "header";
            header.Padding = new System.Windows.Forms.Padding(3, 0, 1, 0);
            header.Size = new System.Drawing.Size(254, 25);
            header.TabIndex = 1;
            // 
            // m_filterLabel
            // 
            this.m_filterLabel.Name = "m_filterLabel";
            this.m_filterLabel.Size = new System.Drawing.Size(82, 22);
            this.m_filterLabel.Text = "Free spot filter";
            // 
            // m_clearFilterButton
            // 
            this.m_clearFilterButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_clearFilterButton.Image = global::calnera.objecttrackeditor.Properties.Resources.clear_filter_icon_16;
            this.m_clearFilterButton.Name = "m_clearFilterButton";
            this.m_clearFilterButton.Size = new System.Drawing.Size(54, 22);
            this.m_clearFilterButton.Text = "Clear";
            this.m_clearFilterButton.Click += new System.EventHandler(this.clearFilterButton_Click);
            // 
            // panel2
            // 
            panel2.BackColor = System.Drawing.SystemColors.ControlDark;
            panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel2.Location = new System.Drawing.Point(0, 0);
            panel2.Margin = new System.Windows.Forms.Padding(0);
            panel2.Name = "typeSep";
            panel2.Size = new System.Drawing.Size(254, 1);
            panel2.TabIndex = 2;
            // 
            // panel3
            // 
            panel3.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            panel3.BackColor = System.Drawing.SystemColors.ControlDark;
            tableLayoutPanel.SetColumnSpan(panel3, 2);
            panel3.Location = new System.Drawing.Point(0, 0);
            panel3.Margin = new System.Windows.Forms.Padding(0);
            panel3.Name = "sepTag";
            panel3.Size = new System.Drawing.Size(254, 1);
            panel3.TabIndex = 7;
            // 
            // label
            // 
            label.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            label.AutoSize = true;
            label.BackColor = System.Drawing.Color.FromArgb(207, 214, 229);
            label.Location = new System.Drawing.Point(0, 1);
            label.Margin = new System.Windows.Forms.Padding(0);
            label.Name = "typeLabel";
            label.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            label.Size = new System.Drawing.Size(254, 21);
            label.TabIndex = 5;
            label.Text = "Type:";
            // 
            // m_searchTextBox
            // 
            this.m_searchTextBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.m_searchTextBox.Location = new System.Drawing.Point(22, 26);
            this.m_searchTextBox.Margin = new System.Windows.Forms.Padding(0, 0, 2, 2);
            this.m_searchTextBox.Name = "m_searchTextBox";
            this.m_searchTextBox.Size = new System.Drawing.Size(230, 20);
            this.m_searchTextBox.TabIndex = 0;
            this.m_searchTextBox.TextChanged += new System.EventHandler(this.m_filter_TextChanged);
            // 
            // label2
            // 
            label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label2.Image = global::calnera.objecttrackeditor.Properties.Resources.Search_16xMD;
            label2.Location = new System.Drawing.Point(3, 29);
            label2.Name = "searchIcon";
            label2.Size = new System.Drawing.Size(16, 16);
            label2.TabIndex = 1;
            // 
            // tableLayoutPanel
            // 
            tableLayoutPanel.AutoSize = true;
            tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(207, 214, 229);
            tableLayoutPanel.ColumnCount = 2;
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableLayoutPanel.Controls.Add(panel3, 0, 0);
            tableLayoutPanel.Controls.Add(plainColorToolStrip, 0, 1);
            tableLayoutPanel.Controls.Add(label2, 0, 2);
            tableLayoutPanel.Controls.Add(this.m_searchTextBox, 1, 2);
            tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
            tableLayoutPanel.Location = new System.Drawing.Point(0, 75);
            tableLayoutPanel.Name = "tagSearchPanel";
            tableLayoutPanel.RowCount = 3;
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel.Size = new System.Drawing.Size(254, 48);
            tableLayoutPanel.TabIndex = 6;
            // 
            // m_typeFilter
            // 
            this.m_typeFilter.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.m_typeFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_typeFilter.FormattingEnabled = true;
            this.m_typeFilter.Location = new System.Drawing.Point(13, 25);
            this.m_typeFilter.Margin = new System.Windows.Forms.Padding(13, 3, 3, 3);
            this.m_typeFilter.Name = "m_typeFilter";
            this.m_typeFilter.Size = new System.Drawing.Size(238, 21);
            this.m_typeFilter.TabIndex = 1;
            this.m_typeFilter.SelectedIndexChanged += new System.EventHandler(this.m_typeFilter_SelectedIndexChanged);
            // 
            // typeLocationPanel
            // 
            this.typeLocationPanel.AutoSize = true;
            this.typeLocationPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.typeLocationPanel.BackColor = System.Drawing.SystemColors.Window;
            this.typeLocationPanel.ColumnCount = 1;
            this.typeLocationPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.typeLocationPanel.Controls.Add(panel2, 0, 0);
            this.typeLocationPanel.Controls.Add(label, 0, 1);
            this.typeLocationPanel.Controls.Add(this.m_typeFilter, 0, 2);
            this.typeLocationPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.typeLocationPanel.Location = new System.Drawing.Point(0, 25);
            this.typeLocationPanel.Name = "typeLocationPanel";
            this.typeLocationPanel.RowCount = 7;
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.typeLocationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.typeLocationPanel.Size = new System.Drawing.Size(254, 50);
            this.typeLocationPanel.TabIndex = 2;
            // 
            // m_tagUpdateTimer
            // 
            this.m_tagUpdateTimer.Tick += new System.EventHandler(this.m_tagUpdateTimer_Tick);
            // 
            // FilterSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(panel);
            this.Controls.Add(tableLayoutPanel);
            this.Controls.Add(this.typeLocationPanel);
            this.Controls.Add(header);
            this.Name = "FilterSettings";
            this.Size = new System.Drawing.Size(254, 300);
            panel.ResumeLayout(false);
            contextMenuStrip.ResumeLayout(false);
            plainColorToolStrip.ResumeLayout(false);
            plainColorToolStrip.PerformLayout();
            header.ResumeLayout(false);
            header.PerformLayout();
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel.PerformLayout();
            this.typeLocationPanel.ResumeLayout(false);
            this.typeLocationPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
	}
}
