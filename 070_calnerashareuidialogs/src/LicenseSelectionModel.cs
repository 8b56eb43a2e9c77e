/*
 * Backs the license selection dialog. On construction it loads the licenses found by
 * LicenseSelectionModelFactory, marks the one recorded as last used, sorts them and sets the
 * heading texts to match the result. The view binds to Items, SelectedItem and the four commands.
 * Choosing a license tells the license helper to use it, except in switch mode, and stores the
 * choice through the factory before invoking LicenseSelectedAction. IsUserActionRequired can be
 * called after construction to apply a license without showing the dialog. Retry reloads the list
 * but leaves the current selection and the remember flag as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.shareui.dialogs
{
    /// <summary>
    /// Model for the License Selection Dialog
    /// </summary>
    [System.Reflection.Obfuscation]
    public class LicenseSelectionModel : PropertyChangedModel
    {
        private string m_mainInstruction = "Pick a license";
        private string m_activateLicenseText = "Activate or update";

        private List<LicenseViewItem> m_items;
        private LicenseViewItem m_selectedItem;

        /// <summary>
        /// Id of the license recorded as last used, or, in switch mode, of the license currently in
        /// use; item ids are compared against it to mark the last used entry and to compute
        /// RestartRequired.
        /// </summary>
        private string m_lastUsedId;
        /// <summary>
        /// Lock flag read from the stored record; it is null when nothing could be read, and every
        /// test treats null as not locked.
        /// </summary>
        private bool? m_lockedToLicense;

        private readonly LicenseSelectionMode m_mode;
        private bool m_showUsbMessage;
        private bool m_restartRequired;

        public LicenseSelectionModel() : this(LicenseSelectionMode.NormalStart)
        {
        }

        public LicenseSelectionModel(LicenseSelectionMode mode)
        {
            m_mode = mode;
            // The select command is enabled only while a usable item is selected.
            SelectLicenseCommand = new RelayCommand(SelectLicense_Execute, SelectLicense_CanExecute);
            RetryCommand = new RelayCommand(LoadLicenseInfo_Execute);
            ManageLicenseCommand = new RelayCommand(ManageLicense_Execute);
            OpenLicensePage = new RelayCommand(OpenLicensePage_Execute);
            // Items is filled here, so it is non-null for every later call such as
            // IsUserActionRequired.
            Initialize(true);
        }

        public string MainInstruction
        {
            get { return m_mainInstruction; }
            set
            {
                if (m_mainInstruction != value)
                {
                    m_mainInstruction = value;
                    OnPropertyChanged(nameof(MainInstruction));
                }
            }
        }

        public string ActivateLicenseText
        {
            get { return m_activateLicenseText; }
            set
            {
                if (m_activateLicenseText != value)
                {
                    m_activateLicenseText = value;
                    OnPropertyChanged(nameof(ActivateLicenseText));
                }
            }
        }

        public bool ShowUsbMessage
        {
            get { return m_showUsbMessage; }
            set
            {
                if (m_showUsbMessage != value)
                {
                    m_showUsbMessage = value;
                    OnPropertyChanged(nameof(ShowUsbMessage));
                }
            }
        }

        public List<LicenseViewItem> Items
        {
            get => m_items;
            private set
            {
                m_items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public LicenseViewItem SelectedItem
        {
            get => m_selectedItem; set
            {
                m_selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
                // Any selection whose id differs from the last used id flags a restart. With last
                // used "A", choosing "B" sets true and choosing "A" again sets false. Clearing the
                // selection sets true unless no last used id is known.
                RestartRequired = value?.Id != m_lastUsedId;
            }
        }

        /// <summary>
        /// Plain auto-property without change notification; it is passed as the lock flag when a
        /// selection is stored.
        /// </summary>
        public bool RememberSelection { get; set; }

        public bool RestartRequired
        {
            get => m_restartRequired; set
            {
                if (m_restartRequired != value)
                {
                    m_restartRequired = value;
                    OnPropertyChanged(nameof(RestartRequired));
                }
            }
        }

        /// <summary>
        /// The loaded item whose id matches the last used id, or null when that license is no
        /// longer found.
        /// </summary>
        public LicenseViewItem? LastUsedLicense { get; private set; }

        public ICommand ManageLicenseCommand { get; }
        public ICommand RetryCommand { get; }
        public ICommand SelectLicenseCommand { get; }
        public ICommand OpenLicensePage { get; }
        public Action? LicenseSelectedAction { get; set; }

        /// <summary>
        /// Restores last used license, if prefered
        /// </summary>
        /// <returns>True, if the user has to select a license</returns>
        public bool IsUserActionRequired()
        {
            // On first start with exactly one usable license, that license is used and stored
            // unlocked, so the dialog is skipped.
            if (m_mode == LicenseSelectionMode.FirstStart
                && Items.Count == 1
                && Items[0].IsUsbale)
            {
                imagecore.license.LicenseHelper.UseLicenseId(Items[0].Id);
                LicenseSelectionModelFactory.SetLastUsedLicenseInfo(Items[0], false);
                return false;
            }

            // When locked, only the stored license is considered; if it is missing or not usable,
            // the user must choose.
            if (m_lockedToLicense == true)
            {
                if (LastUsedLicense?.IsUsbale == true)
                {
                    imagecore.license.LicenseHelper.UseLicenseId(LastUsedLicense.Id);
                    return false;
                }
            }
            else
            {
                // When unlocked, the dialog is skipped only if the single available license is the
                // one used last time and is usable.
                if (Items.Count == 1
                    && Items[0].Id == m_lastUsedId
                    && Items[0].IsUsbale)
                {
                    imagecore.license.LicenseHelper.UseLicenseId(Items[0].Id);
                    return false;
                }
            }
            return true;
        }

        private void SelectLicense_Execute(object? parameter)
        {
            if (SelectedItem != null)
            {
                // In switch mode the choice is only recorded and is not applied to the license
                // helper.
                if (m_mode != LicenseSelectionMode.SwitchLicense)
                {
                    imagecore.license.LicenseHelper.UseLicenseId(SelectedItem.Id);
                }
                LicenseSelectionModelFactory.SetLastUsedLicenseInfo(SelectedItem, RememberSelection);
                LicenseSelectedAction?.Invoke();
            }
        }

        private bool SelectLicense_CanExecute(object? parameter)
        {
            return SelectedItem != null
                && SelectedItem.IsUsbale;
        }

        private void LoadLicenseInfo_Execute(object? parameter)
        {
            Initialize(false);
        }

        private void ManageLicense_Execute(object? parameter)
        {
            // On first start the tool is opened with the online activation argument.
            if (m_mode == LicenseSelectionMode.FirstStart)
            {
                LicenseToolAdapter.OpenLicenseTool(null, LicenseToolAdapter.ShowOnlineActivation);
            }
            else
            {
                LicenseToolAdapter.OpenLicenseTool(null);
            }
        }

        private void OpenLicensePage_Execute(object? parameter)
        {
            // Shell execution lets the system's default handler open the page.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo("http://www.vendor.example/pro#talk")
                {
                    UseShellExecute = true
                });
        }

        private void Initialize(bool firstInit)
        {
            List<LicenseViewItem> licenses;
            try
            {
                // Any failure while loading leaves an empty list, which takes the no-license
                // branch below.
                licenses = LicenseSelectionModelFactory.LoadNoThrow();
            }
            catch
            {
                licenses = new List<LicenseViewItem>();
            }

            LicenseSelectionModelFactory.GetLastUsedLicenseInfo(out m_lastUsedId, out m_lockedToLicense, out var viewItem);
            if (m_mode == LicenseSelectionMode.SwitchLicense)
            {
                // In switch mode the license currently in use replaces the stored id, both for
                // marking the last used item and for RestartRequired.
                m_lastUsedId = imagecore.license.LicenseHelper.GetLicenseId();
            }

            LastUsedLicense = licenses.FirstOrDefault(x => x.Id == m_lastUsedId);
            if (LastUsedLicense != null)
            {
                // The flag is set before sorting so that this item moves to the top.
                LastUsedLicense.IsLastUsed = true;
            }


            // Sort keys in order: last used first, then usable, then local, then not expired, and
            // finally by id. For example, a usable remote license sorts before an unusable local
            // one.
            Items = licenses.OrderBy(x => x.IsLastUsed ? 0 : 1).ThenBy(x => x.IsUsbale ? 0 : 1).ThenBy(x => x.IsLocal ? 0 : 1).ThenBy(x => x.IsExpired ? 1 : 0).ThenBy(x => x.Id).ToList();

            // With no licenses the texts prompt activation and the USB message is shown; an
            // expired last used license gets its own heading.
            if (Items.Count == 0)
            {
                MainInstruction = m_mode == LicenseSelectionMode.FirstStart ? "Activate your license" : "No license found";
                ActivateLicenseText = "Activate";
                ShowUsbMessage = true;
            }
            else if (LastUsedLicense != null && LastUsedLicense.IsExpired)
            {
                MainInstruction = "Your license is expired";
                ActivateLicenseText = "Activate or update";
                ShowUsbMessage = false;
            }
            else
            {
                MainInstruction = "Pick a license";
                ActivateLicenseText = "Activate or update";
                ShowUsbMessage = false;
            }

            // Selection and the remember flag are set only on the first load, so Retry keeps what
            // the user already chose. An unusable last used license is not preselected.
            if (firstInit)
            {
                if (LastUsedLicense != null && LastUsedLicense.IsUsbale)
                {
                    SelectedItem = LastUsedLicense;
                }
                // Remember is prechecked only when the stored record was locked.
                RememberSelection = m_lockedToLicense == true;
            }
        }
    }
}
