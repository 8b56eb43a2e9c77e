using System.Drawing;
using System.Windows.Forms;

namespace calnera.analysis.ui.dialogs
{
	/// <summary>
	/// Shows a detailed error report of a batch item.
	/// </summary>
	class BatchErrorDialog : Form
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="BatchErrorDialog"/> class.
		/// </summary>
		public BatchErrorDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Sets the content of the error report text box.
		/// </summary>
		/// <param name="text">The text to set.</param>
		public void SetErrorReport(string text)
		{
			// Replaces any earlier report text rather than appending to it.
			m_text.Text = text;
			// Puts the caret at the start with nothing selected, so the report opens scrolled to
			// its top and not fully highlighted.
			m_text.Select(0, 0);
		}

		#endregion

		#region Windows Form Designer

		private System.ComponentModel.IContainer components;
		private TextBox m_text;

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

		private void InitializeComponent()
		{
			m_text = new TextBox();
			Button closeButton = new Button();
			SuspendLayout();
			// 
			// m_text
			// 
			m_text.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_text.Location = new Point(12, 12);
			m_text.Multiline = true;
			m_text.Name = "m_text";
			m_text.Size = new Size(600, 382);
			m_text.TabIndex = 0;
			// 
			// closeButton
			// 
			closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			closeButton.DialogResult = DialogResult.OK;
			closeButton.Location = new Point(537, 406);
			closeButton.Name = "closeButton";
			closeButton.Size = new Size(75, 23);
			closeButton.TabIndex = 1;
			closeButton.Text = "Close";
			closeButton.UseVisualStyleBackColor = true;
			// 
			// BatchErrorDialog
			// 
			AcceptButton = closeButton;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = closeButton;
			ClientSize = new Size(624, 441);
			Controls.Add(closeButton);
			Controls.Add(m_text);
			Name = "BatchErrorDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "BatchErrorDialog";
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
