using System.Windows.Forms;

namespace calnera.browser.ui
{
    /// <summary>A window of the program.</summary>
    public interface IBrowserWindow
    {
        Form GetForm();
    }
}
