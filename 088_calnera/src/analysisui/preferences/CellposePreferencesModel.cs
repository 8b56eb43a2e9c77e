/*
 * A bindable model for the Cellpose model folder. The constructor wires three commands and loads
 * the stored folder. Each change to CellposeModelFolder trims the value, validates it against the
 * file system through the DataErrorInfoModel error store, marks the model dirty and recomputes
 * CanResetValues. SaveSettings writes the folder back only when dirty. The recent folders list
 * comes from the location service under a fixed identifier, and the loaded folder is registered
 * there first.
 */
using calnera.analysis.preferences;
using calnera.analysisui.Resources;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Vision.Wpf.Controls;

namespace calnera.analysisui.preferences
{
    internal class CellposePreferencesModel : DataErrorInfoModel, IDisposable
    {
        private string m_cellposeModelFolder;
        private List<string> m_recentModelFolders;
        /// <summary>
        /// True when the current folder differs from the default path, which enables resetting.
        /// </summary>
        private bool m_canResetValues;
        private bool m_dirty;

        public IRelayCommand SelectCellposeModelFolderCommand { get; private set; }
        public IRelayCommand ResetValuesCommand { get; private set; }
        public IRelayCommand OpenCellposeToolKBCommand { get; private set; }


        private readonly string RecentModelFoldersPathIdentifier = "calnera.analysis.cellpose";
        /// <summary>
        /// Field initializers run before the constructor body, so LoadSettings in the constructor
        /// can already use this object.
        /// </summary>
        private CellposePreferences cellposePreferences = CellposePreferences.Get();

        public CellposePreferencesModel()
        {
            SelectCellposeModelFolderCommand = RelayCommand.Create(SelectCellposeModelFolder);
            ResetValuesCommand = RelayCommand.Create(ResetValues);
            OpenCellposeToolKBCommand = RelayCommand.Create(OpenCellposeToolKB);

            // Runs after the commands are created and fills the folder, the recent list and the
            // flags.
            LoadSettings();
        }

        public string CellposeModelFolder
        {
            get { return m_cellposeModelFolder; }
            set
            {
                // Trimming means "  C:\m " and "C:\m" count as equal, so re-entering the same path
                // with spaces changes nothing. A null value stays null.
                string otherFolder = value?.Trim();
                if (m_cellposeModelFolder == otherFolder)
                    return;

                m_cellposeModelFolder = otherFolder;
                OnPropertyChanged(nameof(CellposeModelFolder));

                // Validation runs before OnSettingsChanged, so an invalid folder still marks the
                // model dirty.
                ValidateCellposeModelFolder();
                OnSettingsChanged();
            }
        }

        public List<string> RecentModelFolders
        {
            get { return m_recentModelFolders; }
            private set
            {
                m_recentModelFolders = value;
                OnPropertyChanged(nameof(RecentModelFolders));
            }
        }

        public bool CanResetValues
        {
            get { return m_canResetValues; }
            set
            {
                if (m_canResetValues != value)
                {
                    m_canResetValues = value;
                    OnPropertyChanged(nameof(CanResetValues));
                }
            }
        }

        public bool IsDirty
        {
            get { return m_dirty; }
            set
            {
                if (m_dirty != value)
                {
                    m_dirty = value;
                    OnPropertyChanged(nameof(IsDirty));
                }
            }
        }

        public bool IsValid
        {
            // Derived from the error store that ValidateCellposeModelFolder fills.
            get { return !HasErrors; }
        }

        public void Dispose()
        {
        }

        internal void LoadSettings()
        {
            // Assigning through the setter validates the folder but also marks the model dirty.
            // The IsDirty reset below must come after it.
            CellposeModelFolder = cellposePreferences.CellposeModelDirectoryPath;

            // Registers the loaded folder before the list is read, so it appears among the recent
            // folders.
            Browser.LocationService.SetKnownPath(RecentModelFoldersPathIdentifier, CellposeModelFolder);

            UpdateRecentModelFolders();

            IsDirty = false;
            CanResetValues = !VerifyEqualsToDefaults();
        }

        internal void SaveSettings()
        {
            // Nothing has changed since load or the last save, so nothing is written.
            if (!IsDirty)
                return;

            cellposePreferences.CellposeModelDirectoryPath = CellposeModelFolder;

            IsDirty = false;
        }

        private void OnSettingsChanged()
        {
            IsDirty = true;
            CanResetValues = !VerifyEqualsToDefaults();
        }

        private void SelectCellposeModelFolder()
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = CellposeModelFolder;
            // The folder changes only on OK. The chosen path then goes through the setter for
            // trimming and validation.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                CellposeModelFolder = folderBrowserDialog.SelectedPath;
            }
        }

        private void UpdateRecentModelFolders()
        {
            List<string> recentFolders = new List<string>();

            string[] knownPaths = Browser.LocationService.GetAllKnownPath(RecentModelFoldersPathIdentifier);

            // A null or empty result leaves the list empty, so RecentModelFolders is never null
            // after this runs.
            if (knownPaths != null && knownPaths.Any())
            {
                recentFolders.AddRange(knownPaths);
            }

            // A new list instance is assigned each time, and the setter raises PropertyChanged for
            // it.
            RecentModelFolders = recentFolders;
        }

        private bool ValidateCellposeModelFolder()
        {
            // Check null or empty string
            if (string.IsNullOrEmpty(CellposeModelFolder))
            {
                // The error is keyed by the property name, so it attaches to CellposeModelFolder.
                // Later checks are skipped.
                SetError(nameof(CellposeModelFolder), ResourceStrings.CellposePreferences_EmptyFolder_Error);
                return false;
            }

            // Check if the path exists in the system
            if (!Directory.Exists(CellposeModelFolder))
            {
                SetError(nameof(CellposeModelFolder), ResourceStrings.CellposePreferences_NonExistingFolder_Error);
                return false;
            }

            // Reached only when the folder is non-empty and exists, and it removes any earlier
            // error.
            ClearErrors(nameof(CellposeModelFolder));
            return true;
        }

        private void ResetValues()
        {
            // The reset goes through the setter, so it validates, marks the model dirty and takes
            // effect only on the next SaveSettings.
            CellposeModelFolder = cellposePreferences.DefaultCellposeModelDirectoryPath;
            CanResetValues = false;
        }

        private bool VerifyEqualsToDefaults()
        {
            return CellposeModelFolder.Equals(cellposePreferences.DefaultCellposeModelDirectoryPath);
        }

        private void OpenCellposeToolKB()
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo
                {
                    FileName = ResourceStrings.CellposePreferences_ToolLink,
                    UseShellExecute = true
                });
            }
            catch (Exception e)
            {
                // A failed launch is logged instead of being raised to the command caller.
                LogManager.GetLogger(typeof(CellposePreferences)).LogError(e, "Error opening Cellpose tool KB");
            }

        }
    }
}
