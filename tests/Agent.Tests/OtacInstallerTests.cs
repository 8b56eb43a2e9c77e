using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.PA.App.Service.Modules.Updater;
using Zenlelio.PA.TWX.Shared;
using Xunit;

namespace Agent.Tests
{
    public class OtacInstallerTests
    {
        private sealed class Backups : IBackupManager
        {
            public List<string> Calls = new List<string>();
            public void BackupFiles(IEnumerable<string> targetFilePaths) => Calls.Add("backup");
            public void LoadBackup(IEnumerable<string> targetFilePaths) => Calls.Add("restore");
            public void DeleteBackup(IEnumerable<string> targetFilePaths) => Calls.Add("delete");
        }

        private sealed class FileMap : IOTACFileMap
        {
            public string Target;
            public IEnumerable<string> GetTargetsForFile(string file) => new[] { Target };
        }

        // A config update whose settings cannot be merged is rolled back before the backup goes.
        [Fact]
        public void FailedSettingsMergeRestoresTheBackup()
        {
            var folder = Path.Combine(Path.GetTempPath(), "otac-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var source = Path.Combine(folder, "update.json");
                var target = Path.Combine(folder, "settings.json");
                File.WriteAllText(source, "{ \"Settings\": { \"Type\": \"EM\" } }");
                File.WriteAllText(target, "not json");
                var backups = new Backups();
                var installer = new OTACInstaller(new FileMap { Target = target }, backups, new AppSettingsIO());

                Assert.ThrowsAny<Exception>(() => installer.InstallConfigUpdate(new List<string> { source }));

                Assert.Equal(new[] { "backup", "restore", "delete" }, backups.Calls);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
