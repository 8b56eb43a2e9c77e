using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AITrainings;
using AITrainings.ariviscloud;
using calnera.browser.cloud;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using Newtonsoft.Json.Linq;
using Remote.Servers.StandIn;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The upload of DL training data to the calnera cloud (006's upload job with its cloud client)
    /// against the cloud stand-in on loopback: a dataset, a registered file, the file's content sent
    /// to blob storage by its SAS address, and the wait for the processing status.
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

        private UploadDataSetsJob UploadJob(CalneraCloudStandIn cloud, string token) =>
            new UploadDataSetsJob(new CalneraCloudService(new SignedIn(cloud.BaseAddress, token)),
                new UploadToCloudSettings { Document = null, DatasetName = "Nuclei", ImageSets = new string[0], Channels = new int[0] })
            {
                TempFileInfos = new[] { new ImageSetUploadInfo(m_file) }
            };

        [Fact]
        public void UploadJobCreatesTheDatasetAndSendsTheImage()
        {
            byte[] content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("ZISRAWFILE", 100)));
            File.WriteAllBytes(m_file, content);
            using (var cloud = new CalneraCloudStandIn("token-1"))
            {
                UploadDataSetsJob job = UploadJob(cloud, "token-1");

                Assert.Equal(JobResult.Finished, JobRunner.RunJob(job, new NullProgressMonitor()));

                JObject dataset = Assert.Single(cloud.Datasets);
                Assert.Equal("Nuclei", (string)dataset["name"]);
                Assert.Equal(TrainingType.InstanceSegmentation, (int)dataset["trainingType"]);
                JObject file = Assert.Single(cloud.Files);
                Assert.Equal(Path.GetFileName(m_file), (string)file["fileName"]);
                Assert.Equal(content, Assert.Single(cloud.Blobs).Value);
                Assert.Equal(cloud.BaseAddress + "/datasets/" + (string)file["datasetId"], job.LinkToData);
                Assert.Null(job.Error);
                UploadEntry image = Assert.Single(job.TempFileInfos).ImageFile;
                Assert.Equal(FileUploadState.Completed, image.State);
                Assert.Equal(1.0, image.Progress);
            }
        }

        [Fact]
        public void UploadJobFailsWhenTheDatasetIsRefused()
        {
            File.WriteAllBytes(m_file, new byte[] { 1, 2, 3 });
            using (var cloud = new CalneraCloudStandIn("token-1"))
            {
                UploadDataSetsJob job = UploadJob(cloud, "expired");

                Assert.Equal(JobResult.Failed, JobRunner.RunJob(job, new NullProgressMonitor()));

                Assert.Equal("Failed to create dataset.", job.Error);
                Assert.Null(job.LinkToData);
                Assert.Empty(cloud.Datasets);
                Assert.Empty(cloud.Files);
            }
        }
    }
}
