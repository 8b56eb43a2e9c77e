/*
 * Drives one over-the-air configuration update. It finds a package in the update directory, checks
 * its signature, extracts it through IOTACPackageExtractor and checks metadata.json against the
 * running agent version. It then installs through IOTACInstaller, records the package version in
 * the registry, cleans up and restarts the agent service. The package file is deleted only after a
 * failed extraction or a successful install. A package rejected for its signature or agent
 * version, or one whose install fails, stays in place and is tried again on the next call.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.AspNet.SignalR;
using NLog;
using Zenlelio.PA.Toolkit.Common.Registry;
using Zenlelio.PA.TWX.Shared;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class OTACUpdater : IUpdater
    {
        private readonly IOTACInstaller _configurationInstaller;
        private readonly IOTACPackageExtractor _otacPackageExtractor;
        private readonly IOTACValidator _otacValidator;
        private const string OTAC_PACKAGE_FILEMASK = "ConfigurationUpgradePackage-*.cab";
        private static readonly ILogger Log = LogManager.GetLogger("OTACUpdater");

        public OTACUpdater(IOTACInstaller configurationInstaller, IOTACPackageExtractor otacPackageExtractor, IOTACValidator otacValidator)
        {
            _configurationInstaller = configurationInstaller;
            _otacPackageExtractor = otacPackageExtractor;
            _otacValidator = otacValidator;
        }

        public void Update()
        {
            var updateDirectory = AgentPathHelper.GetUpdateDirectory();
            var otaPackageFiles = Directory.GetFiles(updateDirectory, OTAC_PACKAGE_FILEMASK);
            if (otaPackageFiles.Length == 0)
            {
                Log.Info("No OTA configuration updates were found.");
                return;  
            }
            // Only the first match is processed per call, and Directory.GetFiles does not
            // guarantee an order, so with several packages the one chosen is not defined by name.
            var otaPackageFile = otaPackageFiles[0];
            // Starting empty keeps the outer catch's Directory.Exists check false when a failure
            // occurs before extraction.
            var otaExtractionTargetDirectory = "";
            try
            {
                if (!File.Exists(otaPackageFile))
                {
                    Log.Info("OTAC package " + otaPackageFile + " no longer exists. NOt installing update.");
                    return;
                }
                if(!_otacValidator.isValidSignature(otaPackageFile))
                {
                    Log.Warn("OTAC Package has no valid signature. Skipping installation.");
                    return;
                }

                try
                {
                    otaExtractionTargetDirectory = _otacPackageExtractor.ExtractToTempDirectory(otaPackageFile);
                }
                catch (OTACExtractionException e)
                {
                    Log.Error("Could not extract OTAC package.", e);
                    DeleteOriginalPackage(otaPackageFile);
                    return;
                }

                var metadataFile = Path.Combine(otaExtractionTargetDirectory, "metadata.json");
                // A missing or malformed metadata.json throws here and is handled by the outer
                // catch, which removes the extracted folder.
                if(!_otacValidator.isValidForAgentVersion(metadataFile))
                {
                    Log.Info("Agent is not qualified for OTAC package as the minimal agent version required is not installed. Skipping update.");
                    Directory.Delete(otaExtractionTargetDirectory, true);
                    return;
                }

                try
                {
                    // Every extracted file is passed; files the map does not know resolve to no
                    // targets and are not copied.
                    _configurationInstaller.InstallConfigUpdate(new System.Collections.Generic.List<string>(Directory.GetFiles(otaExtractionTargetDirectory)));
                }
                catch (OTACInstallException e)
                {
                    Log.Error("Error while installing OTAC package.", e);
                    DeleteExtractedFilesDirectory(otaExtractionTargetDirectory);
                    return;
                }

                // The version is recorded only after a successful install, reading metadata.json a
                // second time.
                var otacVersion = _otacValidator.GetPackageVersion(metadataFile);
                using (var registrySession = GlobalHost.DependencyResolver.Resolve<IRegistrySession>())
                {
                    registrySession.OTACVersion = otacVersion;
                    registrySession.Save();
                }

                DeleteExtractedFilesDirectory(otaExtractionTargetDirectory);
                DeleteOriginalPackage(otaPackageFile);
                Log.Info("Installed OTAC package version: " + otacVersion + " successfully. Restarting...");

                // In the base implementation agentRestart ends the process with Environment.Exit.
                agentRestart();
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Error while executing OTACUpdater.");
                // Any other failure, including one from the registry or the restart, leaves the
                // package in place for the next call.
                if(Directory.Exists(otaExtractionTargetDirectory))
                {
                    Directory.Delete(otaExtractionTargetDirectory, true);
                }
            }
        }

        private static void DeleteOriginalPackage(string otaPackageFile)
        {
            if(File.Exists(otaPackageFile))
            {
                File.Delete(otaPackageFile);
            }
        }

        private static void DeleteExtractedFilesDirectory(string otaFilesDirectory)
        {
            if(Directory.Exists(otaFilesDirectory))
            {
                Directory.Delete(otaFilesDirectory, true);
            }
        }

        /// <summary>
        /// Starts an elevated, hidden cmd.exe that stops the service, waits 10 s and starts it
        /// again, capturing only net start's output in a temp file. It waits up to 30 s for cmd,
        /// logs the captured output, pauses 10 s and then exits this process with code 1.
        /// </summary>
        public virtual void agentRestart()
        {
           
            using(var process = new Process())
            {
                Log.Debug("Restarting service...");
                var tempFile = Path.GetTempFileName();
                var processStartInfo = new ProcessStartInfo("cmd.exe")
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    Arguments = "/C net stop ZenlelioPredictiveServiceAgent & timeout /T 10 /nobreak>nul & net start ZenlelioPredictiveServiceAgent > \"" + tempFile + "\"",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                process.StartInfo = processStartInfo;

                try
                {
                    process.Start();
                    process.WaitForExit(30000);
                }
                catch (Win32Exception ex)
                {
                    //Wait a few seconds, so that the log file can be read from the process
                    //if the current process is killed instantly it might happen that the tempFile cannot be read
                    Thread.Sleep(5000);
                    Log.Error("Captured output from cmd: {Output}", File.ReadAllText(tempFile));
                    // 1223 is the Windows error code for an operation cancelled by the user, which
                    // is what a declined elevation prompt reports.
                    if(ex.NativeErrorCode == 1223)
                    {
                        Log.Error(ex, "User cancalled UAC");
                    }
                    else
                    {
                        Log.Error(ex, "An error occured during starting the process. {Message}", ex.Message);
                    }
                }
                Log.Debug("Captured output from cmd: {Output}", File.ReadAllText(tempFile));
                Log.Debug("Process finished.");
                Log.Info("Termination process result code: {ExitCode}", process.ExitCode);
                Thread.Sleep(10000);
                System.Environment.Exit(1);
            }
        }
    }
}
