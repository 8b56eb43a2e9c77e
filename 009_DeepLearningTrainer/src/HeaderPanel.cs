/*
 * Builds the trainer's title strip: a title label on the left and, aligned right, the close, menu,
 * new-training, home and login buttons. The owner reaches the buttons through read-only properties
 * and the close clicks through the CloseClick event, and it fills the menu itself. The login
 * button starts out showing the authentication state at construction time, and the owner applies
 * later changes. SimpleToolStripButton keeps the close button at a fixed small size.
 */
using Image = System.Drawing.Image;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;
using DeepLearningTrainer.Resources;
using TeltaTec.Resources;

namespace DeepLearningTrainer
{
    [System.ComponentModel.DesignerCategory("Generic")]
    internal class HeaderPanel : BrowserToolStrip
    {
        public HeaderPanel()
        {
            Padding = new System.Windows.Forms.Padding(1, 1, 1, 2);
            Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.BackColor = Color.FromArgb(197, 197, 197);
            // A hidden grip leaves no drag handle, so the strip cannot be moved by the user.
            this.GripStyle = ToolStripGripStyle.Hidden;

            var toolStripLabelMargin = new System.Windows.Forms.Padding(2, 0, 0, 0);
            var toolStripDefaultMargin = new System.Windows.Forms.Padding(0);
            m_name = new ToolStripLabel(ResourceStrings.DLTrainer_Title)
            {
                Margin = toolStripLabelMargin,
                Padding = toolStripDefaultMargin,
                TextAlign = ContentAlignment.MiddleLeft
            };

            m_closeToolStripButton = new SimpleToolStripButton(Images.panel_close_icon_16)
            {
                Margin = new System.Windows.Forms.Padding(0),
                Padding = toolStripDefaultMargin,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = "Close"
            };
            m_menu = new ToolStripDropDownButton(Properties.Resources.menu_16)
            {
                Margin = toolStripDefaultMargin,
                Padding = new System.Windows.Forms.Padding(1, 0, 1, 0),
                ShowDropDownArrow = false,
                ToolTipText = "Menu",
                Alignment = ToolStripItemAlignment.Right
            };

            // The service may be missing here. Null-conditional access then treats the user as
            // logged out, with the login prompt as the tooltip.
            calnera.browser.cloud.IAuthenticationSupport? authSupport = calnera.visioncore.VisionApplication.Current.GetApplicationService<calnera.browser.cloud.IAuthenticationSupport>();
            m_loginButton = new ToolStripButton()
            {
                Image = (authSupport?.IsAuthenticated ?? false) ? Images.cloud_logged_in_icon_16 : Images.cloud_logged_out_icon_16,
                Margin = toolStripDefaultMargin,
                Padding = toolStripDefaultMargin,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = (authSupport?.IsAuthenticated ?? false)
                    ? string.Format(AITrainings.Resources.ResourceStrings.LogInOutPopup_LoggedInAsFormat, authSupport?.Username ?? "")
                    : AITrainings.Resources.ResourceStrings.LogInOutPopup_LoginMessage
            };

            this.m_homeButton = new ToolStripButton()
            {
                Image = Images.home_icon_16,
                Margin = toolStripDefaultMargin,
                Padding = toolStripDefaultMargin,
                Alignment = ToolStripItemAlignment.Right,
                ToolTipText = AITrainings.Resources.ResourceStrings.Trainer_Header_HomeButton_Tooltip,
            };

            m_newToolStripButton = new ToolStripButton(TeltaTec.Resources.Images16.Add_16_Black)
            {
                ToolTipText = "New Training",
                Margin = toolStripDefaultMargin,
                Padding = toolStripDefaultMargin,
                Alignment = ToolStripItemAlignment.Right
            };


            // Right-aligned items are laid out from the right edge in collection order. The close
            // button therefore ends up rightmost, followed leftwards by the menu, new, home and
            // login buttons.
            this.Items.AddRange(new ToolStripItem[] { m_name, m_closeToolStripButton, m_menu,  m_newToolStripButton, m_homeButton, m_loginButton});
        }

        /// <summary>
        /// Forwards to the title label, so assigning Text, as the owner's initializer does, changes
        /// the visible title.
        /// </summary>
        public override string Text
        {
            get { return m_name.Text; }
            set { m_name.Text = value; }
        }

        public ToolStripButton LoginButton
        {
            get { return m_loginButton; }
        }

        public ToolStripDropDownButton MenuButton
        {
            get { return m_menu; }
        }

        public ToolStripButton HomeButton
        {
            get { return m_homeButton; }
        }

        public ToolStripButton NewTrainingButton
        {
            get { return m_newToolStripButton; }
        }

        /// <summary>
        /// Forwards subscriptions to the close button's Click event, so callers never need the
        /// button itself.
        /// </summary>
        public event System.EventHandler CloseClick
        {
            add { m_closeToolStripButton.Click += value; }
            remove { m_closeToolStripButton.Click -= value; }
        }

        #region Member variables

        private ToolStripLabel m_name;
        private ToolStripButton m_closeToolStripButton;
        private ToolStripDropDownButton m_menu;
        private ToolStripButton m_loginButton;
        private ToolStripButton m_newToolStripButton;
        private ToolStripButton m_homeButton;

        #endregion
    }

    [System.ComponentModel.DesignerCategory("Generic")]
    internal class SimpleToolStripButton : ToolStripButton
    {
        public SimpleToolStripButton()
            : base()
        {
        }


        public SimpleToolStripButton(Image image)
            : base(image)
        {
        }


        //Overwriten to make button smaller than 23
        public override Size GetPreferredSize(Size constrainingSize)
        {
            // Ignores the constraining size and always reports 22 by 22.
            return new Size(22, 22);
        }
    }
}
