using System;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysis.ui.dialogs
{
    public class CustomMultiSelectionDialog : System.Windows.Forms.Form
    {
        private string[] m_availableItems;

        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label m_selectedLabel;
        private System.Windows.Forms.ListBox m_selectedListBox;
        private System.Windows.Forms.ListBox m_availableListBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox m_customTextBox;
        private System.Windows.Forms.Button m_addCustomButton;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TextBox m_filterTextBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button m_addSelectedButton;
        private System.Windows.Forms.Button m_removeSelectedButton;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_okButton;

        public CustomMultiSelectionDialog()
        {
            InitializeComponent();
        }

        public void SetSelectedText(string text)
        {
            m_selectedLabel.Text = text;
        }

        public void SetItems(string[] allItems, string[] selectedItems)
        {
            m_availableListBox.Items.Clear();
            m_selectedListBox.Items.Clear();

            if (selectedItems != null)
            {
                m_selectedListBox.Items.AddRange(selectedItems);
                m_availableItems = allItems.Where(item => !selectedItems.Contains(item)).ToArray();
            }
            else
            {
                m_availableItems = allItems;
            }

            m_availableListBox.Items.AddRange(m_availableItems);
        }

        public string[] GetSelectedItems()
        {
            return m_selectedListBox.Items.Cast<string>().ToArray();
        }

        private void m_filterTextBox_TextChanged(object sender, EventArgs e)
        {
            var filter = m_filterTextBox.Text.ToLower();
            m_availableListBox.Items.Clear();
            if (m_availableItems != null)
            {
                if (string.IsNullOrWhiteSpace(filter))
                {
                    m_availableListBox.Items.AddRange(m_availableItems);
                }
                else
                {
                    m_availableListBox.Items.AddRange(m_availableItems.Where(item => item.ToLower().Contains(filter)).ToArray());
                }
            }
        }

        private void m_addCustomButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(m_customTextBox.Text))
                return;
            m_selectedListBox.Items.Add(m_customTextBox.Text);
            m_customTextBox.Text = string.Empty;
        }

        private void m_addSelectedButton_Click(object sender, EventArgs e)
        {
            var selected = m_availableListBox.SelectedItems.Cast<string>().ToArray();
            m_availableItems = m_availableItems.Where(item => !selected.Contains(item)).ToArray();
            m_selectedListBox.Items.AddRange(selected);

            m_filterTextBox_TextChanged(null, EventArgs.Empty);
        }

        private void m_removeSelectedButton_Click(object sender, EventArgs e)
        {
            var selected = m_selectedListBox.SelectedItems.Cast<string>().ToArray();
            m_availableItems = m_availableItems.Union(selected).ToArray();
            foreach (var item in selected)
            {
                m_selectedListBox.Items.Remove(item);
            }

            m_filterTextBox_TextChanged(null, EventArgs.Empty);
        }

        private void CustomMultiSelectionDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(8004);
            hlpevent.Handled = true;
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
                tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
                label1 = new System.Windows.Forms.Label();
                m_selectedLabel = new System.Windows.Forms.Label();
                m_selectedListBox = new System.Windows.Forms.ListBox();
                m_availableListBox = new System.Windows.Forms.ListBox();
                panel1 = new System.Windows.Forms.Panel();
                m_customTextBox = new System.Windows.Forms.TextBox();
                m_addCustomButton = new System.Windows.Forms.Button();
                label4 = new System.Windows.Forms.Label();
                panel2 = new System.Windows.Forms.Panel();
                m_filterTextBox = new System.Windows.Forms.TextBox();
                label3 = new System.Windows.Forms.Label();
                panel3 = new System.Windows.Forms.Panel();
                m_addSelectedButton = new System.Windows.Forms.Button();
                m_removeSelectedButton = new System.Windows.Forms.Button();
                panel4 = new System.Windows.Forms.Panel();
                m_cancelButton = new System.Windows.Forms.Button();
                m_okButton = new System.Windows.Forms.Button();
                tableLayoutPanel1.SuspendLayout();
                panel1.SuspendLayout();
                panel2.SuspendLayout();
                panel3.SuspendLayout();
                panel4.SuspendLayout();
                SuspendLayout();
                // 
                // tableLayoutPanel1
                // 
                tableLayoutPanel1.ColumnCount = 3;
                tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
                tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
                tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
                tableLayoutPanel1.Controls.Add(label1, 0, 0);
                tableLayoutPanel1.Controls.Add(m_selectedLabel, 2, 0);
                tableLayoutPanel1.Controls.Add(m_selectedListBox, 2, 2);
                tableLayoutPanel1.Controls.Add(m_availableListBox, 0, 2);
                tableLayoutPanel1.Controls.Add(panel1, 2, 1);
                tableLayoutPanel1.Controls.Add(panel2, 0, 1);
                tableLayoutPanel1.Controls.Add(panel3, 1, 2);
                tableLayoutPanel1.Controls.Add(panel4, 0, 3);
                tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
                tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
                tableLayoutPanel1.Name = "tableLayoutPanel1";
                tableLayoutPanel1.RowCount = 4;
                tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
                tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
                tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
                tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
                tableLayoutPanel1.Size = new System.Drawing.Size(496, 261);
                tableLayoutPanel1.TabIndex = 0;
                // 
                // label1
                // 
                label1.AutoSize = true;
                label1.Dock = System.Windows.Forms.DockStyle.Fill;
                label1.Location = new System.Drawing.Point(3, 3);
                label1.Margin = new System.Windows.Forms.Padding(3);
                label1.Name = "label1";
                label1.Size = new System.Drawing.Size(227, 13);
                label1.TabIndex = 0;
                label1.Text = "Available Tags";
                // 
                // m_selectedLabel
                // 
                m_selectedLabel.AutoSize = true;
                m_selectedLabel.Dock = System.Windows.Forms.DockStyle.Fill;
                m_selectedLabel.Location = new System.Drawing.Point(266, 3);
                m_selectedLabel.Margin = new System.Windows.Forms.Padding(3);
                m_selectedLabel.Name = "m_selectedLabel";
                m_selectedLabel.Size = new System.Drawing.Size(227, 13);
                m_selectedLabel.TabIndex = 4;
                m_selectedLabel.Text = "Selected";
                // 
                // m_selectedListBox
                // 
                m_selectedListBox.Dock = System.Windows.Forms.DockStyle.Fill;
                m_selectedListBox.FormattingEnabled = true;
                m_selectedListBox.IntegralHeight = false;
                m_selectedListBox.Location = new System.Drawing.Point(266, 53);
                m_selectedListBox.Name = "m_selectedListBox";
                m_selectedListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
                m_selectedListBox.Size = new System.Drawing.Size(227, 176);
                m_selectedListBox.Sorted = true;
                m_selectedListBox.TabIndex = 6;
                m_selectedListBox.DoubleClick += m_removeSelectedButton_Click;
                // 
                // m_availableListBox
                // 
                m_availableListBox.Dock = System.Windows.Forms.DockStyle.Fill;
                m_availableListBox.FormattingEnabled = true;
                m_availableListBox.IntegralHeight = false;
                m_availableListBox.Location = new System.Drawing.Point(3, 53);
                m_availableListBox.Name = "m_availableListBox";
                m_availableListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
                m_availableListBox.Size = new System.Drawing.Size(227, 176);
                m_availableListBox.Sorted = true;
                m_availableListBox.TabIndex = 2;
                m_availableListBox.DoubleClick += m_addSelectedButton_Click;
                // 
                // panel1
                // 
                panel1.AutoSize = true;
                panel1.Controls.Add(m_customTextBox);
                panel1.Controls.Add(m_addCustomButton);
                panel1.Controls.Add(label4);
                panel1.Dock = System.Windows.Forms.DockStyle.Fill;
                panel1.Location = new System.Drawing.Point(263, 19);
                panel1.Margin = new System.Windows.Forms.Padding(0);
                panel1.Name = "panel1";
                panel1.Size = new System.Drawing.Size(233, 31);
                panel1.TabIndex = 5;
                // 
                // m_customTextBox
                // 
                m_customTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
                m_customTextBox.Location = new System.Drawing.Point(63, 7);
                m_customTextBox.Name = "m_customTextBox";
                m_customTextBox.Size = new System.Drawing.Size(118, 20);
                m_customTextBox.TabIndex = 1;
                // 
                // m_addCustomButton
                // 
                m_addCustomButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
                m_addCustomButton.Location = new System.Drawing.Point(187, 6);
                m_addCustomButton.Name = "m_addCustomButton";
                m_addCustomButton.Size = new System.Drawing.Size(43, 22);
                m_addCustomButton.TabIndex = 2;
                m_addCustomButton.Text = "Add";
                m_addCustomButton.UseVisualStyleBackColor = true;
                m_addCustomButton.Click += m_addCustomButton_Click;
                // 
                // label4
                // 
                label4.AutoSize = true;
                label4.Location = new System.Drawing.Point(3, 10);
                label4.Name = "label4";
                label4.Size = new System.Drawing.Size(54, 13);
                label4.TabIndex = 0;
                label4.Text = "New Tag:";
                // 
                // panel2
                // 
                panel2.AutoSize = true;
                panel2.Controls.Add(m_filterTextBox);
                panel2.Controls.Add(label3);
                panel2.Dock = System.Windows.Forms.DockStyle.Fill;
                panel2.Location = new System.Drawing.Point(0, 19);
                panel2.Margin = new System.Windows.Forms.Padding(0);
                panel2.Name = "panel2";
                panel2.Size = new System.Drawing.Size(233, 31);
                panel2.TabIndex = 1;
                // 
                // m_filterTextBox
                // 
                m_filterTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
                m_filterTextBox.Location = new System.Drawing.Point(41, 7);
                m_filterTextBox.Name = "m_filterTextBox";
                m_filterTextBox.Size = new System.Drawing.Size(189, 20);
                m_filterTextBox.TabIndex = 1;
                m_filterTextBox.TextChanged += m_filterTextBox_TextChanged;
                // 
                // label3
                // 
                label3.AutoSize = true;
                label3.Location = new System.Drawing.Point(3, 10);
                label3.Name = "label3";
                label3.Size = new System.Drawing.Size(32, 13);
                label3.TabIndex = 0;
                label3.Text = "Filter:";
                label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                // 
                // panel3
                // 
                panel3.AutoSize = true;
                panel3.Controls.Add(m_addSelectedButton);
                panel3.Controls.Add(m_removeSelectedButton);
                panel3.Dock = System.Windows.Forms.DockStyle.Fill;
                panel3.Location = new System.Drawing.Point(233, 50);
                panel3.Margin = new System.Windows.Forms.Padding(0);
                panel3.Name = "panel3";
                panel3.Size = new System.Drawing.Size(30, 182);
                panel3.TabIndex = 3;
                // 
                // m_addSelectedButton
                // 
                m_addSelectedButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
                m_addSelectedButton.Image = calnera.analysisui.Properties.Resources.removePaletteButton;
                m_addSelectedButton.Location = new System.Drawing.Point(3, 55);
                m_addSelectedButton.Name = "m_addSelectedButton";
                m_addSelectedButton.Size = new System.Drawing.Size(24, 23);
                m_addSelectedButton.TabIndex = 0;
                m_addSelectedButton.UseVisualStyleBackColor = true;
                m_addSelectedButton.Click += m_addSelectedButton_Click;
                // 
                // m_removeSelectedButton
                // 
                m_removeSelectedButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
                m_removeSelectedButton.Image = calnera.analysisui.Properties.Resources.addPaletteButton;
                m_removeSelectedButton.Location = new System.Drawing.Point(3, 86);
                m_removeSelectedButton.Name = "m_removeSelectedButton";
                m_removeSelectedButton.Size = new System.Drawing.Size(24, 23);
                m_removeSelectedButton.TabIndex = 1;
                m_removeSelectedButton.UseVisualStyleBackColor = true;
                m_removeSelectedButton.Click += m_removeSelectedButton_Click;
                // 
                // panel4
                // 
                panel4.AutoSize = true;
                tableLayoutPanel1.SetColumnSpan(panel4, 3);
                panel4.Controls.Add(m_cancelButton);
                panel4.Controls.Add(m_okButton);
                panel4.Dock = System.Windows.Forms.DockStyle.Fill;
                panel4.Location = new System.Drawing.Point(0, 232);
                panel4.Margin = new System.Windows.Forms.Padding(0);
                panel4.Name = "panel4";
                panel4.Size = new System.Drawing.Size(496, 29);
                panel4.TabIndex = 7;
                // 
                // m_cancelButton
                // 
                m_cancelButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
                m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                m_cancelButton.Location = new System.Drawing.Point(418, 3);
                m_cancelButton.Name = "m_cancelButton";
                m_cancelButton.Size = new System.Drawing.Size(75, 23);
                m_cancelButton.TabIndex = 1;
                m_cancelButton.Text = "Cancel";
                m_cancelButton.UseVisualStyleBackColor = true;
                // 
                // m_okButton
                // 
                m_okButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
                m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
                m_okButton.Location = new System.Drawing.Point(337, 3);
                m_okButton.Name = "m_okButton";
                m_okButton.Size = new System.Drawing.Size(75, 23);
                m_okButton.TabIndex = 0;
                m_okButton.Text = "OK";
                m_okButton.UseVisualStyleBackColor = true;
                // 
                // CustomMultiSelectionDialog
                // 
                AcceptButton = m_okButton;
                AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                CancelButton = m_cancelButton;
                ClientSize = new System.Drawing.Size(496, 261);
                Controls.Add(tableLayoutPanel1);
                MinimumSize = new System.Drawing.Size(512, 300);
                Name = "CustomMultiSelectionDialog";
                ShowIcon = false;
                Text = "CustomMultiSelectionDialog";
                HelpRequested += CustomMultiSelectionDialog_HelpRequested;
                tableLayoutPanel1.ResumeLayout(false);
                tableLayoutPanel1.PerformLayout();
                panel1.ResumeLayout(false);
                panel1.PerformLayout();
                panel2.ResumeLayout(false);
                panel2.PerformLayout();
                panel3.ResumeLayout(false);
                panel4.ResumeLayout(false);
                ResumeLayout(false);
        }

        #endregion
    }
}
