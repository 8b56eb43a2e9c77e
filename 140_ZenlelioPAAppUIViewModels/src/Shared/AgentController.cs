/*
 * Controls the agent's Windows service, reading its state through ServiceController and changing
 * it by running sc and net commands in an elevated, hidden cmd process. Start sets the service to
 * delayed automatic start and starts it. ShutdownAndSetServiceToManual calls ShutdownService only
 * for a running service; ShutdownService sets manual start and stops it. Each command run logs the
 * contents of a temporary output file and treats a declined elevation prompt as failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using NLog;
using Zenlelio.PA.Toolkit.Common.Extensions;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public class AgentController : IAgentController
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(AgentController));
        private readonly IAgentConfigurationService _agentConfigurationService;

        public AgentController(IAgentConfigurationService agentConfigurationService)
        {
            _agentConfigurationService = agentConfigurationService ?? throw new ArgumentNullException(nameof(agentConfigurationService));
        }

        /// <summary>
        /// Returns false when cmd cannot be started, including when elevation is declined.
        /// Otherwise the result is In applied to the exit code with 0 and 1, so either code counts
        /// as success.
        /// </summary>
        public bool Start()
        {
            using (var p = new Process())
            {
                Log.Debug("Starting activation process.");
                string fileName = Path.GetTempFileName();
                // The & runs net start after sc config whatever sc returns, and the redirect binds
                // only to net start, so only net start's output reaches the file. ExitCode is
                // cmd's, taken from its last command.
                var info = new ProcessStartInfo("cmd.exe")
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    Arguments = $"/C sc config ZenlelioPredictiveServiceAgent start= delayed-auto & net start ZenlelioPredictiveServiceAgent > \"{fileName}\"",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                p.StartInfo = info;
                try
                {
                    p.Start();
                }
                catch (Win32Exception e)
                {
                    // The file was created empty by GetTempFileName, so reading it works even
                    // though cmd never ran; 1223 is the Win32 cancelled code for a declined
                    // elevation prompt.
                    Thread.Sleep(5000);
                    Log.Error("Captured output from cmd: {Output}", File.ReadAllText(fileName));
                    if (e.NativeErrorCode == 1223)
                    {
                        Log.Error(e, "User cancalled UAC");
                        return false;
                    }

                    Log.Error(e, "An error occured during starting the process. {Message}", e.Message);
                    return false;
                }

                // Waits for cmd to exit before reading its output and ExitCode.
                p.WaitForExit();
                Log.Debug("Captured output from cmd: {Output}", File.ReadAllText(fileName));
                Log.Debug("Process finished.");
                Log.Info("Activation Process result code: {ExitCode}", p.ExitCode);
                return p.ExitCode.In(0, 1);
            }
        }

        /// <summary>
        /// True for Running and StartPending, so a service that is still starting counts as
        /// running. If no service of this name is installed, reading Status throws and the
        /// exception reaches the caller.
        /// </summary>
        public bool IsRunning()
        {
            using (var serviceController = new ServiceController("ZenlelioPredictiveServiceAgent"))
            {
                return serviceController.Status.In(ServiceControllerStatus.Running, ServiceControllerStatus.StartPending);
            }
        }

        /// <summary>
        /// ServiceStartMode has no delayed value, so a service set to delayed-auto by Start also
        /// reports Automatic here; Manual and Disabled give false.
        /// </summary>
        public bool IsServiceActivated()
        {
            using (var serviceController = new ServiceController("ZenlelioPredictiveServiceAgent"))
            {
                return serviceController.StartType.In(ServiceStartMode.Automatic);
            }
        }

        /// <summary>
        /// Only a Running service is stopped and switched to manual. Any other status, such as
        /// Stopped or StartPending, is logged and returns true without touching the start mode.
        /// Exceptions, including a missing service, are logged and return false.
        /// </summary>
        public bool ShutdownAndSetServiceToManual()
        {
            try
            {
                Log.Debug("Shutdown called.");
                using (var serviceController = new ServiceController("ZenlelioPredictiveServiceAgent"))
                {
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        Log.Info("Stopping service.");
                        if (ShutdownService())
                        {
                            Log.Info("Service terminated and disabled.");
                            return true;
                        }

                        Log.Error("Service failed to stop.");
                        return false;
                    }

                    Log.Warn("Current status of service is {Status} and was not stopped.", serviceController.Status);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to stop service.");
                return false;
            }
        }

        private static bool ShutdownService()
        {
            using (var p = new Process())
            {
                Log.Debug("Terminating service and configuring it to manual startup mode");
                string fileName = Path.GetTempFileName();
                var info = new ProcessStartInfo("cmd.exe")
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    Arguments = $"/C sc config ZenlelioPredictiveServiceAgent start= demand & net stop ZenlelioPredictiveServiceAgent > \"{fileName}\"",
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                p.StartInfo = info;
                try
                {
                    p.Start();
                    // Waits at most 30 seconds for cmd to finish before the output and exit code
                    // are read.
                    p.WaitForExit(30000);
                }
                catch (Win32Exception e)
                {
                    Thread.Sleep(5000);
                    Log.Error("Captured output from cmd: {Output}", File.ReadAllText(fileName));
                    if (e.NativeErrorCode == 1223)
                    {
                        Log.Error(e, "User cancalled UAC");
                        return false;
                    }

                    Log.Error(e, "An error occured during starting the process. {Message}", e.Message);
                    return false;
                }

                Log.Debug("Captured output from cmd: {Output}", File.ReadAllText(fileName));
                Log.Debug("Process finished.");
                Log.Info("Termination process result code: {ExitCode}", p.ExitCode);
                // Only a zero exit code counts as success.
                return p.ExitCode == 0;
            }
        }
    }
}
