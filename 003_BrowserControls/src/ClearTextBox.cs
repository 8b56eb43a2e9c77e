using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Search text box that Escape empties, so a filter typed into it is cleared without selecting
    /// and deleting the text.
    /// </summary>
    public class ClearTextBox : TextBox
    {
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape && TextLength > 0)
            {
                Clear();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
