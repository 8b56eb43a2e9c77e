 using System.Windows.Controls;

namespace Zenlelio.PA.App.UI.Views.Features.Notification.States
{
    /// <summary>
    /// Interaction logic for TextWithIconAndControls.xaml
    /// </summary>
    public partial class TextWithIconAndControls : UserControl
    {
        #region Construcors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextWithIconAndControls"/> class.
        /// </summary>
        public TextWithIconAndControls()
        {
            // InitializeComponent loads the markup; any text, icon or controls are supplied by
            // binding, not by this class.
            this.InitializeComponent();
        }

        #endregion
    }
}
