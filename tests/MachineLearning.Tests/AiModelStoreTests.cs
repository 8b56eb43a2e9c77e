using System;
using System.Linq;
using ContainerApps.AiModels.Zenrelio.Conversion;
using ContainerApps.AiModels.Zenrelio.Store;
using ContainerApps.Model.API.REST;
using ContainerApps.Model.Requirements;
using Newtonsoft.Json.Linq;
using Refit;
using Remote.Servers.StandIn;
using Xunit;

namespace MachineLearning.Tests
{
    public class AiModelStoreTests
    {
        private static AiModelRegistryStandIn Registry()
        {
            var registry = new AiModelRegistryStandIn("key-1");
            registry.Models.Add(JObject.Parse(@"{
                'id': '11111111-1111-1111-1111-111111111111', 'name': 'Nuclei', 'categories': ['segmentation'],
                'versions': [{
                    'id': '22222222-2222-2222-2222-222222222222', 'name': '1.0', 'imageName': 'models/nuclei', 'imageTag': '1.0',
                    'properties': { 'GpuRequired': 'true', 'ClassNames': 'nucleus' },
                    'apis': [{ 'type': 'instancesegmentation', 'version': '1.2.0', 'port': 8000, 'inputs': [], 'outputs': [] }]
                }]
            }"));
            return registry;
        }

        // The model store of the AI model dialog: the registry's models, each version with its
        // container image, requirements and API, under the model it belongs to.
        [Fact]
        public void Store_lists_the_registrys_model_versions()
        {
            using (var registry = Registry())
            {
                var store = new AiModelStore(registry.BaseAddress, () => "key-1", new ConversionService());

                var version = Assert.Single(store.GetAll().Result);

                Assert.Equal("Nuclei", version.ParentModel.Name);
                Assert.Equal(("models/nuclei", "1.0"), (version.ImageName, version.ImageTag));
                Assert.True(((IGpuRequirement)version.Requirements).GpuRequired);
                Assert.False(version.Properties.ContainsKey("GpuRequired"));
                var api = (RestApiSpec)Assert.Single(version.Apis);
                Assert.Equal(("instancesegmentation", 8000), (api.Type, api.Port));
            }
        }

        [Fact]
        public void Store_without_the_right_key_is_refused()
        {
            using (var registry = Registry())
            {
                var store = new AiModelStore(registry.BaseAddress, () => "other", new ConversionService());

                var refused = Assert.Throws<AggregateException>(() => store.GetAll().Result);
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, Assert.IsAssignableFrom<ApiException>(refused.InnerException).StatusCode);
            }
        }
    }
}
