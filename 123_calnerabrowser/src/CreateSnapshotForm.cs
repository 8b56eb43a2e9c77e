/*
 * Modal dialog that collects a name and a description for a new restore point. Create (or Enter)
 * closes it with DialogResult.OK, and Cancel (or Escape) closes it with DialogResult.Cancel; the
 * caller then reads Label and Description, which return the text boxes' current contents.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace calnera.browser
{
	public class CreateSnapshotForm : Form
	{
		private Label label1;
		private Label label2;
		private TextBox m_labelText;
		private TextBox m_descriptionText;
		private BrowserControls.DialogButtonPanel dialogButtonPanel1;
		private Panel panel1;
		private Button m_cancelButton;
		private Button m_createButton;
		private Container components;

		public CreateSnapshotForm()
		{
			// If InitializeComponent throws, the flag stays false, so the half-built form is
			// disposed before the exception propagates.
			bool flag = false;
			try
			{
				InitializeComponent();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(disposing: true);
				}
			}
		}

		public string Label
		{
			get
			{
				string text = m_labelText.Text;
				GC.KeepAlive(this);
				return text;
			}
		}

		public string Description
		{
			get
			{
				string text = m_descriptionText.Text;
				GC.KeepAlive(this);
				return text;
			}
		}

		private void DisposeComponents()
		{
			IContainer container = components;
			if (container != null)
			{
				container.Dispose();
			}
			components = null;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			m_labelText.Focus();
			GC.KeepAlive(this);
		}

		private void InitializeComponent()
		{
			label1 = new Label();
			label2 = new Label();
			m_labelText = new TextBox();
			m_descriptionText = new TextBox();
			dialogButtonPanel1 = new BrowserControls.DialogButtonPanel();
			m_cancelButton = new Button();
			m_createButton = new Button();
			panel1 = new Panel();
			dialogButtonPanel1.SuspendLayout();
			panel1.SuspendLayout();
			SuspendLayout();
			label1.AutoSize = true;
			label1.Dock = DockStyle.Top;
			label1.Location = new Point(15, 15);
			label1.Margin = new Padding(3);
			label1.Name = "label1";
			label1.Padding = new Padding(0, 3, 3, 3);
			label1.Size = new Size(41, 19);
			label1.TabIndex = 8;
			label1.Text = "Name:";
			label2.AutoSize = true;
			label2.Dock = DockStyle.Top;
			label2.Location = new Point(15, 54);
			label2.Margin = new Padding(3);
			label2.Name = "label2";
			label2.Padding = new Padding(0, 10, 3, 3);
			label2.Size = new Size(66, 26);
			label2.TabIndex = 7;
			label2.Text = "Description:";
			m_labelText.Dock = DockStyle.Top;
			m_labelText.Location = new Point(15, 34);
			m_labelText.Name = "m_labelText";
			m_labelText.Size = new Size(495, 20);
			m_labelText.TabIndex = 0;
			m_descriptionText.AcceptsReturn = true;
			m_descriptionText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_descriptionText.Location = new Point(15, 80);
			m_descriptionText.Multiline = true;
			m_descriptionText.Name = "m_descriptionText";
			m_descriptionText.ScrollBars = ScrollBars.Vertical;
			m_descriptionText.Size = new Size(495, 158);
			m_descriptionText.TabIndex = 1;
			dialogButtonPanel1.Controls.Add(m_cancelButton);
			dialogButtonPanel1.Controls.Add(m_createButton);
			dialogButtonPanel1.Location = new Point(0, 254);
			dialogButtonPanel1.Name = "dialogButtonPanel1";
			dialogButtonPanel1.Padding = new Padding(10);
			dialogButtonPanel1.Size = new Size(525, 43);
			dialogButtonPanel1.TabIndex = 5;
			m_cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_cancelButton.AutoSize = true;
			m_cancelButton.DialogResult = DialogResult.Cancel;
			m_cancelButton.Location = new Point(440, 10);
			m_cancelButton.Name = "m_cancelButton";
			m_cancelButton.Size = new Size(75, 23);
			m_cancelButton.TabIndex = 3;
			m_cancelButton.Text = "Cancel";
			m_cancelButton.UseVisualStyleBackColor = true;
			m_createButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_createButton.AutoSize = true;
			m_createButton.DialogResult = DialogResult.OK;
			m_createButton.Location = new Point(322, 10);
			m_createButton.Name = "m_createButton";
			m_createButton.Size = new Size(115, 23);
			m_createButton.TabIndex = 2;
			m_createButton.Text = "Create Restore Point";
			m_createButton.UseVisualStyleBackColor = true;
			panel1.AutoSize = true;
			panel1.Controls.Add(m_descriptionText);
			panel1.Controls.Add(label2);
			panel1.Controls.Add(m_labelText);
			panel1.Controls.Add(label1);
			panel1.Dock = DockStyle.Fill;
			panel1.Location = new Point(0, 0);
			panel1.Name = "panel1";
			panel1.Padding = new Padding(15);
			panel1.Size = new Size(525, 254);
			panel1.TabIndex = 6;
			AcceptButton = m_createButton;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = m_cancelButton;
			ClientSize = new Size(525, 297);
			base.Controls.Add(panel1);
			base.Controls.Add(dialogButtonPanel1);
			base.MaximizeBox = false;
			MinimumSize = new Size(500, 300);
			base.Name = "CreateSnapshotForm";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			Text = "New Restore Point";
			dialogButtonPanel1.ResumeLayout(false);
			dialogButtonPanel1.PerformLayout();
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// The component container is released only when disposing is true, and base disposal runs
		/// even if that release throws.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			bool flag = disposing;
			if (!flag)
			{
				base.Dispose(disposing: false);
				return;
			}
			try
			{
				DisposeComponents();
			}
			finally
			{
				base.Dispose(disposing: true);
			}
		}
	}
}
