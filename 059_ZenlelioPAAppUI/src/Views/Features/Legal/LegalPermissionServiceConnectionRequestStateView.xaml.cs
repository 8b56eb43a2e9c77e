 using System.Windows.Controls;

namespace Zenlelio.PA.App.UI.Views.Features.Legal
{
    /// <summary>
    /// Interaction logic for LegalPermissionServiceConnectionRequestStateView.xaml
    /// </summary>
    public partial class LegalPermissionServiceConnectionRequestStateView : UserControl
    {
        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LegalPermissionServiceConnectionRequestStateView"/> class.
        /// </summary>
        public LegalPermissionServiceConnectionRequestStateView()
        {
            // InitializeComponent loads the markup for this consent step; the view holds no state
            // and is driven entirely by its DataContext.
            this.InitializeComponent();
        }

        #endregion
    }
}
