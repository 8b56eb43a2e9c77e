using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Media;
using System.Security.Permissions;

namespace BrowserControls
{
    /// <summary>
    /// A messageBox control with some customization options.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.Form))]
    [Description("A MessageBox class, which supports main instructions and a don't ask again checkbox.")]
    public partial class MessageBox : Form
    {
        // new fields
        private MessageBoxIcon m_icon;
        private MessageBoxButtons m_visibleButtons;
        /// <summary>
        /// Win32 class style CS_NOCLOSE (0x0200). It is ORed into the class style in CreateParams
        /// to disable the window's close button.
        /// </summary>
        private const int CP_NOCLOSE_BUTTON = 512;
        private bool m_allowCancel = true;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public MessageBox()
        {
            // The designer defaults are overwritten with plain English texts. Callers can replace
            // them through the ButtonText properties after construction.
            InitializeComponent();
            ButtonTextOK = "OK";
            ButtonTextCancel = "Cancel";
            ButtonTextAbort = "Abort";
            ButtonTextRetry = "Retry";
            ButtonTextIgnore = "Ignore";
            ButtonTextYes = "Yes";
            ButtonTextNo = "No";
            // This also hides the picture box until a real icon is set.
            MessageIcon = MessageBoxIcon.None;
        }

        /// <summary>
        /// Constructor with basic values. Hides the checkbox if its text is null or empty.
        /// </summary>
        /// <param name="mainInstruction">The main instruction</param>
        /// <param name="text">The message</param>
        /// <param name="caption">The title</param>
        /// <param name="checkBoxText">The checkbox text</param>
        /// <param name="buttons">the buttons to show</param>
        /// <param name="icon">the icon</param>
        public MessageBox(string mainInstruction, string text, string caption, string checkBoxText, MessageBoxButtons buttons, MessageBoxIcon icon)
            : this()
        {
            // this() has already run, so these values override the defaults set there.
            MainInstruction = mainInstruction;
            this.Message = text;
            this.Text = caption;
            this.MessageBoxButtons = buttons;
            this.MessageIcon = icon;
            // A null or empty checkbox text hides the checkbox and keeps the designer's default
            // text, which is never seen.
            if (string.IsNullOrEmpty(checkBoxText))
            {
                ShowCheckBox = false;
            }
            else
            {
                ShowCheckBox = true;
                CheckBoxText = checkBoxText;
            }
        }

        /// <summary>
        /// Constructor with basic values and help. Hides the checkbox if its text is null or empty.
        /// </summary>
        /// <param name="mainInstruction">The main instruction</param>
        /// <param name="text">The message</param>
        /// <param name="caption">The title</param>
        /// <param name="checkBoxText">The checkbox text</param>
        /// <param name="buttons">the buttons to show</param>
        /// <param name="icon">the icon</param>
        /// <param name="helpId">The id of the help entry</param>
        public MessageBox(string mainInstruction, string text, string caption, string checkBoxText,
            MessageBoxButtons buttons, MessageBoxIcon icon, int helpId) : this(mainInstruction, text, caption, checkBoxText,
            buttons, icon)
        {
            // HelpId is set last. Setting it also decides, through ValidateHelp, whether the help
            // link is shown.
            this.HelpId = helpId;
        }

        /// <summary>
        /// Gets or sets the id of the help topic. Set this to zero to not show a help entry. by default there is none.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(null)]
        [Description("The id of the help for this messagebox.")]
        public int HelpId
        {
            get 
            {
                return contextHelpProvider.GetHelpID(this);
            }
            set
            {
                // The help id is stored in the help provider, not in a field, so the getter reads
                // it back from there.
                contextHelpProvider.SetHelpID(this, value);
                // The link is re-evaluated every time the id is set. Zero hides it.
                ValidateHelp();
            }
        }

        /// <summary>
        /// Gets or sets the text to show in the help link label.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("Show help...")]
        [Description("The text of the help label")]
        public string HelpLabelText
        {
            get
            {
                return helpLabel.Text;
            }
            set
            {
                helpLabel.Text = value;
            }
        }

        /// <summary>
        /// Indicates whether the message box can be cancelled with the cancel button or the x button.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(true)]
        [Description("Specifies, whether or not the message box can be closed by pressing either the cancel button, the window close button or the Esc key.")]
        public bool AllowCancel
        {
            get
            {
                return m_allowCancel;
            }
            set
            {
                // Both the Cancel button and the form's CancelButton follow this flag. Clearing
                // CancelButton stops Esc from closing the dialog. Setting it back to
                // m_cancelButton restores Esc only while that button is enabled and shown.
                m_allowCancel = value;
                m_cancelButton.Enabled = value;
                if(!value)
                {
                    // Esc is ignored when the form has no CancelButton.
                    CancelButton = null;
                }
                else
                {
                    // Esc clicks this button again, and its DialogResult is Cancel.
                    CancelButton = m_cancelButton;
                }
            }
        }

