/*
 * Lets the user reorder and remove feature columns in a list box. It returns the kept columns in
 * their new order and the removed ones separately. SetColumns must be called before the dialog is
 * used: it wraps each column in a ColumnItem, binds the list, and flags columns matching
 * KnownFeatures.FixedUIFeatures by feature id and value index so they can't be removed. The Up,
 * Down and Remove handlers edit the bound list, and the buttons' enabled state is then recomputed
 * from the selection.
 */
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.dialog
{
	internal class ColumnOrderDialog : Form
	{
		private System.ComponentModel.IContainer components;
		private ListBox m_columnListBox;
		private TableLayoutPanel tableLayoutPanel1;
		private Button m_upButton;
		private Button m_downButton;
		private BrowserControls.DialogButtonPanel dialogButtonPanel1;
		private Button m_removeButton;

		/// <summary>
		/// Bound to the list box, so inserts and removals show at once; SetColumns replaces this
		/// instance and rebinds it.
		/// </summary>
		private System.ComponentModel.BindingList<ColumnItem> m_columns = new System.ComponentModel.BindingList<ColumnItem>();
		/// <summary>
		/// Items taken out by Remove, in removal order, for GetRemovedColumns.
		/// </summary>
		private List<ColumnItem> m_removed = new List<ColumnItem>();

		public ColumnOrderDialog()
		{
			InitializeComponent();
		}

		public FeatureColumn[] GetColumns()
		{
			return m_columns.Select(item => item.Column).ToArray();
		}
		public FeatureColumn[] GetRemovedColumns()
		{
			return m_removed.Select(item => item.Column).ToArray();
		}

		public void SetColumns(FeatureColumn[] columns)
		{
			var columnitems = columns.Select(c => new ColumnItem() { Column = c }).ToList();
			m_columns = new System.ComponentModel.BindingList<ColumnItem>(columnitems);

			m_columnListBox.DataSource = m_columns;

			var fixedFeatures = KnownFeatures.FixedUIFeatures;

			foreach (var item in m_columns)
			{
				// A column is fixed only when both its feature id and its value index match one
				// fixed entry.
				item.IsFixed = fixedFeatures.Any(f => item.FeatureId == f.FeatureId && item.ValueIndex == f.ValueIndex);
			}

			// Called directly so the buttons match the selection of the freshly bound list.
			m_columnListBox_SelectedIndexChanged(m_columnListBox, EventArgs.Empty);
		}

		private void upButton_Click(object sender, EventArgs e)
		{
			int selectedIndex = m_columnListBox.SelectedIndex;

			if (selectedIndex > 0)
			{
				var item = m_columns[selectedIndex];
				// A move is a remove followed by an insert one slot earlier. For example, the item
				// at index 3 goes to index 2, and the selection follows it.
				m_columns.RemoveAt(selectedIndex);
				m_columns.Insert(selectedIndex - 1, item);
				m_columnListBox.SelectedIndex = selectedIndex - 1;
			}
		}

		private void downButton_Click(object sender, EventArgs e)
		{
			int selectedIndex = m_columnListBox.SelectedIndex;

			// Index -1 means nothing is selected, and the last item can't move further down.
			if (selectedIndex >= 0 && selectedIndex < m_columns.Count - 1)
			{
				var item = m_columns[selectedIndex];
				m_columns.RemoveAt(selectedIndex);
				m_columns.Insert(selectedIndex + 1, item);
				m_columnListBox.SelectedIndex = selectedIndex + 1;
			}
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			int selectedIndex = m_columnListBox.SelectedIndex;

			// The IsFixed check is repeated here, so a fixed column stays even if the button state
			// were out of date.
			if (selectedIndex >= 0 && !m_columns[selectedIndex].IsFixed)
			{
				m_removed.Add(m_columns[selectedIndex]);
				m_columns.RemoveAt(selectedIndex);
				// Button states are refreshed explicitly after the removal.
				m_columnListBox_SelectedIndexChanged(m_columnListBox, EventArgs.Empty);
			}
		}

		private void m_columnListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int selectedIndex = m_columnListBox.SelectedIndex;

			m_upButton.Enabled = (selectedIndex > 0);
			m_downButton.Enabled = (selectedIndex >= 0 && selectedIndex < m_columns.Count - 1);
			// The && short-circuit keeps index -1 from being used to read m_columns.
			m_removeButton.Enabled = (selectedIndex >= 0 && !m_columns[selectedIndex].IsFixed);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_columnListBox = new System.Windows.Forms.ListBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.m_upButton = new System.Windows.Forms.Button();
			this.m_downButton = new System.Windows.Forms.Button();
			this.m_removeButton = new System.Windows.Forms.Button();
			this.dialogButtonPanel1 = new BrowserControls.DialogButtonPanel();
			System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button();
			System.Windows.Forms.Button okButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel1.SuspendLayout();
			this.dialogButtonPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(251, 8);
			cancelButton.Margin = new System.Windows.Forms.Padding(8);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 1;
			cancelButton.Text = "Cancel";
			// 
			// okButton
			// 
			okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			okButton.Location = new System.Drawing.Point(168, 8);
			okButton.Margin = new System.Windows.Forms.Padding(8);
			okButton.Name = "okButton";
			okButton.Size = new System.Drawing.Size(75, 23);
			okButton.TabIndex = 0;
			okButton.Text = "OK";
			// 
			// m_columnListBox
			// 
			this.m_columnListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.m_columnListBox.FormattingEnabled = true;
			this.m_columnListBox.IntegralHeight = false;
			this.m_columnListBox.Location = new System.Drawing.Point(11, 11);
			this.m_columnListBox.Name = "m_columnListBox";
			this.tableLayoutPanel1.SetRowSpan(this.m_columnListBox, 4);
			this.m_columnListBox.Size = new System.Drawing.Size(231, 350);
			this.m_columnListBox.TabIndex = 0;
			this.m_columnListBox.SelectedIndexChanged += new System.EventHandler(this.m_columnListBox_SelectedIndexChanged);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.m_columnListBox, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.m_upButton, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.m_downButton, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.m_removeButton, 1, 2);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(8);
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(334, 372);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// m_upButton
			// 
			this.m_upButton.Location = new System.Drawing.Point(248, 11);
			this.m_upButton.Name = "m_upButton";
			this.m_upButton.Size = new System.Drawing.Size(75, 23);
			this.m_upButton.TabIndex = 1;
			this.m_upButton.Text = "Up";
			this.m_upButton.UseVisualStyleBackColor = true;
			this.m_upButton.Click += new System.EventHandler(this.upButton_Click);
			// 
			// m_downButton
			// 
			this.m_downButton.Location = new System.Drawing.Point(248, 40);
			this.m_downButton.Name = "m_downButton";
			this.m_downButton.Size = new System.Drawing.Size(75, 23);
			this.m_downButton.TabIndex = 2;
			this.m_downButton.Text = "Down";
			this.m_downButton.UseVisualStyleBackColor = true;
			this.m_downButton.Click += new System.EventHandler(this.downButton_Click);
			// 
			// m_removeButton
			// 
			this.m_removeButton.Location = new System.Drawing.Point(248, 69);
			this.m_removeButton.Name = "m_removeButton";
			this.m_removeButton.Size = new System.Drawing.Size(75, 23);
			this.m_removeButton.TabIndex = 2;
			this.m_removeButton.Text = "Remove";
			this.m_removeButton.UseVisualStyleBackColor = true;
			this.m_removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// dialogButtonPanel1
			// 
			this.dialogButtonPanel1.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
			this.dialogButtonPanel1.Controls.Add(cancelButton);
			this.dialogButtonPanel1.Controls.Add(okButton);
			this.dialogButtonPanel1.Location = new System.Drawing.Point(0, 372);
			this.dialogButtonPanel1.Name = "dialogButtonPanel1";
			this.dialogButtonPanel1.Padding = new System.Windows.Forms.Padding(8);
			this.dialogButtonPanel1.Size = new System.Drawing.Size(334, 39);
			this.dialogButtonPanel1.TabIndex = 1;
			// 
			// ColumnOrderDialog
			// 
			this.AcceptButton = okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = cancelButton;
			this.ClientSize = new System.Drawing.Size(334, 411);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.dialogButtonPanel1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(250, 350);
			this.Name = "ColumnOrderDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Column Order";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.dialogButtonPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// List box row wrapper; the list shows ToString, which is the column name, and SetColumns
		/// sets IsFixed.
		/// </summary>
		private class ColumnItem
		{
			public FeatureColumn Column;

			public override string ToString()
			{
				return this.Column.Name;
			}

			public bool IsFixed { get; set; }
			public string FeatureId => Column.Feature.Id;
			public int ValueIndex => Column.ValueIndex;
		}
	}
}
