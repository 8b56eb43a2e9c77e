/*
 * Installs a newer agent MSI found in the update directory. Update reads ProductVersion from the
 * MSI's Property table and deletes the installer unless it is strictly newer than the running
 * agent. It then waits for any running msiexec to finish before launching msiexec through cmd.exe.
 * A missing file, an unreadable version or an installer still busy after the retry limit all end
 * the call without installing, and only the unqualified case removes the file.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Deployment.WindowsInstaller;
using NLog;
using Zenlelio.PA.TWX.Shared;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class AgentUpdater : IUpdater
    {
        private static readonly ILogger Log = LogManager.GetLogger("AgentUpdater");
        private const string AGENT_INSTALLER_MSI_FILENAME = "PredictiveServiceAgentInstaller.msi";
        /// <summary>
        /// Together with MAX_INSTALL_WAIT_RETRIES this bounds the wait for another installer to 100
        /// × 10 s, about 16.7 minutes.
        /// </summary>
        private static readonly TimeSpan INSTALLWAIT_FOR_FINISH = TimeSpan.FromMilliseconds(10000);
        private const int MAX_INSTALL_WAIT_RETRIES = 100;

        private readonly IVersionHelper _versionHelper;

        public AgentUpdater(IVersionHelper versionHelper)
        {
            _versionHelper = versionHelper;
        }

        public void Update()
        {
            var installerFilePath = System.IO.Path.Combine(AgentPathHelper.GetUpdateDirectory(), AGENT_INSTALLER_MSI_FILENAME);
            if (!System.IO.File.Exists(installerFilePath))
            {
                Log.Debug("No software update found in updates directory.");
                return;
            }
            string productVersion;
            // GetProductVersionOfInstallerMSI returns an empty string when the MSI cannot be read
            // and null when no ProductVersion row exists, so both skip installation and leave the
            // file in place.
            if (!string.IsNullOrEmpty(productVersion = GetProductVersionOfInstallerMSI(installerFilePath)))
            {
                // Version needs at least major.minor, so a malformed value such as "3" throws
                // here, and this method does not catch it.
                var installerVersion = new Version(productVersion);

                // Only a strictly greater version qualifies: installer 2.4.0 against a running
                // 2.4.0 compares as 0 and is deleted.
                if (!IsInstallerQualifiedForInstallation(installerVersion))
                {
                    Log.Info("Deleting installer with version " + productVersion + " as it is not qualified for installation");
                    try
                    {
                        System.IO.File.Delete(installerFilePath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to delete installer which was not qualified for installation: " + ex.Message);
                    }
                    return;
                }
                WaiUntilNoOtherInstallerIsRunningOrMaxRetriesReached();

                // The wait loop also stops when the retry count runs out, so the check is repeated
                // to tell the two exits apart.
                if (CheckIfAnotherInstallerIsRunning())
                {
                    Log.Error($"Installation of new agent version {installerVersion} aborted after {MAX_INSTALL_WAIT_RETRIES} retries were reached while an installer was still running. Next attempt on next agent restart.");
                    return;
                }

                Log.Info("Attempting to install agent upgrade");
                InstallUpdate(AgentPathHelper.GetUpdateDirectory(), installerVersion);
            }
        }

        private bool IsInstallerQualifiedForInstallation(Version installerVersion)
        {
            var currentVersion = new Version(_versionHelper.GetCurrentAgentVersion());
            return installerVersion.CompareTo(currentVersion) > 0;
        }
        private bool CheckIfAnotherInstallerIsRunning()
        {
            // Any process named msiexec counts as a running installer, whichever product it
            // belongs to.
            Process[] processes = Process.GetProcessesByName("msiexec");
            if (processes.Length > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sleeps 30 s, then starts a hidden cmd.exe in the update directory so that the relative
        /// MSI name on the command line resolves there. The returned flag only tells whether
        /// cmd.exe started, not whether msiexec succeeded, and the method does not wait for it.
        /// </summary>
        private static bool InstallUpdate(string updateDir, Version installerVersion)
        {
            var state = false;
            Log.Info("Install newer Version of Agent. New agent version: " + installerVersion);
            Log.Info("Waiting 30 sec before continue...");
            Thread.Sleep(30000);
            var process = new Process();
            var startInfo = new ProcessStartInfo {
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true,
                FileName = "cmd.exe",
                Arguments = "/C msiexec /foumv PredictiveServiceAgentInstaller.msi /log PredictiveServiceAgentInstaller.log",
                WorkingDirectory = updateDir
            };
            process.StartInfo = startInfo;

            if (process.Start())
            {
                Log.Info("Upgrade started for version {Version}", installerVersion);
                state = true;
            }
            else
            {
                Log.Error("Could not start upgrade process for version {Version}", installerVersion);
            }

            return state;
        }

        private static string GetProductVersionOfInstallerMSI(string installerPath)
        {
            var productVersion = string.Empty;
            try
            {
                using (var db = new Database(installerPath))
                {
                    productVersion = db.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = 'ProductVersion'") as string;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while getting installer version: " + ex.Message);
            }
            return productVersion;
        }

        private void WaiUntilNoOtherInstallerIsRunningOrMaxRetriesReached()
        {
            // The condition is checked before each sleep, so an idle system returns at once; the
            // logged attempt number starts at 0.
            for (var retries = 0; CheckIfAnotherInstallerIsRunning() && retries < MAX_INSTALL_WAIT_RETRIES; retries++)
            {
                Log.Info("Installer already running. Waiting {Duration}ms ... Retry attempt : {Retries}", INSTALLWAIT_FOR_FINISH.TotalMilliseconds, retries);
                Thread.Sleep(INSTALLWAIT_FOR_FINISH);
            }
        }
    }
}
