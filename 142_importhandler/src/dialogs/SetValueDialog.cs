/*
 * Asks for one text value and checks it against InputType each time the text changes. It tries the
 * type's TypeDescriptor converter, and a conversion that does not throw counts as valid.
 * IsValueValid then enables or disables the Finish button and switches the info message between
 * normal and error. If InputType is null, no check runs and the last state stays, which is valid
 * from the constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BrowserControls;

namespace importhandler.dialogs
{
	/// <summary>
	/// Dialog for entering a new value for the selected cells.
	/// </summary>
	class SetValueDialog : WizardDialog
	{
        #region Constructor

	    public SetValueDialog()
		{
			InitializeComponent();

            Text = calnera.Browser.Product.GetApplicationName();

			// With this set, clicking Finish closes the dialog with an OK result.
			ButtonPanel.FinishButton.DialogResult = DialogResult.OK;			
			
			// Set after InitializeComponent so the Finish button starts enabled and the normal
			// message shows before anything is typed.
			IsValueValid = true;
		}
		
		#endregion

        #region Event handling

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string InputValue
        {
            get
            {
                return m_input.Text;
            }
            set
            {
                m_input.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the type to validate.
        /// </summary>
        public Type InputType { get; set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Size.Empty gives the panel no constraint, so the window is fitted to the panel's
            // natural size.
            ClientSize = m_contentPanel.GetPreferredSize(Size.Empty);
        }

        private void NewValue_TextChanged(object sender, EventArgs e)
        {
            // Validation runs only here, so a value assigned before InputType is set is not
            // checked until the text is edited.
            ValidateInput();
        }

        #endregion

        #region Private methods

        private void ValidateInput()
        {
            if (InputType == null)
            {
                return;
            }
            var converter = TypeDescriptor.GetConverter(InputType);
            try
            {
                // The converted result is discarded; only whether it throws matters. With an int
                // type, "12" passes and "1.5" fails.
                converter.ConvertFrom(m_input.Text);
                IsValueValid = true;
            }
            catch
            {
                IsValueValid = false;
            }
        }
        
        private bool m_validValue;
        private bool IsValueValid
        {
            get { return m_validValue; }
            set 
            { 
                m_validValue = value;
                ButtonPanel.FinishButton.Enabled = value;
                if (value)
                {
                    InfoMessage = "The new value will be applied to all selected cells.";
                    MessageStyle = InfoPanelMessageStyle.Normal;
                }
                else
                {
                    InfoMessage = "You entered an invalid value.";
                    MessageStyle = InfoPanelMessageStyle.Error;
                }
            }
        }

        #endregion

        #region Windows Form Designer generated code
		
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
                components.Dispose();
			}
			base.Dispose( disposing );
		}

        private void InitializeComponent()
        {
            this.m_contentPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_input = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            this.m_contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            label.Anchor = System.Windows.Forms.AnchorStyles.Left;
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(12, 15);
            label.Name = "label1";
            label.Size = new System.Drawing.Size(61, 13);
            label.TabIndex = 0;
            label.Text = "New value:";
            // 
            // m_contentPanel
            // 
            this.m_contentPanel.AutoSize = true;
            this.m_contentPanel.ColumnCount = 2;
            this.m_contentPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.m_contentPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_contentPanel.Controls.Add(label, 0, 0);
            this.m_contentPanel.Controls.Add(this.m_input, 1, 0);
            this.m_contentPanel.Dock = DockStyle.Top;
            this.m_contentPanel.Location = new System.Drawing.Point(0, 67);
            this.m_contentPanel.Name = "m_contentPanel";
            this.m_contentPanel.Padding = new System.Windows.Forms.Padding(9);
            this.m_contentPanel.RowCount = 2;
            this.m_contentPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.m_contentPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.m_contentPanel.Size = new System.Drawing.Size(286, 44);
            this.m_contentPanel.TabIndex = 0;

            // 
            // m_input
            // 
            this.m_input.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_input.Location = new System.Drawing.Point(79, 12);
            this.m_input.Name = "m_input";
            this.m_input.Size = new System.Drawing.Size(195, 20);
            this.m_input.TabIndex = 0;
            this.m_input.TextChanged += new EventHandler(this.NewValue_TextChanged);
            // 
            // SetValueDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(286, 161);
            this.Controls.Add(this.m_contentPanel);
            this.FinishButtonText = "OK";
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.InfoHeader = "Set cell values";
            this.InfoMessage = "The new value will be applied to all selected cells.";
            this.KeyPreview = true;
            this.Name = "SetValueDialog";
            this.Text = "calnera";
            this.Controls.SetChildIndex(this.m_contentPanel, 0);
            this.m_contentPanel.ResumeLayout(false);
            this.m_contentPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Private fields

        private TableLayoutPanel m_contentPanel;
        private TextBox m_input;
        private IContainer components;
        #endregion
    }
}
