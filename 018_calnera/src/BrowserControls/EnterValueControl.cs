using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PopupControl;

namespace BrowserControls
{
    public partial class EnterValueControl : UserControl
    {
        #region Static
        /// <summary>
        /// Creates a new popup holding a value entry control and shows it
        /// </summary>
        /// <param name="target">The "id" of show's target. Used to identify which show is
        /// finishing the popup (selecting a value), since there can be multiple shows for a single popup.</param>
        /// <param name="showArea">Location to show the popup</param>
        public static void ShowAsPopup(string target, string text, Control parent, Rectangle showArea, Action<string, string> assignAction)
        {
            // ParentPopup must be set before the popup is shown, because Apply, Cancel, Enter and
            // Esc all close the popup through it.
            var control = new EnterValueControl();
            var popup = new Popup(control);
            control.ParentPopup = popup;

            control.PerformAutoScale();
            #region Load specified value into control

            // Set new size
            popup.Size = new Size(
                control.Size.Width + popup.Margin.Horizontal + control.Padding.Horizontal,
                control.Size.Height + popup.Margin.Vertical + control.Padding.Vertical);

            // Handler for additional closed functionality
            ToolStripDropDownClosedEventHandler closeHandler = null;
            // The handler removes itself on the first close, so assignAction runs at most once per
            // popup and the popup no longer refers to this closure afterwards.
            closeHandler = (s, e) =>
            {
                popup.Closed -= closeHandler;

                // Only export if pressed apply
                if (control.DialogResult == DialogResult.OK)
                {
                    // Use external map to export back to interface model
                    assignAction(target, control.TextBox.Text);
                }
            };
            popup.Closed += closeHandler; // Must manually register handler
            #endregion // Load specified value into control
            popup.Show(parent, showArea);
            // Text, selection and focus are applied after Show, because the text box can only take
            // focus once the popup is visible.
            control.TextBox.Text = text;
            control.TextBox.SelectAll();
            control.TextBox.Focus();
        }
        #endregion // Static

        public string Target;
        /// <summary>
        /// Starts as Cancel, and only Apply or Enter set it to OK. Any other way of closing the
        /// popup therefore exports nothing.
        /// </summary>
        public DialogResult DialogResult = DialogResult.Cancel;
        #region Constructor
        public EnterValueControl()
        {
            InitializeComponent();
        }
        #endregion // Constructor

        #region Properties
        public Popup ParentPopup { get; set; } 
        #endregion // Properties

        #region Paint Methods
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            // Add a faint gradient to the background
            using (var gradient = new LinearGradientBrush(ClientRectangle, Color.White, Color.FromArgb(210, 217, 239), LinearGradientMode.Vertical))
                e.Graphics.FillRectangle(gradient, ClientRectangle);
            // Add a border to the dropdown control
            using (var p = new Pen(Color.FromArgb(118, 118, 118)))
            {
                Rectangle rectBorder = ClientRectangle;
                // DrawRectangle covers Width + 1 by Height + 1 pixels, so the rectangle is shrunk
                // by one to keep the right and bottom edges visible. For example, a 146x80 client
                // area gives a border from (0,0) to (145,79).
                rectBorder.Width--;
                rectBorder.Height--;
                e.Graphics.DrawRectangle(p, rectBorder);
            }
        }
        #endregion // Paint Methods

        #region Event Handling
        private void OnApplyClicked(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.OK;
            ParentPopup.Close();
        }
        private void OnCancelClicked(object sender, System.EventArgs e)
        {
            ParentPopup.Close();
        }
        protected override bool ProcessKeyPreview(ref Message msg)
        {
            // 13 and 27 are the Enter and Esc key codes. Returning true consumes the key, so the
            // popup reacts before the focused child sees it.
            const int WM_KEYDOWN = 0x100;
            if (msg.Msg == WM_KEYDOWN)
            {
                switch (msg.WParam.ToInt32())
                {
                    case 13: // Enter
                        DialogResult = DialogResult.OK;
                        ParentPopup.Close();
                        return true;
                    case 27: // Esc
                        ParentPopup.Close();
                        return true;
                }
            }
            return base.ProcessKeyPreview(ref msg);
        }
        private void HandleTextboxKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter is already handled in ProcessKeyPreview, so the text box itself is kept from
            // acting on the Enter character.
            if (e.KeyChar == (char) Keys.Enter)
                e.Handled = true;
        }
        #endregion // Event Handling
    }
}
