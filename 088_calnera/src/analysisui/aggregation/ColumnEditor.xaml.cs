/*
 * Code-behind for the column editor control; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// Interaction logic for ColumnEditor.xaml
    /// </summary>
    public partial class ColumnEditor : UserControl
    {
        public ColumnEditor()
        {
            InitializeComponent();
        }
    }
}
