/*
 * Starts the external licensing tool from the LicenseTool folder beside the application,
 * optionally with arguments and a callback run when the tool exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace calnera.shareui.dialogs
{
    public static class LicenseToolAdapter
    {
        public const string ShowOnlineActivation = "--ShowOnlineActivation";

        public static void AsyncOpenLicenseTool()
        {
            OpenLicenseTool(null, null);
        }

        public static void OpenLicenseTool(Action<Process>? onExit = null, string? arguments = null)
        {
            var process = new Process();
            process.StartInfo.FileName = Path.Combine(Application.StartupPath, "LicenseTool", "calneraLicensing.exe");
            if (arguments != null)
            {
                process.StartInfo.Arguments = arguments;
            }
            if (onExit != null)
            {
                // Exit events are raised only when enabled, so this is set only when a callback is
                // given.
                process.EnableRaisingEvents = true;
                process.Exited += (s, e) =>
                {
                    onExit(process);
                };
            }
            try
            {
                process.Start();
            }
            catch
            {
                // If the tool cannot be started, the callback runs at once with the unstarted
                // process.
                onExit?.Invoke(process);
            }
        }
    }
}
