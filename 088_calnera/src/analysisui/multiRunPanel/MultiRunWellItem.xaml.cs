using System.Windows.Controls;

namespace calnera.analysisui.multiRunPanel;

public partial class MultiRunWellItem : UserControl
{
    /// <summary>
    /// Code-behind for a user control whose constructor only loads its XAML.
    /// </summary>
    public MultiRunWellItem()
    {
        InitializeComponent();
    }
}
