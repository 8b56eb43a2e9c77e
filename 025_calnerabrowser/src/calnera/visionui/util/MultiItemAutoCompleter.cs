using System;
using System.Linq;
using System.Windows.Forms;

namespace calnera.visionui.util
{
    /// <summary>
    /// Offers completions for the item being typed in a text box that holds a comma-separated
    /// list (e.g. tags): a drop-down lists the known items that start with the typed text and
    /// are not in the list yet; Enter, Tab or a click puts the chosen one in place of the typed
    /// text.
    /// </summary>
    public class MultiItemAutoCompleter : IDisposable
    {
        private const char Separator = ',';

        private TextBox m_textBox;
        private readonly ListBox m_list;
        private readonly ToolStripDropDown m_dropDown;
        private bool m_completing;

        public MultiItemAutoCompleter()
        {
            m_list = new ListBox { IntegralHeight = true, BorderStyle = BorderStyle.None };
            m_list.MouseClick += (sender, e) => Complete();
            m_dropDown = new ToolStripDropDown { AutoClose = true, Padding = Padding.Empty };
            m_dropDown.Items.Add(new ToolStripControlHost(m_list) { Padding = Padding.Empty, Margin = Padding.Empty, AutoSize = false });
        }

        /// <summary>The known items offered.</summary>
        public string[] Items { get; set; } = new string[0];

        /// <summary>The items offered now, for the typed text.</summary>
        public string[] Suggestions => m_list.Items.Cast<string>().ToArray();

        public void Connect(TextBox textBox)
        {
            Disconnect();
            m_textBox = textBox;
            if (m_textBox == null)
                return;
            m_textBox.TextChanged += OnTextChanged;
            m_textBox.KeyDown += OnKeyDown;
            m_textBox.LostFocus += OnLostFocus;
        }

        private void Disconnect()
        {
            if (m_textBox == null)
                return;
            m_textBox.TextChanged -= OnTextChanged;
            m_textBox.KeyDown -= OnKeyDown;
            m_textBox.LostFocus -= OnLostFocus;
            m_textBox = null;
        }

        /// <summary>Start and length of the item the caret is in.</summary>
        private void CurrentItem(out int start, out int length)
        {
            string text = m_textBox.Text;
            int caret = Math.Min(m_textBox.SelectionStart, text.Length);
            start = caret == 0 ? 0 : text.LastIndexOf(Separator, caret - 1) + 1;
            int end = text.IndexOf(Separator, caret);
            length = (end < 0 ? text.Length : end) - start;
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (m_completing)
                return;
            CurrentItem(out int start, out int length);
            string typed = m_textBox.Text.Substring(start, length).Trim();
            string[] present = m_textBox.Text.Split(Separator).Select(item => item.Trim()).ToArray();
            string[] matches = typed.Length == 0 ? new string[0] : (Items ?? new string[0])
                .Where(item => item.StartsWith(typed, StringComparison.OrdinalIgnoreCase) && !present.Contains(item))
                .Distinct()
                .OrderBy(item => item, StringComparer.OrdinalIgnoreCase)
                .ToArray();
            m_list.BeginUpdate();
            m_list.Items.Clear();
            m_list.Items.AddRange(matches);
            m_list.EndUpdate();
            if (matches.Length == 0)
            {
                m_dropDown.Close();
                return;
            }
            m_list.SelectedIndex = 0;
            if (!m_textBox.IsHandleCreated || !m_textBox.Visible)
                return;
            int rows = Math.Min(matches.Length, 8);
            m_list.Size = new System.Drawing.Size(Math.Max(m_textBox.Width, 120), rows * m_list.ItemHeight + 4);
            m_dropDown.Items[0].Size = m_list.Size;
            if (!m_dropDown.Visible)
                m_dropDown.Show(m_textBox, 0, m_textBox.Height);
            m_textBox.Focus();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (m_list.Items.Count == 0)
                return;
            switch (e.KeyCode)
            {
                case Keys.Down:
                    m_list.SelectedIndex = Math.Min(m_list.SelectedIndex + 1, m_list.Items.Count - 1);
                    e.Handled = true;
                    break;
                case Keys.Up:
                    m_list.SelectedIndex = Math.Max(m_list.SelectedIndex - 1, 0);
                    e.Handled = true;
                    break;
                case Keys.Enter:
                case Keys.Tab:
                    Complete();
                    e.Handled = e.SuppressKeyPress = true;
                    break;
                case Keys.Escape:
                    m_list.Items.Clear();
                    m_dropDown.Close();
                    e.Handled = true;
                    break;
            }
        }

        private void OnLostFocus(object sender, EventArgs e)
        {
            if (!m_list.Focused)
                m_dropDown.Close();
        }

        /// <summary>Puts the chosen suggestion in place of the item being typed.</summary>
        public void Complete()
        {
            if (m_textBox == null || m_list.SelectedItem == null)
                return;
            string item = (string)m_list.SelectedItem;
            CurrentItem(out int start, out int length);
            string text = m_textBox.Text;
            string prefix = start > 0 ? " " : "";
            m_completing = true;
            try
            {
                m_textBox.Text = text.Substring(0, start) + prefix + item + text.Substring(start + length);
                m_textBox.SelectionStart = start + prefix.Length + item.Length;
            }
            finally
            {
                m_completing = false;
            }
            m_list.Items.Clear();
            m_dropDown.Close();
        }

        public void Dispose()
        {
            Disconnect();
            m_dropDown.Dispose();
        }
    }
}
