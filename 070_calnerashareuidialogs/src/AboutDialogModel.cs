/*
 * Supplies the data behind the About dialog. The constructor fills the product fields from the
 * base model and picks the key visual crop by product type. It then gathers license files from
 * every registered ILicenseFileProvider service, followed by the plugin handler's own files. Each
 * license file is wrapped in an item that reads its text lazily. Two commands switch the displayed
 * version string and save the selected license text to a .txt file chosen by the user.
 */
using calnera.browser.runtime;
using calnera.shareui.dialogs.controls;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;
using Microsoft.Win32;
using System.IO;

namespace calnera.shareui.dialogs
{
    class AboutDialogModel : AboutProductModel
    {
        #region Construction

        public AboutDialogModel()
        {
            var product = Browser.Product;
            Initialize(product);
            ApplicationLogo = "Splash.ApplicationLogoNoFrame";
            // VR products crop the key visual to a 1130×144 strip starting 592 pixels down. All
            // other products use a 1200×550 area starting at y 350.
            if(product.IsVR)
                KeyVisualClipBounds = new Int32Rect(0, 592, 1130, 144);
            else
                KeyVisualClipBounds = new Int32Rect(0, 350, 1200, 550);

            // Files from extension services come first and the plugin handler's files are appended
            // after them. The resulting order is the order shown in the dialog.
            this.LicenseFiles = ExtensionHelper.HostExtensionProvider.GetServices<ILicenseFileProvider>()
                .SelectMany(provider => provider.GetLicenseFiles())
                .Concat((Browser.PluginHandler as ILicenseFileProvider).GetLicenseFiles())
                .Select(file => new LicenseFileItem(file))
                .ToList();
            // On an empty list this stays null, which keeps SaveLicenseCommand disabled through
            // SaveLicense_CanExecute.
            this.SelectedLicenseFile = this.LicenseFiles.FirstOrDefault();

            this.SaveLicenseCommand = new RelayCommand(SaveLicense_Execute, SaveLicense_CanExecute);
            this.ToggleVersionCommand = new RelayCommand(ToggleVersion_Execute);
        }

        #endregion

        #region Helper Types

        /// <summary>
        /// Wraps one license file and defers reading it from disk until Content is first requested.
        /// </summary>
        public class LicenseFileItem
        {
            private readonly LicenseFile m_file;
            private string m_content;
            
            public LicenseFileItem(LicenseFile file)
            {
                m_file = file;
            }

            public string Name
            {
                get { return m_file.Name; }
            }

            public string Content
            {
                get
                {
                    // The text is read once and cached. A read failure caches an empty string, so
                    // the file is not retried and later saves write empty text.
                    if(m_content == null)
                    {
                        try
                        {
                            m_content = File.ReadAllText(m_file.Url);
                        }
                        catch
                        {
                            m_content = string.Empty;
                        }
                    }
                    return m_content;
                }
            }
        }
        #endregion

        #region Properties

        Int32Rect m_keyVisualClipBounds;
        public Int32Rect KeyVisualClipBounds
        {
            get { return m_keyVisualClipBounds; }
            private set { SetProperty(ref m_keyVisualClipBounds, value); }
        }

        public List<LicenseFileItem> LicenseFiles { get; }
        LicenseFileItem m_licenseFileItem;
        public LicenseFileItem SelectedLicenseFile
        {
            get { return m_licenseFileItem; }
            set { SetProperty(ref m_licenseFileItem, value); }
        }

        bool m_showVersionEx;
        public string Version
        {
            get
            {
                // m_showVersionEx starts false, so the long version shows until
                // ToggleVersionCommand runs.
                if (!m_showVersionEx)
                    return VersionLong;
                else
                    return VersionEx;
            }
        }

        #endregion

        #region Commands

        public ICommand ToggleVersionCommand { get; }

        void ToggleVersion_Execute(object commandParameter)
        {
            m_showVersionEx = !m_showVersionEx;
            // Version has no setter, so the change notification is raised here by hand to make
            // bindings re-read it.
            OnPropertyChanged("Version");
        }

        public ICommand SaveLicenseCommand { get; }

        private bool SaveLicense_CanExecute(object parameter)
        {
            return SelectedLicenseFile != null;
        }
        
        void SaveLicense_Execute(object parameter)
        {
            var selected = SelectedLicenseFile;
            // Execute can be called without a prior CanExecute check, so the null guard is
            // repeated here.
            if (selected == null)
                return;

            var saveFileDialog = new SaveFileDialog
            {
                FileName = selected.Name + " LegalNotes.txt",
                Filter = "TXT Files|*.txt|All files|*.*",
                OverwritePrompt = true,
                DefaultExt = "txt",
                Title = "Save Legal Notes"
            };

            // ShowDialog returns bool?; only an explicit true counts as confirmation.
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Reading Content here may trigger the lazy file read. Exceptions from writing
                    // are caught and the command ends silently.
                    System.IO.File.WriteAllText(saveFileDialog.FileName, selected.Content);
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
