using System.Windows.Controls;

namespace Zenlelio.PA.App.UI.Views.Features.Settings
{
    /// <summary>
    /// Interaction logic for CustomerInformationView.xaml
    /// </summary>
    public partial class CustomerInformationView : UserControl
    {
        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerInformationView"/> class.
        /// </summary>
        public CustomerInformationView()
        {
            // InitializeComponent loads the markup for this control; the view carries no logic of
            // its own, so any data comes from its DataContext.
            this.InitializeComponent();
        }

        #endregion
    }
}
