/*
 * Unpacks an OTAC package with an external 7-Zip tool into a fixed OTAC folder under the update
 * directory and returns that folder. The tool's output is collected and logged. If running the
 * tool throws, the folder is deleted and an OTACExtractionException is raised.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using NLog;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Modules.Compression.SevenZip;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class OTACPackageExtractor : IOTACPackageExtractor
    {
        private static readonly ILogger Log = LogManager.GetLogger("OTACUpdater");
        /// <summary>
        /// The same folder name is used for every package; OTACUpdater deletes it after installing
        /// or rejecting a package.
        /// </summary>
        private const string OTAC_BASE_DIRECTORY_NAME = "OTAC";

        public string ExtractToTempDirectory(string otaPackagePath)
        {
            var updateDirectory = AgentPathHelper.GetUpdateDirectory();   
            var otaExtractionTargetDirectory = Path.Combine(updateDirectory, OTAC_BASE_DIRECTORY_NAME);
            
            try
            {
                using(var proc = new Process())
                {
                    proc.StartInfo = ExtractionSettings(otaPackagePath, otaExtractionTargetDirectory);
                    proc.EnableRaisingEvents = true;
                    proc.StartInfo.UseShellExecute = false;
                    // Output is read asynchronously through the OutputDataReceived handler, so a
                    // large volume of tool output cannot fill the pipe and stall WaitForExit.
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardInput = true;
                    proc.StartInfo.CreateNoWindow = true;
                    var sb = new StringBuilder();
                    proc.OutputDataReceived += (sender, eventArgs) =>
                    {
                        sb.AppendLine(eventArgs.Data);
                    };
                    proc.Start();
                    proc.BeginOutputReadLine();
                    proc.WaitForExit();
                    // The exit code is only logged, so a run that fails inside the tool still
                    // returns the folder normally.
                    proc.CancelOutputRead();
                    Log.Debug($"Command finished with exit code {proc.ExitCode} and generated the following output: {sb}");

                }
            }
            catch (Exception e)
            {
                Log.Error("Error while extracting OTAC configuration update package.", e.Message);
                if (Directory.Exists(otaExtractionTargetDirectory))
                {
                    Directory.Delete(otaExtractionTargetDirectory, true);
                }
                throw new OTACExtractionException("Error while extracting OTAC package.", e);
            }

            return otaExtractionTargetDirectory;
        }

        private ProcessStartInfo ExtractionSettings(string otaPackagePath, string otaExtractionTargetDirectory)
        {
            var settings = new CompressorSettings();
            // In 7-Zip's command line, e extracts all entries flat into the -o directory. Example:
            // package C:\U\ConfigurationUpgradePackage-2.cab gives e -o"C:\U\OTAC"
            // "C:\U\ConfigurationUpgradePackage-2.cab".
            return new ProcessStartInfo(settings.ToolPath, "e -o\"" + otaExtractionTargetDirectory + "\" \"" + otaPackagePath + "\"");
        }
    }
}
