using System;
using System.IO;
using System.Linq;
using System.Text;
using calnera;
using calnera.browser.galratra;
using calnera.browser.jobs;
using calnera.browser.preferences;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using Microsoft.Extensions.DependencyInjection;
using calnera.browser;
using Remote.Servers.StandIn;
using Xunit;

namespace Remote.Tests
{
    /// <summary>The calnera Hub plug-in's connector and jobs against the hub server stand-in.</summary>
    [Collection("Browser statics")]
    public class HubConnectorTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "hub-" + Guid.NewGuid().ToString("N"));
        private readonly ElnoNoServerStandIn m_server = new ElnoNoServerStandIn();

        public HubConnectorTests()
        {
            Directory.CreateDirectory(m_folder);
            Browser.PreferencesService = new FilePreferencesService(Path.Combine(m_folder, "prefs.xml"));
            Browser.LocationService = new UserLocationService(Browser.PreferencesService, m_folder, m_folder, m_folder);
            // The application service the plug-in host registers for the download job.
            var services = new ServiceCollection();
            services.AddSingleton<IImageFormatService>(new ImageFormatService());
            Browser.ServiceProvider = services.BuildServiceProvider();
            m_server.Accounts["anna"] = "secret";
            m_server.Settings["TILESERVER_UPLOADMAXMB"] = "512";
        }

        public void Dispose()
        {
            m_server.Dispose();
            try { Directory.Delete(m_folder, true); } catch (IOException) { }
        }

        // The server is chosen by the hub preferences (its addresses), as the preference page sets them.
        private GalraTraConnector Connector(string password = "secret")
        {
            var address = m_server.BaseAddress + "/";
            return new GalraTraConnector(new VisiomHubPreferences
            {
                BaseAddress = address, ApiBaseAddress = address, Username = "anna", Password = password, DownloadDirectory = m_folder,
            });
        }

        [Fact]
        public void Log_in_gives_a_token_and_refusals_name_what_is_missing()
        {
            var connector = Connector();
            Assert.Equal(ConnectorState.Connected, connector.CheckConnectionState());
            Assert.False(string.IsNullOrEmpty(connector.Configuration.AccessToken));

            var wrong = Connector("wrong");
            Assert.Equal(ConnectorState.ConfigurationRequired, wrong.CheckConnectionState());
            Assert.Null(wrong.Configuration);

            Assert.Equal(ConnectorState.CredentialsRequired, Connector("").CheckConnectionState());
        }

        // The preference page only checks the credentials entered there; the live login stays.
        [Fact]
        public void Checking_a_wrong_password_keeps_the_live_login()
        {
            var connector = Connector();
            Assert.Equal(ConnectorState.Connected, connector.CheckConnectionState());

            Assert.NotEqual(200, connector.Login(connector.WebViewPreferences.ApiBaseAddress, "anna", "wrong", checkOnly: true));
            Assert.NotNull(connector.Configuration);
        }

        [Fact]
        public void Image_download_puts_the_image_and_its_metadata_into_the_download_folder()
        {
            m_server.Files["/files/cells.czi"] = Encoding.ASCII.GetBytes("image bytes");
            m_server.Files["/files/cells.metadata"] = Encoding.ASCII.GetBytes("<metadata/>");
            var dataset = new GalraTraDataset
            {
                Guid = "d1", Filename = "cells.czi", FileSizeBytes = 11, DownloadUrl = m_server.BaseAddress + "/files/cells.czi",
                MetaData = new GalraTraAsset { Filename = "cells.metadata", DownloadUrl = m_server.BaseAddress + "/files/cells.metadata" },
            };

            var job = (GalraTraDownloadJob)Connector().GetImageDownloadJob(new ImageDownloadInfo(dataset));
            Assert.Equal(JobResult.Success, job.run(new NullProgressMonitor()));

            var image = job.DownloadResults.Single().FilePath;
            Assert.Equal(Path.Combine(m_folder, "cells.czi"), Path.GetFullPath(image));
            Assert.Equal("image bytes", File.ReadAllText(image));
            Assert.Equal("<metadata/>", File.ReadAllText(Path.Combine(m_folder, "cells.metadata")));
        }

        [Fact]
        public void Image_upload_sends_the_image_and_its_objects_and_registers_them_as_one_dataset()
        {
            var image = Path.Combine(m_folder, "cells.czi");
            var objects = Path.Combine(m_folder, "cells.objects");
            File.WriteAllText(image, "image bytes");
            File.WriteAllText(objects, "objects");
            var info = new GalraTraUploadInfo { AssetType = AssetType.Picture, FilePath = image, Name = "cells", TileServerGUID = "d2", DatasetGroupGUID = "g1" };
            info.AuxillaryFiles["Objects"] = objects;

            var job = Connector().GetImageUploadJob(info);
            Assert.Equal(JobResult.Success, job.run(new NullProgressMonitor()));

            var paths = m_server.Datasets["d2"]["paths"].ToObject<string[]>();
            Assert.Equal(new[] { "cells.czi", "cells.objects" }, paths.Select(Path.GetFileName));
            Assert.Equal("objects", Encoding.ASCII.GetString(m_server.Uploads[paths[1]]));
        }

        [Fact]
        public void Upload_is_refused_when_the_file_exceeds_the_servers_limit()
        {
            m_server.Settings["TILESERVER_UPLOADMAXMB"] = "0";
            var pipeline = Path.Combine(m_folder, "cells.pipeline");
            File.WriteAllBytes(pipeline, new byte[2 << 20]);

            var job = Connector().GetPipelineUploadJob(new GalraTraUploadInfo { AssetType = AssetType.Pipeline, FilePath = pipeline });
            Assert.Equal(JobResult.Error, job.run(new NullProgressMonitor()));
            Assert.Contains("too large", job.ResultMessage);
            Assert.Empty(m_server.Pipelines);
        }

        [Fact]
        public void Pipeline_upload_names_the_pipeline_after_its_file_when_no_name_is_given()
        {
            var pipeline = Path.Combine(m_folder, "cells.pipeline");
            File.WriteAllText(pipeline, "<pipeline/>");

            var job = Connector().GetPipelineUploadJob(new GalraTraUploadInfo { AssetType = AssetType.Pipeline, FilePath = pipeline, Description = "nuclei" });
            Assert.Equal(JobResult.Success, job.run(new NullProgressMonitor()));

            var uploaded = m_server.Pipelines.Single();
            Assert.Equal("cells.pipeline", (string)uploaded["name"]);
            Assert.Equal("nuclei", (string)uploaded["description"]);
            Assert.Equal("<pipeline/>", Encoding.UTF8.GetString(Convert.FromBase64String((string)uploaded["content"])));
        }

        // The "calnera Hub" preference page: a server entered there is kept in the preferences
        // (without the Windows credential store, the password goes encrypted into the preferences)
        // and the hub service lists it with the same settings.
        [Fact]
        public void Server_entered_on_the_preference_page_is_listed_by_the_hub_service()
        {
            Browser.PreferencesService.getPreferencesRootNode(VisiomHubPreferences.HubPreferencesNodeKey)
                .setBoolean(VisiomHubPreferences.UseCredentialManagerKey, false);
            var page = new GalraTraPreferenceSettingsViewModel(new GalraTraConnector())
            {
                Alias = "lab", DisplayedBaseAddress = "https://hub.lab.example/#/", Username = "anna", Password = "secret", DownloadDirectory = m_folder,
            };
            Assert.Equal("https://", page.SelectedProtocol);
            Assert.Equal("https://hub.lab.example/", page.BaseAddress);
            Assert.True(page.HasChanges);

            page.SaveChanges();

            var server = (GalraTraConnector)new GalraTraService().GetServers().Single();
            Assert.Equal("lab", server.Preferences.Alias);
            Assert.Equal("https://hub.lab.example/", server.WebViewPreferences.BaseAddress);
            Assert.Equal("https://hub.lab.example/api/", server.WebViewPreferences.ApiBaseAddress);
            Assert.Equal("anna", server.WebViewPreferences.Username);
            Assert.Equal("secret", server.WebViewPreferences.Password);
            Assert.Equal(m_folder, server.Preferences.DownloadDirectory);
        }

        // By default the password of a server goes into the credential store, not the preferences,
        // and the hub service reads it back from there.
        [Fact]
        public void Server_password_is_kept_in_the_credential_store_by_default()
        {
            var page = new GalraTraPreferenceSettingsViewModel(new GalraTraConnector())
            {
                Alias = "store", DisplayedBaseAddress = "https://hub.store.example/#/", Username = "ben", Password = "vault", DownloadDirectory = m_folder,
            };
            page.SaveChanges();

            var server = (GalraTraConnector)new GalraTraService().GetServers().Single(s => ((GalraTraConnector)s).Preferences.Alias == "store");
            Assert.Equal("ben", server.WebViewPreferences.Username);
            Assert.Equal("vault", server.WebViewPreferences.Password);
        }
    }
}
