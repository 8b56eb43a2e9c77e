using System;
using System.Reflection;
using System.Windows.Forms;
using calnera.vision.launcher;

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
