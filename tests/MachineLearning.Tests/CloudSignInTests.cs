using System;
using System.IO;
using AITrainings;
using AITrainings.ariviscloud;
using calnera;
using calnera.browser.cloud;
using calneraPro;
using Remote.Servers.StandIn;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The AI trainings plug-in's (006) sign-in to the calnera cloud, as the started program serves
    /// it: without a stored session nobody is signed in and asking for a valid token is refused
    /// (the cloud's identity provider, here the loopback cloud stand-in, gives no sign-in).
    /// </summary>
    [Collection("Browser")]
    public class CloudSignInTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "signin-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        [Fact]
        public void TokenIsRefusedWithoutASession()
        {
            using (var cloud = new CalneraCloudStandIn("token-1"))
            {
                m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "MachineLearning.Tests" } },
                    AppDomain.CurrentDomain.BaseDirectory);
                Browser.PreferencesService.getPreferencesRootNode("AITrainings").setString(AITrainingPreferences.ARIVISCLOUD_BASEURL, cloud.BaseAddress);

                IAuthenticationSupport signIn = Browser.GetApplicationService<IAuthenticationSupport>();
                Assert.IsType<AuthenticationSupport>(signIn);
                Assert.Equal(cloud.BaseAddress, signIn.BaseUrl);
                Assert.False(signIn.IsAuthenticated);

                var refused = Assert.Throws<AggregateException>(() => signIn.EnsureAccessTokenIsValidAsync().Wait());
                Assert.Equal("Failed to acquire a valid access token.", refused.InnerException.Message);
                Assert.False(signIn.IsAuthenticated);
                Assert.Null(signIn.AccessToken);
            }
        }
    }
}
