/*
 * Window that shows a caption for the chosen interaction mode and collects X, Y and Z deltas
 * through bindings on itself. Its confirm and cancel commands set DialogResult and close the
 * window. Neither the mode nor the deltas raise PropertyChanged when they change.
 */
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace calnera.browser.CameraPanel
{
    /// <summary>
    /// Interaction logic for RelativeInputDialog.xaml
    /// </summary>
    public partial class RelativeInputDialog : Window, INotifyPropertyChanged
    {
        public RelativeInputDialog(InteractionMode selectedInteraction)
        {
            // Bindings in the XAML resolve against this window, for example Caption, the deltas
            // and the two commands.
            DataContext = this;

            // The mode is set before the XAML is loaded; changing it later does not notify
            // Caption.
            SelectedInteractionMode = selectedInteraction;

            InitializeComponent();
        }

        /// <summary>
        /// INotifyPropertyChange
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Selected interaction property
        /// </summary>
        public InteractionMode SelectedInteractionMode { get; set; }

        /// <summary>
        /// Caption
        /// </summary>
        public string Caption
        {
            get
            {
                // The CameraOrientation, CameraPosition and ModelRotation modes get a caption; any
                // other mode returns an empty string.
                switch (SelectedInteractionMode)
                {
                    case InteractionMode.CameraOrientation:
                        return "Camera Orientation";
                    case InteractionMode.CameraPosition:
                        return "Camera Position";
                    case InteractionMode.ModelRotation:
                        return "Sample Rotation";
                }
                return "";
            }
        }

        /// <summary>
        /// DeltaX
        /// </summary>
        private double deltaX;
        /// <summary>
        /// Plain value holders for the bound delta fields; the setters raise no change
        /// notification.
        /// </summary>
        public double DeltaX
        {
            get
            {
                return deltaX;
            }
            set
            {
                deltaX = value;
            }
        }

        /// <summary>
        /// DeltaY
        /// </summary>
        private double deltaY;
        public double DeltaY
        {
            get
            {
                return deltaY;
            }
            set
            {
                deltaY = value;
            }
        }

        /// <summary>
        /// DeltaZ
        /// </summary>
        private double deltaZ;
        public double DeltaZ
        {
            get
            {
                return deltaZ;
            }
            set
            {
                deltaZ = value;
            }
        }

        /// <summary>
        /// Confirm
        /// </summary>
        private ICommand confirmation = null;
        public ICommand Confirmation
        {
            get
            {
                // Each command is created on first access and the same instance is returned
                // afterwards.
                confirmation = confirmation ?? new RelayCommand(param => {
                    // DialogResult true reports confirmation to the code that opened the dialog
                    // before the window closes.
                    DialogResult = true;
                    Dispatcher.Invoke(() => Close());
                });
                return confirmation;
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        private ICommand cancellation = null;
        public ICommand Cancellation
        {
            get
            {
                cancellation = cancellation ?? new RelayCommand(param => {
                    // DialogResult false reports cancellation; here Close runs directly rather
                    // than through the Dispatcher.
                    DialogResult = false;
                    Close();
                });
                return cancellation;
            }
        }

        /// <summary>
        /// OnNotifyPropertyChanged
        /// </summary>
        private void OnNotifyPropertyChanged([CallerMemberName] string property = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
