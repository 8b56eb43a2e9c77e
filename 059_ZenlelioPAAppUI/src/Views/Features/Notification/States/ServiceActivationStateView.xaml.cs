 using System.Windows.Controls;

namespace Zenlelio.PA.App.UI.Views.Features.Notification.States
{
    /// <summary>
    /// Interaction logic for ServiceActivationStateView.xaml
    /// </summary>
    public partial class ServiceActivationStateView : UserControl
    {
        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceActivationStateView"/> class.
        /// </summary>
        public ServiceActivationStateView()
        {
            // InitializeComponent loads the markup; this view adds no behaviour, so everything it
            // shows is bound from its DataContext.
            this.InitializeComponent();
        }

        #endregion
    }
}
