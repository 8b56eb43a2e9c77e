/*
 * Modal dialog that edits a private copy of a convolution kernel, shows it as a preview image and
 * lets the user replace it by importing a CSV or image file. It also toggles the kernel's
 * normalize flag. Callers set Kernel before showing the dialog and read Kernel back after OK.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
// using calnera.Common; // a namespace this code base lacks; nothing of it is used
// using calnera.Serialisation; // a namespace this code base lacks; nothing of it is used
using calnera.itkbridge.core;

namespace calnera.itkbridge.ui
{
	public class ConvolutionKernelEditor : System.Windows.Forms.Form
	{
		public ConvolutionKernelEditor()
		{
			InitializeComponent();
		}

		public ConvolutionKernel Kernel
		{
			set
			{
				// A null kernel is replaced by an empty one, since Assign cannot read a null
				// source.
				if (value == null)
				{
					value = new ConvolutionKernel();
				}

				// A fresh copy is edited, so changes made in the dialog do not reach the caller's
				// kernel until it reads Kernel back.
				m_kernel = new ConvolutionKernel();
				m_kernel.Assign(value);
				m_pictureBox.Image = m_kernel.AsBitmap;
				// m_kernel is assigned first because setting Checked can raise CheckedChanged,
				// which writes into m_kernel.
				normalizeBox.Checked = m_kernel.Normalize;
				UpdatePictureZoomMode();
			}
			get
			{
				return m_kernel;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void handleImportClicked(object sender, System.EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.Title = "Open Convolution Image";
			dlg.Filter = "All Supported Types|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.csv|" +
				"Comma-separated Values (CSV)|*.csv|" +
				"Windows Bitmap|*.bmp|" +
				"GIF|*.gif|" +
				"JPG|*.jpg;*.jpeg|" +
				"PNG|*.png|" +
				"TIFF|*.tif;*.tiff";
			// Only if a file was selected
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					// Loading of CSV file
					bool isCSV = System.IO.Path.GetExtension(dlg.FileName).ToLower() == ".csv";
					// The extension test is case-insensitive, so ".CSV" also loads as CSV.
					if (isCSV)
					{
						m_kernel.LoadKernelFromCSV(dlg.FileName);
					}
					else
					{
						System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(dlg.FileName);
						// Images over 1024 pixels on either side are refused and the current
						// kernel stays unchanged.
						if (bitmap.Width > 1024 || bitmap.Height > 1024)
						{
							System.Windows.Forms.MessageBox.Show("The specified convolution kernel image is too large. We support a maximum kernel size of 1024 pixels.",
							  "Error",
							  System.Windows.Forms.MessageBoxButtons.OK,
							  System.Windows.Forms.MessageBoxIcon.Error);
						}
						else
						{
							// Images over 200 pixels only produce a warning and still load.
							if (bitmap.Width > 200 || bitmap.Height > 200)
							{
								System.Windows.Forms.MessageBox.Show("The specified convolution kernel image is quite large. Please be informed, that this implies the requirement of (a) huge computation effort and (b) vast amount of memory resources.",
								"Information",
								System.Windows.Forms.MessageBoxButtons.OK,
								System.Windows.Forms.MessageBoxIcon.Information);
							}
							// Loading of bitmap file
							m_kernel.LoadKernelFromImage(bitmap);
						}
					}

					// The preview is refreshed from the kernel, so a failed load leaves the
					// previous preview in place.
					m_pictureBox.Image = m_kernel.AsBitmap;
					UpdatePictureZoomMode();
				}
				catch (System.Exception)
				{
					// Any exception from reading or parsing lands here, including a missing file
					// or a format the bitmap loader cannot read.
					System.Windows.Forms.MessageBox.Show("Failed to load the convolution kernel from the specified file. The file format is not supported.",
					  "Error",
					  System.Windows.Forms.MessageBoxButtons.OK,
					  System.Windows.Forms.MessageBoxIcon.Error);
				}
			}
		}

		private void handleNormalizedChecked(object sender, System.EventArgs e)
		{
			// Needs Kernel to have been set, since m_kernel starts out null.
			m_kernel.Normalize = normalizeBox.Checked;
		}

		private void UpdatePictureZoomMode()
		{
			// Center small images
			if (m_pictureBox.Image != null && m_pictureBox.Image.Width <= 200 && m_pictureBox.Image.Height <= 200)
			{
				// Kernels up to 200x200 are shown at native size in the 200x200 minimum box;
				// larger ones are scaled down to fit.
				m_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			}
			else
			{
				m_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// normalizeBox.Checked is set before its CheckedChanged handler is attached, so building
		/// the form does not touch the still-null kernel.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.normalizeBox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_pictureBox = new System.Windows.Forms.PictureBox();
			this.m_import = new System.Windows.Forms.Button();
			this.buttonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.cancelButton);
			this.buttonPanel.Controls.Add(this.okButton);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.Location = new System.Drawing.Point(0, 249);
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(415, 37);
			this.buttonPanel.TabIndex = 4;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(328, 6);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(247, 6);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// normalizeBox
			// 
			this.normalizeBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.normalizeBox.AutoSize = true;
			this.normalizeBox.Checked = true;
			this.normalizeBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.normalizeBox.Location = new System.Drawing.Point(12, 222);
			this.normalizeBox.Name = "normalizeBox";
			this.normalizeBox.Size = new System.Drawing.Size(70, 17);
			this.normalizeBox.TabIndex = 2;
			this.normalizeBox.Text = "normalize";
			this.normalizeBox.UseVisualStyleBackColor = true;
			this.normalizeBox.CheckedChanged += new System.EventHandler(this.handleNormalizedChecked);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(218, 12);
			this.label1.MaximumSize = new System.Drawing.Size(190, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(190, 104);
			this.label1.TabIndex = 3;
			this.label1.Text = ResourceStrings.GetString("ConvolutionalKernelDialog_Label1_Text");
			// 
			// m_pictureBox
			// 
			this.m_pictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_pictureBox.BackColor = System.Drawing.Color.Black;
			this.m_pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_pictureBox.Location = new System.Drawing.Point(12, 12);
			this.m_pictureBox.MinimumSize = new System.Drawing.Size(200, 200);
			this.m_pictureBox.Name = "m_pictureBox";
			this.m_pictureBox.Size = new System.Drawing.Size(200, 200);
			this.m_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.m_pictureBox.TabIndex = 5;
			this.m_pictureBox.TabStop = false;
			// 
			// m_import
			// 
			this.m_import.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_import.Location = new System.Drawing.Point(137, 218);
			this.m_import.Name = "m_import";
			this.m_import.Size = new System.Drawing.Size(75, 23);
			this.m_import.TabIndex = 6;
			this.m_import.Text = "Import";
			this.m_import.UseVisualStyleBackColor = true;
			this.m_import.Click += new System.EventHandler(this.handleImportClicked);
			// 
			// ConvolutionKernelEditor
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(415, 286);
			this.ControlBox = false;
			this.Controls.Add(this.m_import);
			this.Controls.Add(this.m_pictureBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.normalizeBox);
			this.Controls.Add(this.buttonPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 260);
			this.Name = "ConvolutionKernelEditor";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Convolution Kernel";
			this.buttonPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Panel buttonPanel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.CheckBox normalizeBox;
		private System.Windows.Forms.PictureBox m_pictureBox;
		private System.Windows.Forms.Button m_import;
		private System.Windows.Forms.Label label1;
		private ConvolutionKernel m_kernel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
	}
} // Last line of file
