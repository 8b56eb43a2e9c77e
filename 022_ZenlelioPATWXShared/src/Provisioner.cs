/*
 * Persists new platform credentials and restarts the agent's Windows service so they take effect.
 * The constructor stamps a fresh identifier and writes the app key data at once.
 * ChangeAuthenticationInfo later overwrites the identifier and app key, then writes both the app
 * key data and the settings file through the shared IAppSettingsIO. Only after that does it
 * schedule delayedAgentRestart on a background task, which runs an elevated cmd that stops and
 * starts the service and then ends this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using com.quararex.communications.client;
using com.quararex.metadata.annotations;
using NLog;

namespace Zenlelio.PA.TWX.Shared
{
    public class Provisioner
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(Provisioner));
        private IAppSettingsIO io;

        private AppSettings AppSettings { get; }

        public Provisioner(AppSettings appSettings, IAppSettingsIO appSettingsIO)
        {
            io = appSettingsIO;
            AppSettings = appSettings;
            // The identifier is the system type followed by a new GUID string, so each
            // construction yields a different identifier, and it is written out immediately.
            AppSettings.Identifier = AppSettings.SystemType + Guid.NewGuid().ToString();
            io.WriteAppKeyData(io.ExtractAppKeyData(AppSettings));
        }

        protected virtual async Task delayedAgentRestart()
        {
            // By the time this 5 s delay ends, ChangeAuthenticationInfo has already returned to
            // its caller.
            await Task.Delay(5000);

            using (Process process = new Process())
            {
                Log.Debug("Restarting service...");
                var tmp = Path.GetTempFileName();
                ProcessStartInfo psi = new ProcessStartInfo("cmd.exe");
                psi.UseShellExecute = true;
                // Shell execute with the "runas" verb asks for elevation, which can raise a UAC
                // prompt; the output of the final net start goes to the temporary file read below.
                psi.Verb = "runas";
                psi.Arguments = $"/C net stop ZenlelioPredictiveServiceAgent & timeout /T /10 /nobreak>nul & net start ZenlelioPredictiveServiceAgent > \"{tmp}\"";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo = psi;
                try
                {
                    process.Start();
                    // Waits at most 30 seconds; if cmd runs longer, this code continues without
                    // it.
                    process.WaitForExit(30000);
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    Thread.Sleep(5000);
                    Log.Error("Captured output from cmd: {Output}", File.ReadAllText(tmp));
                    // The code treats native error 1223 as the user declining the UAC prompt; any
                    // other Win32 failure is logged with its message.
                    if (e.NativeErrorCode == 1223)
                    {
                        Log.Error(e, "User cancalled UAC");
                    }
                    else
                    {
                        Log.Error(e, "An error occured during starting the process. {Message}", e.Message);
                    }
                }
                Log.Debug("Captured output from cmd: {Output}", File.ReadAllText(tmp));
                Log.Debug("Process finished.");
                Log.Info("Termination process result code: {ExitCode}", process.ExitCode);
                Thread.Sleep(10000);
                // After a 10 s pause the current process ends with exit code 1, whether or not the
                // restart command succeeded.
                Environment.Exit(1);
            }
        }

        public void ChangeAuthenticationInfo(string appKey, string identifier)
        {
            Log.Info("Exchanging Appkey ...");
            AppSettings.Identifier = identifier;
            AppSettings.AppKey = appKey;

            // Forces the system type to the generic asset type, whatever it was before.
            AppSettings.SystemType = AssetType.ZenlelioPS_Generic;
            io.WriteAppKeyData(io.ExtractAppKeyData(AppSettings));
            io.WriteSettingsFile(io.ExtractSetting(AppSettings));
            try
            {
                Log.Info("Appkey Exchanged. Restarting ...");
                // StartNew returns at once, so this catch only covers scheduling the task;
                // failures inside the restart do not reach it.
                Task.Factory.StartNew(() => { delayedAgentRestart().Wait(); });
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while restarting Service: " + e.Message);
            }
        }
    }
}