        /// <summary>
        /// The enum value for the Message icon.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(MessageBoxIcon.None)]
        [Description("The image to appear in the message box.")]
        public MessageBoxIcon MessageIcon
        {
            get
            {
                return m_icon;
            }
            set
            {
                m_icon = value;
                // None hides the picture box and returns early, so the previous image stays in it
                // until another icon is set.
                if (value == MessageBoxIcon.None)
                {
                    m_iconBox.Visible = false;
                    return;
                }
                m_iconBox.Visible = true;
                // Each icon is mapped to its system icon and converted to a new bitmap on every
                // set. Information uses the Asterisk system icon. A value without a case shows the
                // box but keeps the old image.
                switch (value)
                {
                    case MessageBoxIcon.Stop:
                        m_iconBox.Image = SystemIcons.Error.ToBitmap();
                        break;
                    case MessageBoxIcon.Exclamation:
                        m_iconBox.Image = SystemIcons.Exclamation.ToBitmap();
                        break;
                    case MessageBoxIcon.Question:
                        m_iconBox.Image = SystemIcons.Question.ToBitmap();
                        break;
                    case MessageBoxIcon.Information:
                        m_iconBox.Image = SystemIcons.Asterisk.ToBitmap();
                        break;
                }
            }
        }

        /// <summary>
        /// The text of the OK-button.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the text of the OK button")]
        public string ButtonTextOK
        {
            get
            {
                return m_okButton.Text;
            }
            set
            {
                m_okButton.Text = value;
            }
        }

        /// <summary>
        /// The text of the Cancel-button.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the text of the Cancel button")]
        public string ButtonTextCancel
        {
            get
            {
                return m_cancelButton.Text;
            }
            set
            {
                m_cancelButton.Text = value;
            }
        }

        /// <summary>
        /// The text of the Abort-button.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the text of the Abort button")]
        public string ButtonTextAbort
        {
            get
            {
                return m_abortButton.Text;
            }
            set
            {
                m_abortButton.Text = value;
            }
        }

        /// <summary>
        /// The text of the Retry-button.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the text of the Retry button")]
        public string ButtonTextRetry
        {
            get
            {
                return m_retryButton.Text;
            }
            set
            {
                m_retryButton.Text = value;
            }
        }

        /// <summary>
        /// The text of the Ignore-button.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the text of the Ignore button")]
        public string ButtonTextIgnore
        {
            get
            {
                return m_ignoreButton.Text;
            }
            set
            {
                m_ignoreButton.Text = value;
            }
        }

        /// <summary>
        /// The text of the Yes-button.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the text of the Yes button")]
        public string ButtonTextYes
        {
            get
            {
                return m_yesButton.Text;
            }
            set
            {
                m_yesButton.Text = value;
            }
        }

        /// <summary>
        /// The text of the No-button.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the text of the No button")]
        public string ButtonTextNo
        {
            get
            {
                return m_noButton.Text;
            }
            set
            {
                m_noButton.Text = value;
            }
        }

        /// <summary>
        /// The button-control for which buttons to show.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(MessageBoxButtons.OK)]
        [Description("The buttons to appear in the message box.")]
        public MessageBoxButtons MessageBoxButtons
        {
            get
            {
                return m_visibleButtons;
            }
            set
            {
                m_visibleButtons = value;
                // Every button is hidden first, so a new value never keeps buttons from an earlier
                // value. Each case then shows its own set and picks the default (Enter) button.
                // AbortRetryIgnore uses Retry as the default, not Abort. A value with no case
                // leaves every button hidden and keeps the previous AcceptButton.
                m_abortButton.Visible = false;
                m_cancelButton.Visible = false;
                m_ignoreButton.Visible = false;
                m_noButton.Visible = false;
                m_okButton.Visible = false;
                m_retryButton.Visible = false;
                m_yesButton.Visible = false;
                switch (value)
                {
                    // Cancel is shown only for OKCancel, RetryCancel and YesNoCancel. AllowCancel
                    // still decides whether it is enabled.
                    case MessageBoxButtons.AbortRetryIgnore:
                        m_abortButton.Visible = true;
                        m_retryButton.Visible = true;
                        m_ignoreButton.Visible = true;
                        AcceptButton = m_retryButton;
                        break;
                    case MessageBoxButtons.OK:
                        m_okButton.Visible = true;
                        AcceptButton = m_okButton;
                        break;
                    case MessageBoxButtons.OKCancel:
                        m_okButton.Visible = true;
                        m_cancelButton.Visible = true;
                        AcceptButton = m_okButton;
                        break;
                    case MessageBoxButtons.RetryCancel:
                        m_retryButton.Visible = true;
                        m_cancelButton.Visible = true;
                        AcceptButton = m_retryButton;
                        break;
                    case MessageBoxButtons.YesNo:
                        m_yesButton.Visible = true;
                        m_noButton.Visible = true;
                        AcceptButton = m_yesButton;
                        break;
                    case MessageBoxButtons.YesNoCancel:
                        m_cancelButton.Visible = true;
                        m_yesButton.Visible = true;
                        m_noButton.Visible = true;
                        AcceptButton = m_yesButton;
                        break;
                }
            }
        }
      

