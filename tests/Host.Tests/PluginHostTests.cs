using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using calnera;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calneraPro;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// The host (Browser, its documents, jobs and preferences) is one per process: its tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Host.Tests
{
    [PluginFeature(20)]
    public class LatePlugin : IPlugin
    {
        public object getExtensionObject(string extensionPointId) { return extensionPointId == "test.point" ? "late" : null; }
    }

    [PluginFeature(PluginFeaturePriority.Plugin)]
    [PluginFeature(10)]
    public class EarlyPlugin : IPlugin
    {
        public object getExtensionObject(string extensionPointId) { return extensionPointId == "test.point" ? "early" : null; }
    }

    public class ThrowingPlugin : IPlugin
    {
        public object getExtensionObject(string extensionPointId) { throw new InvalidOperationException(); }
    }

    public class ServicePlugin : IServiceProviderPlugin
    {
        public void ConfigureServices(IServiceCollection services) { services.AddStartup<RecordingStartup>(); }
    }

    public class RecordingStartup : IStartupService
    {
        public static readonly List<string> Events = new List<string>();

        public Task StartAsync(IProgressMonitor monitor) { Events.Add("start"); return Task.CompletedTask; }

        public Task StopAsync() { Events.Add("stop"); return Task.CompletedTask; }
    }

    public class DataFolderPlugin : IPlugin
    {
        public DataFolderPlugin() { File.WriteAllText(Browser.LocationService.ResolveDataPath("bundles.xml"), "<bundles/>"); }
        public object getExtensionObject(string extensionPointId) { return null; }
    }

    [Collection("Host")]
    public class PluginHostTests
    {
        [Fact]
        public void OnAFirstStart_PluginsCanWriteIntoTheDataFolder()
        {
            string config = Path.Combine(Path.GetTempPath(), "host-config-" + Guid.NewGuid());
            string before = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            PluginHost host = new PluginHost(new CalneraProduct(), Path.Combine(config, "prefs.xml")) { EnabledPlugins = new[] { nameof(DataFolderPlugin) } };
            try
            {
                host.Start(new[] { AppDomain.CurrentDomain.BaseDirectory }, new NullProgressMonitor());
                host.Stop();
                Assert.True(File.Exists(Path.Combine(config, "calnera", "bundles.xml")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", before);
                if (Directory.Exists(config))
                    Directory.Delete(config, true);
            }
        }

        [Fact]
        public void OnAFirstStart_TheWorkingFolderIsMade()
        {
            // The working folder is under the user's documents folder, which Mono reads once: one
            // there already is put aside for the test.
            string working = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "calnera");
            string aside = working + "-" + Guid.NewGuid().ToString("N");
            bool existed = Directory.Exists(working);
            if (existed)
                Directory.Move(working, aside);
            string file = Path.Combine(Path.GetTempPath(), "host-working-" + Guid.NewGuid() + ".xml");
            PluginHost host = new PluginHost(new CalneraProduct(), file) { EnabledPlugins = new[] { nameof(LatePlugin) } };
            try
            {
                host.Start(new[] { AppDomain.CurrentDomain.BaseDirectory }, new NullProgressMonitor());
                host.Stop();
                Assert.True(Directory.Exists(working));
            }
            finally
            {
                if (Directory.Exists(working))
                    Directory.Delete(working);
                if (existed)
                    Directory.Move(aside, working);
                File.Delete(file);
            }
        }

        [Fact]
        public void HostCreatesPluginsInFeatureOrderAndStartsAndStopsTheirServices()
        {
            string file = Path.Combine(Path.GetTempPath(), "host-plugins-" + Guid.NewGuid() + ".xml");
            PluginHost host = new PluginHost(new CalneraProduct(), file)
            {
                EnabledPlugins = new[] { nameof(LatePlugin), nameof(EarlyPlugin), nameof(ThrowingPlugin), nameof(ServicePlugin) },
            };
            RecordingStartup.Events.Clear();
            EventHandler shutdown = (s, e) => RecordingStartup.Events.Add("shutdown");
            Browser.Shutdown += shutdown;
            try
            {
                host.Start(new[] { AppDomain.CurrentDomain.BaseDirectory }, new NullProgressMonitor());

                Assert.Equal(new[] { typeof(ServicePlugin), typeof(ThrowingPlugin), typeof(EarlyPlugin), typeof(LatePlugin) },
                    host.Plugins.Select(p => p.GetType()));
                // The failing plug-in is skipped; the others answer in plug-in order.
                Assert.Equal(new object[] { "early", "late" }, Browser.ExtensionRegistry.getExtensionPoint("test.point").getExtensions());
                Assert.Equal(new[] { "start" }, RecordingStartup.Events);

                host.Stop();
                Assert.Equal(new[] { "start", "shutdown", "stop" }, RecordingStartup.Events);
            }
            finally
            {
                Browser.Shutdown -= shutdown;
                File.Delete(file);
            }
        }
    }
}
