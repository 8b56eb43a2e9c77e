 using System.Windows.Controls;

namespace Zenlelio.PA.App.UI.Views.Features.Notification.States
{
    /// <summary>
    /// Interaction logic for TeamViewerSessionRequest.xaml
    /// </summary>
    public partial class TeamViewerSessionRequest : UserControl
    {
        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TeamViewerSessionRequest"/> class.
        /// </summary>
        public TeamViewerSessionRequest()
        {
            // InitializeComponent loads the markup; the view has no logic of its own and relies on
            // its DataContext for content.
            this.InitializeComponent();
        }

        #endregion
    }
}
