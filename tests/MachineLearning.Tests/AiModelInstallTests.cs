using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using ContainerApps.AiModels.Data;
using ContainerApps.AiModels.Factories;
using ContainerApps.AiModels.Repository;
using ContainerApps.AiModels.Zenrelio.Conversion;
using ContainerApps.AiModels.Zenrelio.Store;
using ContainerApps.Containers;
using ContainerApps.Docker.Factories;
using Newtonsoft.Json.Linq;
using Remote.Servers.StandIn;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// Installing an AI model of the store: the registry's model version is committed to the local
    /// model repository, which pulls its container image through the Docker engine (both stand-ins
    /// on loopback) with the store key and keeps the version beside the other installed models.
    /// </summary>
    public class AiModelInstallTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "aimodels-" + Guid.NewGuid().ToString("N"));

        public AiModelInstallTests() => Directory.CreateDirectory(m_folder);

        public void Dispose() => Directory.Delete(m_folder, true);

        [Fact]
        public void StoreModelIsInstalledWithItsImage()
        {
            using (var registry = new AiModelRegistryStandIn("key-1"))
            using (var engine = new DockerEngineStandIn())
            {
                registry.Models.Add(JObject.Parse(@"{
                    'id': '11111111-1111-1111-1111-111111111111', 'name': 'Nuclei', 'categories': ['segmentation'],
                    'versions': [{ 'id': '22222222-2222-2222-2222-222222222222', 'name': '1.0', 'imageName': 'models/nuclei', 'imageTag': '1.0',
                        'properties': {}, 'apis': [{ 'type': 'instancesegmentation', 'version': '1.2.0', 'port': 8000, 'inputs': [], 'outputs': [] }] }]
                }"));
                AiModelVersion offered = Assert.Single(new AiModelStore(registry.BaseAddress, () => "key-1", new ConversionService()).GetAll().Result);

                IContainerToolClient docker = DockerClientFactory.CreateAsync(DockerUrlConfigurationFactory.CreateRemote(engine.BaseAddress), () => false, CancellationToken.None).Result;
                var fileSystem = new FileSystem();
                IAiModelRepository installed = RepositoryFactory.CreateFileRepository(() => docker.ImageManager, fileSystem, fileSystem.DirectoryInfo.New(m_folder), ".aimodel");

                Assert.False(docker.ImageManager.DoesImageExistAsync("models/nuclei", "1.0", CancellationToken.None).Result);
                var messages = new System.Collections.Concurrent.ConcurrentQueue<string>();
                installed.CommitAsync(offered, "key-1", progress => messages.Enqueue(progress.Message), CancellationToken.None).Wait();
                // The engine's pull reports two layers, neither complete; progress arrives on the thread pool.
                SpinWait.SpinUntil(() => messages.Count == 4, 5000);
                Assert.Contains("Pulling container image: 0 of 2 layers complete.", messages);

                Assert.Equal("key-1", engine.Images["models/nuclei:1.0"]);
                AiModelVersion local = Assert.Single(installed.GetAllAsync().Result);
                Assert.Equal((offered.Id, "Nuclei", true), (local.Id, local.ParentModel.Name, local.IsImageAvailable));

                // The same version again is refused; the installed one stays.
                Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => installed.CommitAsync(offered, "key-1", _ => { }, CancellationToken.None).Wait()).InnerException);
                Assert.Single(Directory.GetFiles(m_folder, "*.aimodel"));
            }
        }
    }
}
