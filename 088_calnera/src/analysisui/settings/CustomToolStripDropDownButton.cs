using System.Windows.Forms;

namespace calnera.analysisui.settings
{
    /// <summary>
    /// The drop-down button the input and option item controls show to choose an input; their
    /// designers create it and use it as a plain tool strip drop-down button.
    /// </summary>
    public class CustomToolStripDropDownButton : ToolStripDropDownButton
    {
    }
}
