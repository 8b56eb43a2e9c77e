using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AITrainings.ariviscloud;
using calnera.browser.cloud;
using Remote.Servers.StandIn;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The upload of DL training data to the calnera cloud (006's cloud client, the steps of its
    /// upload job) against the cloud stand-in on loopback: a dataset, a registered file, the file's
    /// content sent to blob storage by its SAS address, and the processing status.
    /// </summary>
    public class CloudUploadTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "upload-" + Guid.NewGuid().ToString("N") + ".czi");

        public void Dispose() => File.Delete(m_file);

        /// <summary>The signed-in user: the stand-in's address and a token that stays valid.</summary>
        private sealed class SignedIn : IAuthenticationSupport
        {
            public SignedIn(string baseUrl, string token) { BaseUrl = baseUrl; AccessToken = token; }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public bool IsAuthenticated => true;
            public string Username => "user";
            public string BaseUrl { get; }
            public string AccessToken { get; }
            public Task EnsureAccessTokenIsValidAsync(CancellationToken token = default) => Task.CompletedTask;
            public Task<bool?> LoginAsync(CancellationToken token = default) => Task.FromResult<bool?>(true);
            public Task<bool> LogoutAsync() => Task.FromResult(true);
        }

        private sealed class Bytes : IProgress<long>
        {
            public long Last;
            public void Report(long value) => Last = value;
        }

        [Fact]
        public void UploadedImageReachesTheDatasetAndCountsAsProcessed()
        {
            byte[] content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("ZISRAWFILE", 100)));
            File.WriteAllBytes(m_file, content);
            using (var cloud = new CalneraCloudStandIn("token-1"))
            {
                var service = new CalneraCloudService(new SignedIn(cloud.BaseAddress, "token-1"));

                DatasetResponse dataset = service.CreateDatasetAsync(new CreateDatasetRequest { Name = "Nuclei" }).Result;
                Assert.Equal("Nuclei", dataset.Name);
                SasTokenResponse sas = service.AddFileToDatasetAsync(new CreateDatasetFileRequest { DatasetId = dataset.DatasetId, FileName = "image.czi" }).Result;
                Assert.False(service.AreFilesProcessedAsync(new[] { sas.FileId }).Result);

                var progress = new Bytes();
                Assert.True(service.UploadFileToAzureBlobAsync(sas.SasTokenUri + sas.SasToken, m_file, progress).Result);

                Assert.Equal(content, cloud.Blobs[sas.BlobFileName]);
                Assert.Equal(content.Length, progress.Last);
                Assert.True(service.AreFilesProcessedAsync(new[] { sas.FileId }).Result);
                Assert.Equal(dataset.DatasetId.ToString(), (string)Assert.Single(cloud.Files)["datasetId"]);
            }
        }

        [Fact]
        public void DatasetIsRefusedWithoutTheUsersToken()
        {
            using (var cloud = new CalneraCloudStandIn("token-1"))
            {
                var service = new CalneraCloudService(new SignedIn(cloud.BaseAddress, "expired"));
                var refused = Assert.Throws<AggregateException>(() => service.CreateDatasetAsync(new CreateDatasetRequest { Name = "Nuclei" }).Result);
                Assert.Contains("Unauthorized", refused.InnerException.Message);
                Assert.Empty(cloud.Datasets);
            }
        }
    }
}
