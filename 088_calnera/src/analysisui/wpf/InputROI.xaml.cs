/*
 * A WPF user control whose code only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using calnera.analysis.core;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// Interaction logic for InputROI.xaml
    /// </summary>
    public partial class InputROI : UserControl
    {
        public InputROI()
        {
            InitializeComponent();
        }
    }
}
