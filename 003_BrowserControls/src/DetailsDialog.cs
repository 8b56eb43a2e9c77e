/*
 * Shows a message dialog with an icon, a header, a description, a row of caller-added buttons and
 * an optional collapsible details text box. FitDialogSize works out the window size from the table
 * layout's preferred size. It runs after construction, whenever the details visibility toggles,
 * and again on show, so texts set after the constructor are accounted for. Buttons added with a
 * DialogResult close the dialog with that result. Ctrl+C copies all the text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Media;

namespace BrowserControls
{
	public class DetailsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starts true to match the property's DefaultValue.
		/// </summary>
		private bool m_beepOnShow = true;
		private bool m_detailsVisible;

		public DetailsDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			FitDialogSize();
		}

		#region Public Properties

		[DefaultValue(true)]
		public bool BeepOnShow
		{
			get { return m_beepOnShow; }
			set { m_beepOnShow = value; }
		}

		public System.Drawing.Icon MessageIcon
		{
			set { 
				if(value == null)
					m_iconPanel.BackgroundImage = null;
				else
					m_iconPanel.BackgroundImage = value.ToBitmap();
			}
		}
		

		public string MessageHeader
		{
			get {return m_header.Text;}
			set {m_header.Text = value;}
		}

		public string MessageDescription
		{
			get {return m_description.Text;}
			set {m_description.Text = value;}
		}


		public string DetailsText
		{
			get { return m_detailsText.Text; }
			set {		
				m_detailsText.Text = value;
				// With no details, the Details button is hidden and an open details area
				// collapses.
				if(String.IsNullOrEmpty(value)) {
					m_detailsButton.Visible = false;
					DetailsVisible = false;
				}
				else
				{
					m_detailsButton.Visible = true;
				}
			}
		}

		public string[] DetailsLines
		{
			get { return m_detailsText.Lines; }
			set { 
				m_detailsText.Lines = value;
				if(value == null || value.Length == 0) {
					m_detailsButton.Visible = false;
					DetailsVisible = false;
				}
				else
				{
					m_detailsButton.Visible = true;
				}
			}
		}

		public bool DetailsVisible
		{
			get { return m_detailsVisible; }
			set 
			{
				// Returning early avoids a relayout and resize when the value does not change.
				if (m_detailsVisible == value)
					return;

				SuspendLayout();

				m_detailsVisible = value;
				m_detailsPanel.Visible = value;
				FitDialogSize();

				ResumeLayout(true);
			}
		}


		public void AddButton(Button button)
		{
			// Anchoring right makes the button panel's layout engine stack these buttons from the
			// right edge inward, in the order they are added.
			button.Dock = DockStyle.None;
			button.Anchor = AnchorStyles.Right;
	
			m_buttonPanel.Controls.Add(button);
		}

		public void AddCloseButton()
		{
			AddCloseButton("Close");
		}

		public void AddCloseButton(string customText)
		{
			AddCustomButton(customText, DialogResult.OK);
		}

		public void AddCancelButton()
		{
			AddCancelButton("Cancel");
		}

		public void AddCancelButton(string customText)
		{
			AddCustomButton(customText, DialogResult.Cancel);
		}

		public void AddCustomButton(string text, DialogResult result)
		{
			Button button = new Button();
			button.AutoSize = true;
			button.Text = text;
			// The Tag carries the result that handleCustomButtonClick assigns on click.
			button.Tag = result;

			button.Click += handleCustomButtonClick;

			AddCustomButton(button);
		}

		public void AddCustomButton(ButtonBase button)
		{
			button.Dock = DockStyle.None;
			button.Anchor = AnchorStyles.Right;
	
			m_buttonPanel.Controls.Add(button);
		}

		private void handleCustomButtonClick(object sender, EventArgs args)
		{
			Button button = sender as Button;
			if (button == null)
				return;

			// Only buttons built by AddCustomButton(string, DialogResult) have this handler, so
			// the Tag always holds a DialogResult here.
			DialogResult = (DialogResult)button.Tag;
			Close();
		}
		#endregion

		#region Private methods

		private void FitDialogSize()
		{
			// Height 0 leaves the height unconstrained, so the table reports the height it needs
			// at the current width.
			var proposedSize = new Size(ClientSize.Width, 0);
			var preferredSize = contentPanel.GetPreferredSize(proposedSize);
			// Border is the non-client frame. For example, a preferred size of 502x134 plus a
			// 16x39 frame gives a 518x173 window.
			var border = (Size - ClientSize);
			var final = preferredSize + border;
			
			if(m_detailsVisible) {
				// The open details area gets a fixed extra 200 pixels of height.
				final.Height += 200;
				Size = final;
			}
			
			Size = final;
		}

		private void handleDetailsClick(object sender, System.EventArgs e)
		{
			DetailsVisible = !m_detailsVisible;
		}
		
		private int GetFixedContentHeight()
		{
			return 140;
		}

		private int GetFixedButtonHeight()
		{
			return m_buttonPanel.GetPreferredSize(Size.Empty).Height;
		}
		#endregion

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Refitting here picks up texts and buttons set between construction and showing.
			FitDialogSize();
			
			if(m_beepOnShow)
				SystemSounds.Beep.Play();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Ctrl+C copies header, description and details, one per line. It returns true even if
			// the clipboard call fails, so the key goes no further.
			if (keyData == (Keys.Control | Keys.C)) {
				StringBuilder builder = new StringBuilder();
				builder.AppendLine(MessageHeader);
				builder.AppendLine(MessageDescription);
				builder.AppendLine(m_detailsText.Text);

				try {
					Clipboard.SetText(builder.ToString());
				}
				catch {
				}
				return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		#region dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_detailsPanel = new System.Windows.Forms.Panel();
			this.topborder = new System.Windows.Forms.Label();
			this.m_detailsText = new System.Windows.Forms.TextBox();
			this.m_header = new System.Windows.Forms.Label();
			this.m_description = new System.Windows.Forms.Label();
			this.m_iconPanel = new System.Windows.Forms.Panel();
			this.contentPanel = new System.Windows.Forms.TableLayoutPanel();
			this.m_buttonPanel = new BrowserControls.DialogButtonPanel();
			this.m_detailsButton = new System.Windows.Forms.Button();
			this.m_detailsPanel.SuspendLayout();
			this.contentPanel.SuspendLayout();
			this.m_buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_detailsPanel
			// 
			this.m_detailsPanel.AutoSize = true;
			this.m_detailsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_detailsPanel.BackColor = System.Drawing.SystemColors.Control;
			this.contentPanel.SetColumnSpan(this.m_detailsPanel, 2);
			this.m_detailsPanel.Controls.Add(this.topborder);
			this.m_detailsPanel.Controls.Add(this.m_detailsText);
			this.m_detailsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_detailsPanel.Location = new System.Drawing.Point(0, 134);
			this.m_detailsPanel.Margin = new System.Windows.Forms.Padding(0);
			this.m_detailsPanel.Name = "m_detailsPanel";
			this.m_detailsPanel.Size = new System.Drawing.Size(502, 150);
			this.m_detailsPanel.TabIndex = 1;
			this.m_detailsPanel.Visible = false;
			// 
			// topborder
			// 
			this.topborder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.topborder.Dock = System.Windows.Forms.DockStyle.Top;
			this.topborder.Location = new System.Drawing.Point(0, 0);
			this.topborder.Name = "topborder";
			this.topborder.Size = new System.Drawing.Size(502, 2);
			this.topborder.TabIndex = 1;
			// 
			// m_detailsText
			// 
			this.m_detailsText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_detailsText.Location = new System.Drawing.Point(0, 0);
			this.m_detailsText.Multiline = true;
			this.m_detailsText.Name = "m_detailsText";
			this.m_detailsText.ReadOnly = true;
			this.m_detailsText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.m_detailsText.Size = new System.Drawing.Size(502, 150);
			this.m_detailsText.TabIndex = 0;
			// 
			// m_header
			// 
			this.m_header.AutoSize = true;
			this.m_header.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_header.Location = new System.Drawing.Point(80, 30);
			this.m_header.Margin = new System.Windows.Forms.Padding(3, 30, 40, 15);
			this.m_header.Name = "m_header";
			this.m_header.Size = new System.Drawing.Size(382, 13);
			this.m_header.TabIndex = 1;
			this.m_header.Text = "header";
			// 
			// m_description
			// 
			this.m_description.AutoSize = true;
			this.m_description.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_description.Location = new System.Drawing.Point(80, 58);
			this.m_description.Margin = new System.Windows.Forms.Padding(3, 0, 40, 20);
			this.m_description.Name = "m_description";
			this.m_description.Size = new System.Drawing.Size(382, 13);
			this.m_description.TabIndex = 2;
			this.m_description.Text = "description";
			// 
			// m_iconPanel
			// 
			this.m_iconPanel.BackColor = System.Drawing.SystemColors.Window;
			this.m_iconPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.m_iconPanel.Location = new System.Drawing.Point(40, 30);
			this.m_iconPanel.Margin = new System.Windows.Forms.Padding(40, 30, 5, 0);
			this.m_iconPanel.Name = "m_iconPanel";
			this.contentPanel.SetRowSpan(this.m_iconPanel, 2);
			this.m_iconPanel.Size = new System.Drawing.Size(32, 32);
			this.m_iconPanel.TabIndex = 4;
			//
			// contentPanel
			//
			this.contentPanel.BackColor = System.Drawing.SystemColors.Window;
			this.contentPanel.ColumnCount = 2;
			this.contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.contentPanel.Controls.Add(this.m_iconPanel, 0, 0);
			this.contentPanel.Controls.Add(this.m_header, 1, 0);
			this.contentPanel.Controls.Add(this.m_description, 1, 1);
			this.contentPanel.Controls.Add(this.m_buttonPanel, 0, 2);
			this.contentPanel.Controls.Add(this.m_detailsPanel, 0, 3);
			this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contentPanel.Location = new System.Drawing.Point(0, 0);
			this.contentPanel.Name = "contentPanel";
			this.contentPanel.RowCount = 4;
			this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.contentPanel.Size = new System.Drawing.Size(502, 284);
			this.contentPanel.TabIndex = 5;
			// 
			// m_buttonPanel
			// 
			this.m_buttonPanel.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.None;
			this.contentPanel.SetColumnSpan(this.m_buttonPanel, 2);
			this.m_buttonPanel.Controls.Add(this.m_detailsButton);
			this.m_buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_buttonPanel.Location = new System.Drawing.Point(0, 91);
			this.m_buttonPanel.Margin = new System.Windows.Forms.Padding(0);
			this.m_buttonPanel.Name = "m_buttonPanel";
			this.m_buttonPanel.Size = new System.Drawing.Size(502, 43);
			this.m_buttonPanel.TabIndex = 0;
			// 
			// m_detailsButton
			// 
			this.m_detailsButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.m_detailsButton.Location = new System.Drawing.Point(23, 10);
			this.m_detailsButton.Margin = new System.Windows.Forms.Padding(8);
			this.m_detailsButton.Name = "m_detailsButton";
			this.m_detailsButton.Size = new System.Drawing.Size(75, 23);
			this.m_detailsButton.TabIndex = 2;
			this.m_detailsButton.Text = "Details";
			this.m_detailsButton.Click += new System.EventHandler(this.handleDetailsClick);
			// 
			// DetailsDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(502, 284);
			this.Controls.Add(this.contentPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DetailsDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Details Dialog";
			this.m_detailsPanel.ResumeLayout(false);
			this.m_detailsPanel.PerformLayout();
			this.contentPanel.ResumeLayout(false);
			this.contentPanel.PerformLayout();
			this.m_buttonPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private System.ComponentModel.IContainer components;
		private BrowserControls.DialogButtonPanel m_buttonPanel;
		private System.Windows.Forms.Button m_detailsButton;
		private System.Windows.Forms.Panel m_detailsPanel;
		private System.Windows.Forms.Label topborder;
		private System.Windows.Forms.TextBox m_detailsText;
		private System.Windows.Forms.Label m_header;
		private System.Windows.Forms.Label m_description;
		private System.Windows.Forms.Panel m_iconPanel;
		private System.Windows.Forms.TableLayoutPanel contentPanel;
	}
}
