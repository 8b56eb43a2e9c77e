/*
 * Dialog asking how tiles are organized in a source with several time points, exposing the chosen
 * radio button as a TileSourceMode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.browser
{
	internal class SourceModeMultiFrameDialog
		: Form
	{
		private RadioButton m_continousTilesInPlanesOption;
		private RadioButton m_tilesInPlanesOfFrameOption;
		private RadioButton m_tilesInFramesOption;
		private System.ComponentModel.Container components = null;

		public SourceModeMultiFrameDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Planes-of-frame is tested first, then frames. Anything else, including the preselected
		/// continuous option, maps to ContinousTilesInPlanes.
		/// </summary>
		public TileSourceMode TileSource
		{
			get
			{
				if (m_tilesInPlanesOfFrameOption.Checked)
				{
					GC.KeepAlive(this);
					return TileSourceMode.TilesInPlanesOfFrame;
				}

				if (m_tilesInFramesOption.Checked)
				{
					GC.KeepAlive(this);
					return TileSourceMode.TilesInFrames;
				}

				return TileSourceMode.ContinousTilesInPlanes;
			}
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			m_continousTilesInPlanesOption = new RadioButton();
			m_tilesInFramesOption = new RadioButton();
			m_tilesInPlanesOfFrameOption = new RadioButton();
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
			buttonPanel.Location = new Point(0, 176);
			buttonPanel.Name = "buttonPanel";
			buttonPanel.Size = new Size(381, 43);
			buttonPanel.TabIndex = 2;
			mainInstruction.AutoSize = true;
			mainInstruction.Location = new Point(18, 9);
			mainInstruction.Name = "mainInstruction";
			mainInstruction.Padding = new Padding(0, 0, 0, 10);
			mainInstruction.Size = new Size(277, 31);
			mainInstruction.TabIndex = 3;
			mainInstruction.Text = "Select the type of source tiles structure";
			contentPanel.Controls.Add((Control)instructionDetails);
			contentPanel.Controls.Add((Control)mainInstruction);
			contentPanel.Controls.Add((Control)m_continousTilesInPlanesOption);
			contentPanel.Controls.Add((Control)m_tilesInFramesOption);
			contentPanel.Controls.Add((Control)m_tilesInPlanesOfFrameOption);
			contentPanel.Dock = DockStyle.Fill;
			contentPanel.Location = new Point(0, 0);
			contentPanel.Name = "contentPanel";
			contentPanel.Size = new Size(381, 176);
			contentPanel.TabIndex = 5;
			instructionDetails.AutoSize = true;
			instructionDetails.Location = new Point(19, 40);
			instructionDetails.Name = "instructionDetails";
			instructionDetails.Size = new Size(242, 26);
			instructionDetails.TabIndex = 4;
			instructionDetails.Text = "Your source image set contains more than one time point.\r\nHow are the source til" +
				"es organized?";
			m_continousTilesInPlanesOption.AutoSize = true;
			m_continousTilesInPlanesOption.Checked = true;
			m_continousTilesInPlanesOption.Location = new Point(22, 85);
			m_continousTilesInPlanesOption.Name = "m_continousTilesInPlanesOption";
			m_continousTilesInPlanesOption.Size = new Size(269, 17);
			m_continousTilesInPlanesOption.TabIndex = 0;
			m_continousTilesInPlanesOption.TabStop = true;
			m_continousTilesInPlanesOption.Text = "Continuous tiles all stored as planes in the first time point";
			m_continousTilesInPlanesOption.UseVisualStyleBackColor = true;
			m_tilesInFramesOption.AutoSize = true;
			m_tilesInFramesOption.Location = new Point(22, 108);
			m_tilesInFramesOption.Name = "m_tilesInFramesOption";
			m_tilesInFramesOption.Size = new Size(209, 17);
			m_tilesInFramesOption.TabIndex = 0;
			m_tilesInFramesOption.TabStop = true;
			m_tilesInFramesOption.Text = "Stacks of tiles stored as multiple time points";
			m_tilesInFramesOption.UseVisualStyleBackColor = true;
			m_tilesInPlanesOfFrameOption.AutoSize = true;
			m_tilesInPlanesOfFrameOption.Location = new Point(22, 131);
			m_tilesInPlanesOfFrameOption.Name = "m_tilesInPlanesOfFrameOption";
			m_tilesInPlanesOfFrameOption.Size = new Size(218, 17);
			m_tilesInPlanesOfFrameOption.TabIndex = 0;
			m_tilesInPlanesOfFrameOption.TabStop = true;
			m_tilesInPlanesOfFrameOption.Text = "Multiple time points with tiles stored as planes";
			m_tilesInPlanesOfFrameOption.UseVisualStyleBackColor = true;
			AcceptButton = (IButtonControl)okButton;
			AutoScaleMode = AutoScaleMode.None;
			ClientSize = new Size(381, 219);
			Controls.Add((Control)contentPanel);
			Controls.Add((Control)buttonPanel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "SourceModeMultiFrameDialog";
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

		/// <summary>
		/// Disposes the designer component container only when it exists and disposal is explicit,
		/// then lets the base form release its controls.
		/// </summary>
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
