using System.Windows.Forms;

namespace calnera.browser.ui
{
    /// <summary>A window of the program.</summary>
    public partial interface IBrowserWindow
    {
        Form GetForm();
    }
}
