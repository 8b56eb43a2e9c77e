/*
 * Keeps sibling copies of target files during a configuration update. BackupFiles copies each file
 * to a sibling with the .OTABackup suffix, LoadBackup copies those back over the originals, and
 * DeleteBackup removes them. Each file is handled on its own: an IOException for one is logged and
 * the loop goes on.
 */
using System.Collections.Generic;
using System.IO;
using NLog;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class BackupManager : IBackupManager
    {
        private static readonly ILogger Log = LogManager.GetLogger("BackupManager");

        private const string _backupPostfix = ".OTABackup";

        public void LoadBackup(IEnumerable<string> targetFilePaths)
        {
            foreach (var targetFilePath in targetFilePaths)
            {
                // For example, C:\Agent\NLog.Service.config is restored from
                // C:\Agent\NLog.Service.config.OTABackup.
                var backupFilePath = targetFilePath + _backupPostfix;
                if (!File.Exists(backupFilePath))
                {
                    Log.Warn("tried to load backupfile " + backupFilePath + " but does not exist.");
                }
                // The copy is still attempted when the backup is missing; the resulting
                // FileNotFoundException is an IOException and is only logged.
                try
                {
                    File.Copy(backupFilePath, targetFilePath, true);
                }
                catch (IOException e)
                {
                    Log.Warn("Could not load backup file " + targetFilePath, e);
                }
            }
        }

        public void DeleteBackup(IEnumerable<string> targetFilePaths)
        {
            foreach (var targetFilePath in targetFilePaths)
            {
                var backupFilePath = targetFilePath + _backupPostfix;
                try
                {
                    // File.Delete does not throw for a missing file, so removing backups that were
                    // never created needs no existence check.
                    File.Delete(backupFilePath);
                }
                catch (IOException e)
                {
                    Log.Warn("Could not delete backup file " + targetFilePath, e);
                }
            }
        }

        public void BackupFiles(IEnumerable<string> targetFilePaths)
        {
            foreach (var targetFilePath in targetFilePaths)
            {
                var backupFilePath = targetFilePath + _backupPostfix;
                if (File.Exists(backupFilePath))
                {
                    Log.Warn("backupfile " + backupFilePath + " already exists replacing it.");
                }
                // Only IOException is caught; an access-denied error propagates to the caller
                // before the remaining files are backed up.
                try
                {
                    File.Copy(targetFilePath, backupFilePath, true);
                }
                catch (IOException e)
                {
                    Log.Warn("Could not load backup file " + targetFilePath, e);
                }
            }
        }
    }
}
