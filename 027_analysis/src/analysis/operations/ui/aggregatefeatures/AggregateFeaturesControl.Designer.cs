namespace analysis.operations.ui.aggregatefeatures
{
    partial class AggregateFeaturesControl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_configureFeatures = new System.Windows.Forms.Button();
            this.m_featureCount = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.m_configureFeatures, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_featureCount, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(5, 0, 7, 0);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(106, 75);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // m_configureFeatures
            // 
            this.m_configureFeatures.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_configureFeatures.AutoSize = true;
            this.m_configureFeatures.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_configureFeatures.BackColor = System.Drawing.SystemColors.Control;
            this.m_configureFeatures.Location = new System.Drawing.Point(15, 40);
            this.m_configureFeatures.Margin = new System.Windows.Forms.Padding(10, 5, 5, 10);
            this.m_configureFeatures.Name = "m_configureFeatures";
            this.m_configureFeatures.Size = new System.Drawing.Size(79, 25);
            this.m_configureFeatures.TabIndex = 9;
            this.m_configureFeatures.Text = "Configure...";
            this.m_configureFeatures.UseVisualStyleBackColor = false;
            this.m_configureFeatures.Click += new System.EventHandler(this.m_configureFeatures_Click);
            // 
            // m_featureCount
            // 
            this.m_featureCount.AutoSize = true;
            this.m_featureCount.Location = new System.Drawing.Point(15, 10);
            this.m_featureCount.Margin = new System.Windows.Forms.Padding(10, 10, 5, 10);
            this.m_featureCount.Name = "m_featureCount";
            this.m_featureCount.Size = new System.Drawing.Size(77, 15);
            this.m_featureCount.TabIndex = 10;
            this.m_featureCount.Text = "featureCount";
            // 
            // AggregateFeaturesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "AggregateFeaturesControl";
            this.Size = new System.Drawing.Size(106, 75);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button m_configureFeatures;
        private System.Windows.Forms.Label m_featureCount;
    }
}
