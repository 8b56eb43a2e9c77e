/*
 * Code-behind for the SliderValueBox user control, whose content is built from its XAML by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Interaktionslogik für SliderValueBox.xaml
    /// </summary>
    public partial class SliderValueBox : UserControl
    {
        public SliderValueBox()
        {
            InitializeComponent();
        }
    }
}