        /// <summary>
        /// The main instruction of the message box. Setting this to null or "" will hide the main instruction.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        [Description("The text of the message box' main instruction. Leave this empty, to hide the main instruction.")]
        public string MainInstruction
        {
            get
            {
                return m_mainInstruction.Text;
            }
            set
            {
                m_mainInstruction.Text = value;
                // Null or empty hides the label. OnLoad uses this visibility to pull the message
                // up beside the icon.
                m_mainInstruction.Visible = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// The text on the message box. Setting this to null or "" will hide the text.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        [Description("The text of the message box. Leave this empty, to hide the text.")]
        public string Message
        {
            get
            {
                return m_additionalTextLabel.Text;
            }
            set
            {
                m_additionalTextLabel.Text = value;
                // Null or empty hides the message label. This is the same rule as for the main
                // instruction.
                m_additionalTextLabel.Visible = !string.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// Indicates whether the checkbox should be visible.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Description("Specifies, whether to show a checkbox in the message box.")]
        public bool ShowCheckBox
        {
            get
            {
                return m_askAgainCheck.Visible;
            }
            set
            {
                // Only visibility changes here. The check state is read back through
                // CheckBoxChecked after the dialog closes.
                m_askAgainCheck.Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets the text of the included check box.
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        [Description("The text in the message box' checkbox.")]
        public string CheckBoxText
        {
            get
            {
                return m_askAgainCheck.Text;
            }
            set
            {
                m_askAgainCheck.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the check state of the included checkbox.
        /// </summary>
        [Category("Data")]
        [DefaultValue(false)]
        [Description("The check state of the included checkbox.")]
        public bool CheckBoxChecked
        {
            get
            {
                return m_askAgainCheck.Checked;
            }
            set
            {
                m_askAgainCheck.Checked = value;
            }
        }

        // overriden methods

        /// <summary>
        /// Overriden from the Form class to perform the required behaviour.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // With no main instruction, the message moves up to the first visible line. The icon
            // is moved to row 1 beside it. The message's top margin is copied from the icon's top
            // margin (10) so the two line up. This runs before base.OnLoad so the layout is final
            // before Load handlers and first paint.
            if (!m_mainInstruction.Visible && !string.IsNullOrEmpty(Message))
            {
                m_tableLayout.SetRow(m_iconBox, 1);
                Padding p = m_additionalTextLabel.Margin;
                p.Top = m_iconBox.Margin.Top;
                m_additionalTextLabel.Margin = p;
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// Overriden. This method focuses the messagebox' AcceptButton property, because there's
        /// no other way of directly focusing a button control. The SelectNextControl() hack
        /// doesn't work properly, as it requires an existing parent control.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnShown(EventArgs args)
        {
            base.OnShown(args);
            ((Button)AcceptButton).Focus();

            // The system sound follows the icon: Stop plays Hand, Information plays Asterisk. None
            // plays nothing. It plays after the form is shown, not when the form is built.
            switch (MessageIcon)
            {
                case MessageBoxIcon.Stop:
                    SystemSounds.Hand.Play();
                    break;
                case MessageBoxIcon.Information:
                    SystemSounds.Asterisk.Play();
                    break;
                case MessageBoxIcon.Exclamation:
                    SystemSounds.Exclamation.Play();
                    break;
                case MessageBoxIcon.Question:
                    SystemSounds.Question.Play();
                    break;
            }
        }

        /// <summary>
        /// Disable the x button at the upper right
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                // Cancel allowed: use the default window class style, which keeps the close
                // button.
                if (AllowCancel)
                {
                    return base.CreateParams;
                }
                else
                {
                    CreateParams cp = base.CreateParams;
                    // The no-close class style is read only when the window handle is created, so
                    // AllowCancel has to be set before the dialog is shown. Changing it afterwards
                    // enables or disables the Cancel button and Esc, but leaves the title-bar X
                    // button as it was.
                    cp.ClassStyle = cp.ClassStyle | CP_NOCLOSE_BUTTON;
                    return cp;
                }
            }
        }

        // private methods

        // handlers

        private void helpLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The help provider opens the topic registered for this form through HelpId.
            contextHelpProvider.ShowHelp(this);
        }

        // helpers

        private void ValidateHelp()
        {
            // The link shows only when there is a non-zero help id and a non-empty label text. For
            // example, id 0 with text "Show help..." stays hidden.
            bool showHelp = HelpId != 0 && !string.IsNullOrEmpty(HelpLabelText);
            helpLabel.Visible = showHelp;
        }
    }
}
