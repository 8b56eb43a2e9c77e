using System;
using System.IO;
using System.Threading.Tasks;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Quararex;
using Xunit;

namespace Agent.Tests
{
    [Collection("agent folder")]
    public class PlatformTests
    {
        [Fact]
        public async Task AgentClientConnectsToThePlatformOnThisMachine()
        {
            var log = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N") + ".log");
            Environment.SetEnvironmentVariable("TWX_PLATFORM_LOG", log);
            Environment.SetEnvironmentVariable("TWX_CSDK_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tw", "x64"));
            // The agent runs in its install folder, where its settings and app key files lie.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            File.WriteAllText("appkey.json", "{ \"AppKey\": \"local-test-key\", \"Identifier\": \"4711\" }");
            File.WriteAllText("settings.json", "{ \"Settings\": { \"Server\": \"wss://127.0.0.1:8443/Quararex/WS\", \"Type\": \"EM\", " +
                                               "\"Proxy\": { \"Type\": \"NOPROXY\" } } }");

            // Read as the agent's CreateClient reads them, proxy settings included.
            var settings = new AppSettingsIO().ReadAppSettings("settings.json");
            settings.RootCAPath = @"Certificate\DigiCert_Root.cer";
            var client = new TwxClientFactory().InitializeClient("settings.json", settings);
            await client.startClientAsync();

            Assert.True(client.isConnected());
            Assert.Equal("EM-4711", settings.ThingName);
            Assert.Contains("connected 127.0.0.1:8443", File.ReadAllText(log));
        }
    }
}
