using System;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.runtime;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class CopilotPluginTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        // The plug-in's services are not checked: its ConfigureServices names the WPF copilot
        // windows, whose types Mono cannot load (no PresentationFramework).
        [Fact]
        public void StartFindsTheCopilotPluginAndRegistersItsAction()
        {
            PluginHost host = m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Host.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);

            Assert.Contains(host.Plugins, p => p.GetType().FullName == "calnera.CopilotIntegration.Plugin");
            UIContributionInfo action = BrowserUI.ActionManager.getAction("copilot.open");
            Assert.Equal("Help", action.menubarPath);
            Assert.NotNull(action.image);
        }
    }
}
