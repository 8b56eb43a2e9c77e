using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.preferences;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.vision.launcher;

namespace calneraPro
{
    /// <summary>
    /// Starts the program: the plug-in runtime, the UI contributions and the main window; stops
    /// the runtime on shutdown.
    /// </summary>
    public class CalneraLauncher : ILauncher
    {
        private PluginHost m_host;

        /// <summary>
        /// The folders searched for plug-ins: the program's folder, the "plugins" folder beside
        /// it, and the folder under "plugins" of each module and fragment that the plug-in
        /// installer lists in "installindex.xml" beside the program (its "installlocation").
        /// </summary>
        public static IEnumerable<string> PluginDirectories(string programDirectory)
        {
            yield return programDirectory;
            string plugins = Path.Combine(programDirectory, "plugins");
            yield return plugins;
            string index = Path.Combine(programDirectory, "installindex.xml");
            if (!File.Exists(index))
                yield break;
            foreach (System.Xml.Linq.XElement installed in System.Xml.Linq.XDocument.Load(index).Root.Elements())
            {
                string location = (string)installed.Attribute("installlocation");
                if (!string.IsNullOrEmpty(location))
                    yield return Path.Combine(plugins, location);
            }
        }

        /// <summary>
        /// Starts the plug-in runtime and collects the UI contributions, without a window.
        /// <see cref="StartupEventArgs.Settings"/> names the preferences file (default: under
        /// the user's application data).
        /// </summary>
        public PluginHost StartHost(StartupEventArgs e, string programDirectory)
        {
            // Documents over image stacks get the container of the stack format.
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            m_host = new PluginHost(new CalneraProduct(), string.IsNullOrEmpty(e.Settings) ? FilePreferencesService.DefaultFilePath : e.Settings);
            if (e.EnabledPlugins != null)
                m_host.EnabledPlugins = e.EnabledPlugins;
            if (e.DisabledPlugins != null)
                m_host.DisabledPlugins = e.DisabledPlugins;
            m_host.Start(PluginDirectories(programDirectory), new NullProgressMonitor());
            BrowserUI.InitContributions();
            return m_host;
        }

        public void Startup(StartupEventArgs e)
        {
            if (!e.CanStart)
                return;
            StartHost(e, AppDomain.CurrentDomain.BaseDirectory);
            Browser.ErrorHandler = new MessageBoxErrorHandler();
            // The scripting support of the plug-ins (none when no plug-in serves it) runs while the
            // main window is shown.
            ScriptingSupport.Init(Browser.GetApplicationService<IScriptingSupport>());
            using (BrowserWindow window = new BrowserWindow())
            {
                BrowserUI.SetMainWindow(window);
                window.Shown += (sender, args) => ScriptingSupport.StartInstance();
                // A Python script named on the command line runs once the main window is up.
                string script = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(a => a.EndsWith(".py", StringComparison.OrdinalIgnoreCase));
                if (script != null)
                    window.Shown += (sender, args) => ScriptingSupport.ScriptRunner?.runScriptFile(Path.GetFullPath(script), ScriptStartedFrom.CommandLine);
                window.FormClosed += (sender, args) => ScriptingSupport.StopInstance();
                Application.Run(window);
            }
        }

        public void Shutdown()
        {
            m_host?.Stop();
            m_host = null;
        }
    }
}
