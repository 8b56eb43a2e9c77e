namespace DeepLearningTrainer
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PreviewControl.xaml
    /// </summary>
    public partial class PreviewControl : UserControl
    {
        public PreviewControl()
        {
            // Loads the XAML-declared preview section; until this runs, the PreviewSection field
            // is null.
            this.InitializeComponent();
        }
    }
}
