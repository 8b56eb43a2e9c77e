using System.Collections.Generic;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Defines the contract for a backup manager.
    /// </summary>
    public interface IBackupManager
    {
        /// <summary>
        /// Loads a backup.
        /// </summary>
        void LoadBackup(IEnumerable<string> targetFilePaths);

        /// <summary>
        /// Deletes a backup.
        /// </summary>
        void DeleteBackup(IEnumerable<string> targetFilePaths);

        /// <summary>
        /// Makes a backup of the files defined in the File Map.
        /// </summary>
        void BackupFiles(IEnumerable<string> targetFilePaths);
    }
}
