 using System.Windows.Controls;

namespace Zenlelio.PA.App.UI.Views.Features.Settings
{
    /// <summary>
    /// Interaction logic for NetworkSettingsView.xaml
    /// </summary>
    public partial class NetworkSettingsView : UserControl
    {
        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSettingsView"/> class.
        /// </summary>
        public NetworkSettingsView()
        {
            // InitializeComponent creates the named ProxyPassword box; it must run before any code
            // touches that field, which is null until then.
            this.InitializeComponent();
        }

        #endregion
    }
}
