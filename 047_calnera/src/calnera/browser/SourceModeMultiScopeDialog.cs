/*
 * Dialog asking whether tiles come from the current image set or from several image sets, exposing
 * the choice as a TileSourceMode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.browser
{
	internal class SourceModeMultiScopeDialog
		: Form
	{
		private RadioButton m_singleScopeOption;
		private RadioButton m_multiScopeOption;

		private System.ComponentModel.Container components = null;

		public SourceModeMultiScopeDialog()
		{
			InitializeComponent();

		}

		/// <summary>
		/// Default is returned whenever the multi-scope option is unchecked, which is the initial
		/// state because the single-scope option starts checked.
		/// </summary>
		public TileSourceMode TileSource
		{
			get
			{
				if (m_multiScopeOption.Checked)
				{
					GC.KeepAlive(this);
					return TileSourceMode.TilesInScopes;
				}

				return TileSourceMode.Default;
			}
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			m_singleScopeOption = new RadioButton();
			m_multiScopeOption = new RadioButton();
			Panel contentPanel = new Panel();
			Button okButton = new Button();
			BrowserControls.MainInstruction mainInstruction = new BrowserControls.MainInstruction();
			BrowserControls.DialogButtonPanel buttonPanel = new BrowserControls.DialogButtonPanel();
			Label instructionDetails = new Label();
			buttonPanel.SuspendLayout();
			contentPanel.SuspendLayout();
			SuspendLayout();
			// 
			// okButton
			// 
			okButton.Anchor = AnchorStyles.Right;
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(283, 10);
			okButton.Margin = new Padding(8, 3, 8, 3);
			okButton.Name = "okButton";
			okButton.Size = new Size(75, 23);
			okButton.TabIndex = 0;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			buttonPanel.Controls.Add((Control)okButton);
			buttonPanel.Location = new Point(0, 151);
			buttonPanel.Name = "buttonPanel";
			buttonPanel.Size = new Size(381, 43);
			buttonPanel.TabIndex = 2;
			mainInstruction.AutoSize = true;
			mainInstruction.Location = new Point(18, 9);
			mainInstruction.Name = "mainInstruction";
			mainInstruction.Padding = new Padding(0, 0, 0, 10);
			mainInstruction.Size = new Size(271, 31);
			mainInstruction.TabIndex = 3;
			mainInstruction.Text = "Select how the image sets should be used";
			contentPanel.Controls.Add((Control)instructionDetails);
			contentPanel.Controls.Add((Control)mainInstruction);
			contentPanel.Controls.Add((Control)m_singleScopeOption);
			contentPanel.Controls.Add((Control)m_multiScopeOption);
			contentPanel.Dock = DockStyle.Fill;
			contentPanel.Location = new Point(0, 0);
			contentPanel.Name = "contentPanel";
			contentPanel.Size = new Size(381, 151);
			contentPanel.TabIndex = 5;
			instructionDetails.AutoSize = true;
			instructionDetails.Location = new Point(19, 40);
			instructionDetails.Name = "instructionDetails";
			instructionDetails.Size = new Size(237, 26);
			instructionDetails.TabIndex = 4;
			instructionDetails.Text = "Your source data contains more than one image set.\r\nHow are the source tiles or" +
				"ganized?";
			m_singleScopeOption.AutoSize = true;
			m_singleScopeOption.Checked = true;
			m_singleScopeOption.Location = new Point(22, 85);
			m_singleScopeOption.Name = "m_singleScopeOption";
			m_singleScopeOption.Size = new Size(262, 17);
			m_singleScopeOption.TabIndex = 0;
			m_singleScopeOption.TabStop = true;
			m_singleScopeOption.Text = "All tiles are contained in the current working image set";
			m_singleScopeOption.UseVisualStyleBackColor = true;
			m_multiScopeOption.AutoSize = true;
			m_multiScopeOption.Location = new Point(22, 108);
			m_multiScopeOption.Name = "m_multiScopeOption";
			m_multiScopeOption.Size = new Size(168, 17);
			m_multiScopeOption.TabIndex = 0;
			m_multiScopeOption.TabStop = true;
			m_multiScopeOption.Text = "Tiles stored as multiple image sets";
			m_multiScopeOption.UseVisualStyleBackColor = true;
			AcceptButton = (IButtonControl)okButton;
			AutoScaleMode = AutoScaleMode.None;
			ClientSize = new Size(381, 194);
			Controls.Add((Control)contentPanel);
			Controls.Add((Control)buttonPanel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SourceModeMultiScopeDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Source Tiles Structure";
			buttonPanel.ResumeLayout(false);
			contentPanel.ResumeLayout(false);
			contentPanel.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion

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
	}
}
