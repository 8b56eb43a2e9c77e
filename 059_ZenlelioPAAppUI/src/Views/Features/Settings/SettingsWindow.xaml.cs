 using System.Windows;

namespace Zenlelio.PA.App.UI.Views.Features.Settings
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsWindow"/> class.
        /// </summary>
        public SettingsWindow()
        {
            // InitializeComponent creates the named parts ProgressNode, ErrorNode and
            // GridBackground; those fields stay null until it runs.
            this.InitializeComponent();
        }

        #endregion
    }
}
