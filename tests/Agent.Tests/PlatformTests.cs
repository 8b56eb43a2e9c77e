using System;
using System.IO;
using System.Threading.Tasks;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Quararex;
using Xunit;

namespace Agent.Tests
{
    public class PlatformTests
    {
        [Fact]
        public async Task AgentClientConnectsToThePlatformOnThisMachine()
        {
            var log = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N") + ".log");
            Environment.SetEnvironmentVariable("TWX_PLATFORM_LOG", log);
            Environment.SetEnvironmentVariable("TWX_CSDK_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tw", "x64"));
            // The agent runs in its install folder, where the app key file lies.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            File.WriteAllText("appkey.json", "{ \"AppKey\": \"local-test-key\", \"Identifier\": \"4711\" }");
            var settings = new AppSettings
            {
                ServerName = "wss://127.0.0.1:8443/Quararex/WS",
                AppKey = "local-test-key",
                Identifier = "4711",
                SystemType = AssetType.EM,
                RootCAPath = @"Certificate\DigiCert_Root.cer",
                ProxyInfo = new com.quararex.communications.client.ProxyInfo(),
            };

            var client = new TwxClientFactory().InitializeClient("settings.json", settings);
            await client.startClientAsync();

            Assert.True(client.isConnected());
            Assert.Contains("connected 127.0.0.1:8443", File.ReadAllText(log));
        }
    }
}
