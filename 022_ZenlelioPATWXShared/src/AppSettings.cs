/*
 * Holds the agent's runtime configuration values, along with static helpers that edit
 * settings.json in place and manage its ".booted" backup. The two proxy-changing methods work the
 * same way: read the file, merge the change through AppSettingsIO.UpdateProxySettings, and write
 * it back. When the write succeeds, they schedule the process to exit five seconds later. Absolute
 * paths for settings.json and its backup are computed from the install directory during type
 * initialization.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using com.quararex.communications.client;
using Newtonsoft.Json;
using NLog;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.Shared
{
    public class AppSettings
    {
        /// <summary>
        /// Declared above the static path fields at the end of the class. Static initializers run
        /// in textual order, so Log is already set when those fields call InstallDir, which logs.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger("AppSettings");
        public const string SETTINGS_FILENAME = "settings.json";
        public const string BACKUP_SETTINGS_FILENAME = "settings.json.booted";
        private const string SAVED_CONFIGURATION_SUFFIX = ".booted";
        public string ServerName { get; set; }
        public AssetType SystemType { get; set; }
        public string AppKey { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        public string ThingName { get; set; }
        public int LogScanTimeInterval { get; set; }
        public int ScanRate { get; set; }
        public string PropertyDefinitionFile { get; set; }
        public bool XrmParseLogFiles { get; set; }
        public ProxyInfo ProxyInfo { get; set; }
        public ProxyType ProxyType { get; set; }
        public ProxyAuthType ProxyAuthType { get; set; }
        public bool EncryptionEnabled { get; set; }
        public static string CurrentConfigFile { get; set; }
        public string RootCAPath { get; set; }
        public int MaxAllowedEntriesInQueue { get; internal set; }

        public static string InstallDir()
        {
            Log.Debug("Determining installation dir.");

            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Path.GetDirectoryName returns null for a root path, and this exception then also
            // fails the static path fields that call this method during type initialization.
            if (dir == null) throw new Exception("InstallDir could not be determined");
            Log.Debug("Installation Directory: {Directory}", dir);
            return dir;
        }

        public static void SetAuthenticationCredentials(string user, string password)
        {
            var appSettingsFileIo = new AppSettingsIO();
            // SETTINGS_FILENAME is a relative name, so it resolves against the current working
            // directory rather than InstallDir. ReadSettingsFile rethrows if the file is missing
            // or unreadable.
            var setting = appSettingsFileIo.ReadSettingsFile(SETTINGS_FILENAME);

            // Nothing is written and no exit is scheduled when both the user and the password
            // already equal the stored values.
            if (setting.Proxy.Uid != user || setting.Proxy.Pwd != password)
            {
                var newProxySettings = setting.Proxy.Clone() as ProxySettings;
                newProxySettings.Uid = user;
                newProxySettings.Pwd = password;

                var updatedProxySettings = AppSettingsIO.UpdateProxySettings(newProxySettings, setting.Proxy);

                setting.Proxy = updatedProxySettings;
                var writeSuccess = appSettingsFileIo.WriteSettingsFile(setting);

                if (writeSuccess)
                {
                    Log.Info("AgentRestart triggered by change of settings.json. Exiting application...");
                    // Fire-and-forget: the caller returns at once, while DelayedAgentRestart ends
                    // the process after five seconds.
                    Task.Factory.StartNew(() => DelayedAgentRestart().Wait());
                }
            }
        }

        public static void UpdateProxySettings(ProxySettings newValue)
        {
            var appSettingsFileIo = new AppSettingsIO();
            var setting = appSettingsFileIo.ReadSettingsFile(SETTINGS_FILENAME);

            var isPasswordNotChanged = newValue.Pwd == AppSettingsIO.PASSWORD_NOT_CHANGED_HINT;
            var isSettingsUnchangedExceptPassword = setting.Proxy.EqualsWithoutPassword(newValue);

            // Skips only when the password carries the "NOT CHANGED" hint and every other field
            // matches. For example, the hint plus a new Host still writes, and AppSettingsIO keeps
            // the stored password.
            if (isPasswordNotChanged && isSettingsUnchangedExceptPassword)
            {
                Log.Debug($"Aborting proxy settings update - isPasswordNotChanged: {isPasswordNotChanged} isSettingsUnchangedExceptPassword: {isSettingsUnchangedExceptPassword}");
                return;
            }

            var updatedProxySettings = AppSettingsIO.UpdateProxySettings(newValue, setting.Proxy);

            setting.Proxy = updatedProxySettings;
            var writeSuccess = appSettingsFileIo.WriteSettingsFile(setting);

            if (writeSuccess)
            {
                Log.Info("AgentRestart triggered by change of settings.json. Exiting application...");
                Task.Factory.StartNew(() => DelayedAgentRestart().Wait());
            }
            else
            {
                Log.Error("Failed to save appsettings file using WriteSettingsFile.");
            }
        }

        private static async Task DelayedAgentRestart()
        {
            await Task.Delay(5000);
            // Ends the whole process with exit code 1.
            Environment.Exit(1);
        }

        public static bool IsBackupConfigUsed()
        {
            // GetExtension takes only the last segment, so "settings.json.booted" gives ".booted"
            // and this returns true. A null CurrentConfigFile gives null and returns false.
            var extension = Path.GetExtension(CurrentConfigFile);
            return SAVED_CONFIGURATION_SUFFIX.Equals(extension);
        }

        public static void CreateAppSettingsBackup()
        {
            try
            {
                // Overwrites any existing backup.
                File.Copy(SETTINGS_FILE_ABSOLUTE_PATH, BACKUP_SETTINGS_FILE_ABSOLUTE_PATH, true);
                Log.Info("Created backup of app settings after successful connection to platform: {Path}",
                    BACKUP_SETTINGS_FILE_ABSOLUTE_PATH);
            }
            catch (IOException e)
            {
                // Only IOException is caught; other failures, such as denied access, propagate to
                // the caller.
                Log.Error(e, "An error occured while trying to backup the appsettings");
            }
        }

        public static string GetProcessorArchitecture()
        {
            return Is64BitEnvironment() ? "x64" : "x86";
        }

        private static bool Is64BitEnvironment()
        {
            // Pointer size is 8 bytes in a 64-bit process, so this reflects the bitness of the
            // process, not of the operating system.
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Initialized at type load through InstallDir, so the first use of any AppSettings static
        /// member can throw a TypeInitializationException if the directory cannot be determined.
        /// </summary>
        public static string SETTINGS_FILE_ABSOLUTE_PATH = Path.Combine(InstallDir(), SETTINGS_FILENAME);
        public static string BACKUP_SETTINGS_FILE_ABSOLUTE_PATH = Path.Combine(InstallDir(), BACKUP_SETTINGS_FILENAME);
    }
}
