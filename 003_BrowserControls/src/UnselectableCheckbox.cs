using System.Drawing;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// A check box that cannot receive focus by selection.
    /// </summary>
    internal class UnselectableCheckbox : CheckBox
    {
        public UnselectableCheckbox()
        {
            // Turning off Selectable keeps the box from taking focus away from the toolbar when
            // clicked or tabbed to.
            SetStyle(ControlStyles.Selectable, false);
            AutoSize = true;
            BackColor = Color.Transparent;
        }
    }
}
