using System.Windows.Forms;

namespace calnera.analysis.ui.classifier.imageML_deprecated {
    partial class IlastikChannelMatchingForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label trainingChannelLabel;
        private System.Windows.Forms.Label imageSetChannelLabel;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            trainingChannelLabel = new System.Windows.Forms.Label();
            imageSetChannelLabel = new System.Windows.Forms.Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoScroll = true;
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 5;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Controls.Add(trainingChannelLabel, 1, 1);
            tableLayoutPanel1.Controls.Add(imageSetChannelLabel, 3, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 67);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(546, 173);
            tableLayoutPanel1.TabIndex = 4;
            // 
            // trainingChannelLabel
            // 
            trainingChannelLabel.AutoSize = true;
            trainingChannelLabel.Dock = DockStyle.Fill;
            trainingChannelLabel.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            trainingChannelLabel.Location = new System.Drawing.Point(131, 20);
            trainingChannelLabel.Name = "trainingChannelLabel";
            trainingChannelLabel.Size = new System.Drawing.Size(125, 20);
            trainingChannelLabel.TabIndex = 0;
            trainingChannelLabel.Text = "Training Channels";
            trainingChannelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // imageSetChannelLabel
            // 
            imageSetChannelLabel.AutoSize = true;
            imageSetChannelLabel.Dock = DockStyle.Fill;
            imageSetChannelLabel.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            imageSetChannelLabel.Location = new System.Drawing.Point(282, 20);
            imageSetChannelLabel.Name = "imageSetChannelLabel";
            imageSetChannelLabel.Size = new System.Drawing.Size(133, 20);
            imageSetChannelLabel.TabIndex = 1;
            imageSetChannelLabel.Text = "Image Set Channels";
            imageSetChannelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // IlastikChannelMatchingForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(546, 283);
            Controls.Add(tableLayoutPanel1);
            FinishButtonText = "OK";
            InfoHeader = "Match training channels to image set channels";
            InfoMessage = "The channels of the imported training are matched to the current image set. Check the proposed channel matching and change if necessary.";
            MinimumSize = new System.Drawing.Size(400, 292);
            Name = "IlastikChannelMatchingForm";
            Text = "Match channels";
            Controls.SetChildIndex(tableLayoutPanel1, 0);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
