/*
 * Constructor-only code-behind that loads the paired XAML; the base class is fully qualified
 * because System.Windows.Forms is imported, where a bare UserControl would be ambiguous.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using System.Windows.Forms;


namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interaction logic for FilePropertyControl.xaml
    /// </summary>
    public partial class FilePropertyControl : System.Windows.Controls.UserControl
    {
        public FilePropertyControl()
        {
            InitializeComponent();
        }
    }
}
