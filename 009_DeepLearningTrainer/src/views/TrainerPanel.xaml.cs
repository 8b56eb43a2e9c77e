/*
 * Code-behind for the trainer panel; it adds no behaviour beyond building its XAML element tree.
 */
namespace DeepLearningTrainer.views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using CommandManager = System.Windows.Input.CommandManager;

    using Microsoft.Win32;

    using Vision.Wpf.Controls;

    public partial class TrainerPanel : UserControl
    {
        public TrainerPanel()
        {
            this.InitializeComponent();
        }
    }
}
