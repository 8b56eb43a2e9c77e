/*
 * Copies extracted configuration files onto their mapped targets with all-or-nothing recovery.
 * Every target is backed up first; a failure restores all backups and rethrows, and the backups
 * are deleted in both cases. Targets whose path contains settings.json get the incoming file
 * merged with local values before the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Zenlelio.PA.TWX.Shared;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class OTACInstaller : IOTACInstaller
    {
        private static readonly ILogger Log = LogManager.GetLogger("OTACInstaller");
        private readonly IOTACFileMap _fileMap;
        private readonly IBackupManager _backupManager;
        private readonly IAppSettingsIO _settingsIO;

        public OTACInstaller(IOTACFileMap fileMap, IBackupManager backupManager, IAppSettingsIO settingsIO)
        {
            _settingsIO = settingsIO;
            _fileMap = fileMap;
            _backupManager = backupManager;
        }

        public void InstallConfigUpdate(List<string> sourceFiles)
        {
            // Deferred query: BackupFiles, LoadBackup and DeleteBackup each enumerate it again,
            // asking the file map anew each time.
            var filesToBackup = sourceFiles.Select(file => _fileMap.GetTargetsForFile(file)).SelectMany((x) => x); 

            _backupManager.BackupFiles(filesToBackup);
            try
            {
                InstallFiles(sourceFiles);
            }
            catch (Exception e)
            {
                Log.Warn("Installation of config update failed loading backup", e);
                // The catch runs before finally, so files are restored from the backups before
                // DeleteBackup removes them.
                _backupManager.LoadBackup(filesToBackup);
                throw;
            }
            finally
            {
                _backupManager.DeleteBackup(filesToBackup);
            }
        }

        private void InstallFiles(List<string> sourceFiles)
        {
            foreach (var file in sourceFiles)
            {
                IEnumerable<string> targetFilePaths = _fileMap.GetTargetsForFile(file);
                foreach (var targetFilePath in targetFilePaths)
                {
                    if (targetFilePath.Contains("settings.json"))
                    {
                        Log.Debug("replacing system specific settings for file: " + file);
                        // The merge rewrites the incoming source file, which is then copied over
                        // the target in the next step.
                        ReplaceSystemSpecificSettings(file, targetFilePath);
                    }

                    try
                    {
                        Log.Debug("replacing file " + targetFilePath + " with file: " + file);
                        System.IO.File.Copy(file, targetFilePath, true);
                    }
                    catch (System.IO.IOException e)
                    {
                        Log.Warn("could not install file " + file + " to " + targetFilePath, e);
                        // Only IOException is wrapped; any other exception from the copy reaches
                        // InstallConfigUpdate unwrapped and still triggers the restore.
                        throw new OTACInstallException(("could not install file " + file + " to " + targetFilePath), e);
                    }
                }
            }
        }

        private void ReplaceSystemSpecificSettings(string source, string target)
        {
            var currentSettings = _settingsIO.ReadSettingsFile(target);
            var newSettings = _settingsIO.ReadSettingsFile(source);
            // Type and Proxy are kept from the installed file; every other setting comes from the
            // package.
            newSettings.Type = currentSettings.Type;
            newSettings.Proxy = currentSettings.Proxy;
            _settingsIO.WriteSettingsFile(newSettings, source);
        }
    }
}
