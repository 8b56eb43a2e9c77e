/*
 * Code-behind for a user control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace calnera.analysisui.multiRunPanel;

public partial class MultiRunFieldItem : UserControl
{
    public MultiRunFieldItem()
    {
        InitializeComponent();
    }
}
