namespace calnera.eveviewer.tools
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Tells the user that the tool switches the segments' 3D visualization to surfaces. OK lets
    /// the tool go on; HideWarning is the state of the "do not show again" box.
    /// </summary>
    internal class SegmentStyleNotificationDialog : Form
    {
        private readonly CheckBox m_hideWarning = new CheckBox { Text = "Do not show this message again", AutoSize = true };

        public SegmentStyleNotificationDialog(string message)
        {
            Text = "4D Viewer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;

            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);

            var layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 1, Padding = new Padding(10) };
            layout.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(400, 0) });
            layout.Controls.Add(m_hideWarning);
            layout.Controls.Add(buttons);
            Controls.Add(layout);
        }

        /// <summary>Whether the user asked not to be warned again.</summary>
        public bool HideWarning
        {
            get { return m_hideWarning.Checked; }
        }
    }
}
