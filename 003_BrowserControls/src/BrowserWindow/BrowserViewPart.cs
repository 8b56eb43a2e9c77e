/*
 * User control that only builds its designer layout: header, tool strip and filling panel.
 */
using System.Windows.Forms;

namespace BrowserControls.BrowserWindow
{
    public partial class BrowserViewPart : UserControl
    {
        public BrowserViewPart()
        {
            InitializeComponent();
        }
    }
}
