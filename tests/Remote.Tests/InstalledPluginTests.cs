using System;
using System.IO;
using System.Linq;
using calnera.browser.runtime;
using calneraPro;
using Xunit;

namespace Remote.Tests
{
    /// <summary>
    /// A module the plug-in installer put into plugins/&lt;name&gt;/ and listed in installindex.xml
    /// beside the program is among the plug-in assemblies the start loads.
    /// </summary>
    public class InstalledPluginTests
    {
        [Fact]
        public void Start_loads_the_modules_the_installer_lists_in_its_index()
        {
            string program = Path.Combine(Path.GetTempPath(), "installed-" + Guid.NewGuid().ToString("N"));
            string module = Path.Combine(program, "plugins", "remote");
            Directory.CreateDirectory(module);
            try
            {
                File.Copy(typeof(calnera.vision.remote.GrpcBridgeService).Assembly.Location, Path.Combine(module, "calnera.vision.remote.dll"));
                File.WriteAllText(Path.Combine(program, "installindex.xml"),
                    "<moduleindex><module id=\"calnera.remote\" installlocation=\"remote\" installtime=\"2026-01-01T00:00:00.0000000Z\" /></moduleindex>");

                var loaded = PluginHost.LoadAssemblies(CalneraLauncher.PluginDirectories(program));

                Assert.Contains("calnera.vision.remote", loaded.Select(a => a.GetName().Name));
            }
            finally
            {
                Directory.Delete(program, true);
            }
        }
    }
}
