/*
 * Holds two Cellpose model directory paths as synced preferences. Changing either path raises
 * PropertyChanged, and RequestSync raises SyncRequested.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace calnera.analysis.preferences
{
    public class CellposePreferences : ISyncedPreferences, INotifyPropertyChanged
    {
        private string m_modelDir;
        private string m_defaultModelDir;

        public static CellposePreferences Get()
        {
            // Returns the instance held by the shared preferences service rather than creating a
            // new one.
            return AnalysisCore.Preferences.GetPreferences<CellposePreferences>();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is given; the setters below
        /// pass nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event EventHandler SyncRequested;

        /// <summary>
        /// Only raises the event; any actual syncing is done by its subscribers.
        /// </summary>
        public void RequestSync()
        {
            SyncRequested?.Invoke(this, EventArgs.Empty);
        }

        public string CellposeModelDirectoryPath {
            get => m_modelDir;
            set {
                // String comparison is by value, so assigning an equal path, or null over null,
                // raises no event.
                if (m_modelDir != value) {
                    m_modelDir = value;
                    this.OnPropertyChanged(nameof(CellposeModelDirectoryPath));
                }
            }
        }
        public string DefaultCellposeModelDirectoryPath {
            get => m_defaultModelDir;
            set {
                if (m_defaultModelDir != value) {
                    m_defaultModelDir = value;
                    this.OnPropertyChanged(nameof(DefaultCellposeModelDirectoryPath));
                }
            }
        }
    }
}
