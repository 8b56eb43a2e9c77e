 using System.Windows.Controls;

namespace Zenlelio.PA.App.UI.Views.Features.Legal
{
    /// <summary>
    /// Interaction logic for LegalPermissionInitialRequestStateView.xaml
    /// </summary>
    public partial class LegalPermissionInitialRequestStateView : UserControl
    {
        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LegalPermissionInitialRequestStateView"/> class.
        /// </summary>
        public LegalPermissionInitialRequestStateView()
        {
            // InitializeComponent loads the markup for this consent step; the view holds no state,
            // so its DataContext drives what it shows.
            this.InitializeComponent();
        }

        #endregion
    }
}
