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

    [Collection("Host")]
    public class PluginHostTests
    {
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
