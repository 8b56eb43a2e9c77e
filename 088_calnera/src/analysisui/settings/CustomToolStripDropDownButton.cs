using System.Windows.Forms;

namespace calnera.analysisui.settings
{
    /// <summary>
    /// Drop-down button of the input and option selectors. Clicking a menu item that checks on
    /// click leaves the drop-down open, so several entries can be checked in one go; any other
    /// item closes it as usual.
    /// </summary>
    public class CustomToolStripDropDownButton : ToolStripDropDownButton
    {
        private bool m_keepOpen;

        public CustomToolStripDropDownButton()
        {
            DropDown.ItemClicked += (sender, e) => m_keepOpen = e.ClickedItem is ToolStripMenuItem item && item.CheckOnClick;
            DropDown.Closing += (sender, e) =>
            {
                if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked && m_keepOpen)
                    e.Cancel = true;
                m_keepOpen = false;
            };
        }
    }
}
