using System;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// A text box holding a file name. What the user types becomes <see cref="Filename"/> when it
    /// is committed (Enter, or leaving the box), and only then is FilenameChanged raised; setting
    /// Filename from code raises nothing.
    /// </summary>
    public class FilenameTextBox : TextBox
    {
        private string m_filename = string.Empty;

        public event EventHandler FilenameChanged;

        public string Filename
        {
            get { return m_filename; }
            set { m_filename = value ?? string.Empty; }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                Commit();
                e.SuppressKeyPress = true;
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            Commit();
        }

        private void Commit()
        {
            string text = Text.Trim();
            if (text == m_filename)
                return;
            m_filename = text;
            FilenameChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
