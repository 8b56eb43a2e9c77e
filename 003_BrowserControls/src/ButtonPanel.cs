using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BrowserControls
{
	/// <summary>
	/// Provides a <see cref="DialogButtonPanel"/> with buttons on it
	/// </summary>
	public class ButtonPanel : DialogButtonPanel
	{
		private System.Windows.Forms.Button m_cancelButton;
		private System.Windows.Forms.Button m_finishButton;
		private System.Windows.Forms.Button m_nextButton;
		/// <summary>
		/// The buttons are right-anchored, and each sits 83 pixels left of the next: 75 wide plus
		/// the 8-pixel margin. Negative x values only reflect the design-time panel width. Tab
		/// order runs Back, Next, Finish, Cancel.
		/// </summary>
		private System.Windows.Forms.Button m_backButton;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initialize a new instance of <see cref="ButtonPanel"/>
        /// </summary>
        public ButtonPanel()
        {
            // The buttons exist only after this call.
            InitializeComponent();
        }

		/// <summary>
		/// Provides access to the <see cref="Button"/> instances for configuration
		/// </summary>
		[Browsable(false)]
		public System.Windows.Forms.Button BackButton
		{
			// Browsable(false) keeps the buttons out of the property grid, so callers set text,
			// visibility and handlers in code.
			get { return m_backButton; }
		}

		/// <summary>
		/// Provides access to the <see cref="Button"/> instances for configuration
		/// </summary>
		[Browsable(false)]
		public System.Windows.Forms.Button NextButton
		{
			get { return m_nextButton; }
		}

        /// <summary>
        /// Provides access to the <see cref="Button"/> instances for configuration
        /// </summary>
        [Browsable(false)]
        public System.Windows.Forms.Button CancelButton
        {
            get { return m_cancelButton; }
        }

		/// <summary>
		/// Provides access to the <see cref="Button"/> instances for configuration
		/// </summary>
		[Browsable(false)]
		public System.Windows.Forms.Button FinishButton
		{
			get { return m_finishButton; }
		}

        /// <summary>
        /// Clean up any resources being used. 
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support; do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.m_finishButton = new System.Windows.Forms.Button();
			this.m_nextButton = new System.Windows.Forms.Button();
			this.m_backButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_cancelButton
			// This button provides what all the other wizard buttons offer. Sometimes though,
			// you only need a terminal button, like Close.  We'll name this Cancel and let 
			// it be Close if that's what you need.  I guess in a sense, it should be called
			// Abort, but that's harsh.
			// Position it to the right and align its vertical center with the
			// centerline of the panel.
			// 
			this.m_cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_cancelButton.AutoSize = true;
			this.m_cancelButton.Location = new System.Drawing.Point(102, 38);
			this.m_cancelButton.Margin = new System.Windows.Forms.Padding(8);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
			this.m_cancelButton.TabIndex = 3;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// m_finishButton
			// 
			this.m_finishButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_finishButton.AutoSize = true;
			this.m_finishButton.Location = new System.Drawing.Point(19, 38);
			this.m_finishButton.Margin = new System.Windows.Forms.Padding(8);
			this.m_finishButton.Name = "m_finishButton";
			this.m_finishButton.Size = new System.Drawing.Size(75, 23);
			this.m_finishButton.TabIndex = 2;
			this.m_finishButton.Text = "&Finish";
			this.m_finishButton.UseVisualStyleBackColor = true;
			// 
			// m_nextButton
			// 
			this.m_nextButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_nextButton.AutoSize = true;
			this.m_nextButton.Location = new System.Drawing.Point(-64, 38);
			this.m_nextButton.Margin = new System.Windows.Forms.Padding(8);
			this.m_nextButton.Name = "m_nextButton";
			this.m_nextButton.Size = new System.Drawing.Size(75, 23);
			this.m_nextButton.TabIndex = 1;
			this.m_nextButton.Text = "&Next";
			this.m_nextButton.UseVisualStyleBackColor = true;
			// 
			// m_backButton
			// 
			this.m_backButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_backButton.AutoSize = true;
			this.m_backButton.Location = new System.Drawing.Point(-147, 38);
			this.m_backButton.Margin = new System.Windows.Forms.Padding(8);
			this.m_backButton.Name = "m_backButton";
			this.m_backButton.Size = new System.Drawing.Size(75, 23);
			this.m_backButton.TabIndex = 0;
			this.m_backButton.Text = "&Back";
			this.m_backButton.UseVisualStyleBackColor = true;
			// 
			// ButtonPanel
			// 
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_finishButton);
			this.Controls.Add(this.m_nextButton);
			this.Controls.Add(this.m_backButton);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
    }
}
