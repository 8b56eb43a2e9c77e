/*
 * Changes the start type of the agent's Windows service by running sc config in an elevated,
 * hidden cmd process. The requested StartupMode is first mapped to an sc start value, the
 * command's output is redirected to a temporary file, and the exit code decides the result. A
 * declined elevation prompt or any other start failure returns false.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.Toolkit.Common.Extensions;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    [RegisterAs(InjectionType.Singleton, typeof(IAgentConfigurationService))]
    public class AgentConfigurationService : IAgentConfigurationService
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(AgentConfigurationService));
        public bool SetStartupMode(StartupMode status)
        {
            using (var p = new Process())
            {
                Log.Debug("Setting startup mode to {Status}", status);
                string sc = GetTranslation(status);
                // GetTempFileName creates the empty file at once, so the reads below succeed even
                // when cmd never ran. Shell execution cannot pipe output back to this process,
                // hence the redirect inside the command line.
                string fileName = Path.GetTempFileName();
                // Verb runas with shell execution asks for elevation; sc requires the space after
                // start=.
                var info = new ProcessStartInfo("cmd.exe")
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    Arguments = $"/c sc config ZenlelioPredictiveServiceAgent start= {sc} > \"{fileName}\"",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                p.StartInfo = info;
                try
                {
                    Log.Debug("Running process cmd with arguments {Args}", info.Arguments);
                    p.Start();
                    Log.Debug("Process completed.", info.Arguments);
                }
                catch (Win32Exception e)
                {
                    Thread.Sleep(5000);
                    Log.Error("Captured output from cmd: {Output}", File.ReadAllText(fileName));
                    // 1223 is the Win32 cancelled code, raised when the user declines the
                    // elevation prompt.
                    if (e.NativeErrorCode == 1223)
                    {
                        Log.Error(e, "User cancalled UAC");
                        return false;
                    }

                    Log.Error(e, "An error occured during starting the process. {Message}", e.Message);
                    return false;
                }

                p.WaitForExit();
                Log.Debug("Captured output from cmd: {Output}", File.ReadAllText(fileName));
                Log.Debug("Process finished.");
                Log.Info("Activation Process result code: {ExitCode}", p.ExitCode);
                return p.ExitCode.In(0, 1);
            }
        }

        /// <summary>
        /// Maps each supported mode to its sc start value, for example AutoDelay to delayed-auto.
        /// Any other value throws ArgumentOutOfRangeException, which is raised before the try block
        /// and so escapes SetStartupMode.
        /// </summary>
        private string GetTranslation(StartupMode status)
        {
            switch (status)
            {
                case StartupMode.Manual:
                    return "demand";
                case StartupMode.Disabled:
                    return "disabled";
                case StartupMode.AutoDelay:
                    return "delayed-auto";
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }
}
