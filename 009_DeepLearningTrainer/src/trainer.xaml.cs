/*
 * Code-behind for the Trainer control; it only builds its XAML element tree.
 */
namespace DeepLearningTrainer
{
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Win32;

    public partial class Trainer : UserControl
    {
        public Trainer()
        {
            this.InitializeComponent();
        }
    }
}
