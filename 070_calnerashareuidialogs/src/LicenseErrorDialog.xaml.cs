/*
 * Holds the WPF license error dialog and its view model. On construction the model resolves the
 * active license id into a display item. It tries the loaded license list first, then the last
 * used license, then a placeholder for unknown licenses. LicenseCallback sets ErrorMessage before
 * showing the dialog. The close button ends the dialog with DialogResult true.
 */
using System.Windows;
using Vision.Wpf.Controls;
using BrowserControls;

namespace calnera.shareui.dialogs
{
    /// <summary>
    /// Interaction logic for LicenseErrorDialog.xaml
    /// </summary>
    public partial class LicenseErrorDialog : Window
    {
        public LicenseErrorDialog()
        {
            InitializeComponent();
        }

        public bool UseWelcomeUI { get; set; }

        /// <summary>
        /// Returns null unless DataContext holds a LicenseErrorModel. LicenseCallback.ShowHaspError
        /// dereferences this right after construction.
        /// </summary>
        internal LicenseErrorModel Model => DataContext as LicenseErrorModel;

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // A true result here makes ShowHaspError, and so OnRetry, return true.
            DialogResult = true;
            Close();
        }
    }


    [System.Reflection.Obfuscation]
    class LicenseErrorModel : PropertyChangedModel
    {

        public LicenseErrorModel()
        {
            Initialize();

            ManageLicenseCommand = RelayCommand.Create(ManageLicense_Execute);
        }

        private void Initialize()
        {
            // A null or empty id skips the lookup and leaves ActiveLicense null.
            m_activeLicenseId = imagecore.license.LicenseHelper.GetLicenseId();

            if(!string.IsNullOrEmpty(m_activeLicenseId))
            {
                var licenses = LicenseSelectionModelFactory.LoadNoThrow();
                m_activeLicense = licenses.FirstOrDefault(x => x.Id == m_activeLicenseId);

                if(m_activeLicense == null)
                {
                    LicenseSelectionModelFactory.GetLastUsedLicenseInfo(out _, out _, out var lastLicense);
                    // Used only when the last used license has exactly the active id, so a
                    // different stored license is never shown.
                    if (lastLicense != null && lastLicense.Id == m_activeLicenseId)
                        m_activeLicense = lastLicense;
                }

                if (m_activeLicense == null)
                {
                    // The final fallback always gives a non-empty id a display item, even one
                    // missing from both sources.
                    m_activeLicense = new UnknownLicenseViewItem(m_activeLicenseId);
                }
            }
        }

        string m_activeLicenseId;
        LicenseViewItem m_activeLicense;
        public LicenseViewItem ActiveLicense => m_activeLicense;

        string m_mainInstruction = "License verification failed";
        public string MainInstruction
        {
            get { return m_mainInstruction; }
            set
            {
                // Change notification is raised only for a different value; assigning the same
                // string is a no-op.
                if(m_mainInstruction != value )
                {
                    m_mainInstruction = value;
                    OnPropertyChanged(nameof(MainInstruction));
                }
            }
        }
        string m_errorMessage;
        public string ErrorMessage
        {
            get { return m_errorMessage; }
            set
            {
                if(m_errorMessage != value)
                {
                    m_errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
        }

        public IRelayCommand ManageLicenseCommand { get; }

        private void ManageLicense_Execute()
        {
            LicenseToolAdapter.OpenLicenseTool();
        }
    }
}
