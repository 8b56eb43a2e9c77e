/*
 * Shows the notifications of whatever element is bound to Source. Once the control has loaded, it
 * asks that source for a fresh popup model and makes it the data context of the outer border, so
 * the content is a snapshot taken at load time.
 */
using System.Windows;
using System.Windows.Controls;

namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Interaction logic for NotificationPopup.xaml
    /// </summary>
    public partial class NotificationPopup : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
                             DependencyProperty.Register(
                                 "Source",
                                 typeof(INotificationViewModelSource),
         typeof(NotificationPopup));

        public INotificationViewModelSource Source
        {
            get => (INotificationViewModelSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }


        public NotificationPopup()
        {
            InitializeComponent();

            Loaded += NotificationPopup_Loaded;
        }

        private void NotificationPopup_Loaded(object sender, RoutedEventArgs e)
        {
            var source = Source;
            // A Source that is still unset at load leaves the border without a model.
            if (source is not null)
            {
                overallBorder.DataContext = source.GetViewModel();
            }
        }
    }
}
