using System;

namespace calnera.analysis.ui.classifier
{
	partial class ObjectClassificationClassControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_classPanel = new System.Windows.Forms.TableLayoutPanel();
			this.m_colorButton = new System.Windows.Forms.Label();
			this.m_name = new System.Windows.Forms.Label();
			this.m_active = new System.Windows.Forms.CheckBox();
			this.m_classPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_classPanel
			// 
			this.m_classPanel.BackColor = System.Drawing.SystemColors.Control;
			this.m_classPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_classPanel.ColumnCount = 3;
			this.m_classPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.m_classPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.m_classPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_classPanel.Controls.Add(this.m_active, 0, 0);
			this.m_classPanel.Controls.Add(this.m_colorButton, 1, 0);
			this.m_classPanel.Controls.Add(this.m_name, 2, 0);
			this.m_classPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_classPanel.Location = new System.Drawing.Point(0, 0);
			this.m_classPanel.Name = "Panel";
			this.m_classPanel.RowCount = 1;
			this.m_classPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_classPanel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.m_classPanel.AutoSize = false;
			this.m_classPanel.Size = new System.Drawing.Size(149, 22);
			this.m_classPanel.TabIndex = 0;
			// 
			// m_colorButton
			//

			this.m_colorButton.Name = "m_colorButton";
			this.m_colorButton.AutoSize = false;
			this.m_colorButton.Padding = new System.Windows.Forms.Padding(0,0,0,0);
			this.m_colorButton.Margin = new System.Windows.Forms.Padding(0,0,0,0);
			this.m_colorButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_colorButton.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.m_colorButton.Size = new System.Drawing.Size(16, 16);
			this.m_colorButton.Text = "";
			this.m_colorButton.Click += new System.EventHandler(this.ClassColorButton_ChangeActiveColor);

			this.m_name.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_name.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_name
			// 
			this.m_name.Name = "m_name";
			this.m_name.AutoSize = false;
			this.m_name.Size = new System.Drawing.Size(69, 16);
			this.m_name.Text = "Class Name";
			this.m_name.DoubleClick += new System.EventHandler(this.m_name_DoubleClick);
			// 
			// m_active
			// 
			this.m_active.Name = "m_active";
			this.m_active.AutoSize = false;
			this.m_active.Size = new System.Drawing.Size(18,18);
			this.m_active.Text = "segment";
			this.m_active.Margin = new System.Windows.Forms.Padding(3,4,3,3);
			this.m_active.Image = calnera.analysis.ui.classifier.Properties.Resources.segment_preview_16;
			this.m_active.Click += new System.EventHandler(this.m_active_Click);
			// 
			// ObjectClassificationClassControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = false;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.m_classPanel);
			this.Name = "MLSubClassControl";
			this.Size = new System.Drawing.Size(149, 22);
			this.m_classPanel.ResumeLayout(false);
			this.m_classPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.TableLayoutPanel m_classPanel;
		private System.Windows.Forms.Label m_colorButton;
		private System.Windows.Forms.Label m_name;
		private System.Windows.Forms.CheckBox m_active;
	}
}
