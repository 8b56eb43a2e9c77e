using System;
using System.Reflection;
using System.Windows.Forms;
using calnera.browser.runtime;
using calnera.vision.launcher;
using Microsoft.Extensions.Logging;

[assembly: LauncherType(typeof(calneraPro.CalneraLauncher))]

namespace calneraPro
{
    internal static class Program
    {
        /// <summary>
        /// Creates the program's launcher (named by its LauncherType attribute) and starts the
        /// program through it.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // What fails in the windows is reported and the program goes on; what fails on another
            // thread is logged before the runtime ends the program.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) =>
            {
                try
                {
                    MessageBoxErrorHandler.ReportFailure(null, e.Exception);
                }
                catch (Exception failed)
                {
                    // The report's own message box failed (Mono's throws on some keys): logged, the program goes on.
                    LogManager.GetLogger(typeof(Program)).Error("A failure could not be reported.", failed);
                }
            };
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                LogManager.GetLogger(typeof(Program)).Error("Unhandled exception; the program ends.", e.ExceptionObject as Exception);

            LauncherTypeAttribute attribute = (LauncherTypeAttribute)Attribute.GetCustomAttribute(
                typeof(Program).Assembly, typeof(LauncherTypeAttribute));
            Type launcherType = attribute?.LauncherType;
            if (launcherType == null)
            {
                Console.Error.WriteLine("No launcher type found.");
                return 1;
            }

            ILauncher launcher = (ILauncher)Activator.CreateInstance(launcherType);
            try
            {
                launcher.Startup(new StartupEventArgs { CanStart = true });
            }
            finally
            {
                launcher.Shutdown();
            }
            return 0;
        }
    }
}
