using System;
using System.Linq;
using System.Threading;
using Refit;
using Remote.Servers.StandIn;
using Xunit;
using Zenlelio.obneRo.AggregationServer.Upsert.RestApi;
using Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;
using Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests;

namespace Remote.Tests
{
    public class AggregationUpsertTests
    {
        // The aggregation storage's calls: upsert the run with its features and region, then the
        // statistics of each feature in the region, by the ids the server answered.
        [Fact]
        public void Upserts_run_features_regions_then_statistics()
        {
            using (var server = new AggregationServerStandIn())
            {
                var api = RestService.For<IAggregationServerUpsertRestApi>(server.BaseAddress);

                var result = api.UpsertRunFeaturesRegionsAsync("plate1/well A1", new UpsertRunFeaturesRegionsRequest
                {
                    Configuration = "cfg",
                    Setup = "setup",
                    Features = new[] { new FeatureSettings { Identifier = "Area", Value = "px" }, new FeatureSettings { Identifier = "Mean", Value = "ch1" } },
                    Regions = new[] { new RegionSettings { Region = "cells", Data = "{}" } },
                }, CancellationToken.None).Result;

                long regionId = result.Regions.First(x => x.Value.Region == "cells").Key;
                long areaId = result.Features.First(x => x.Value.Identifier == "Area").Key;
                api.UpsertStatisticsAsync("plate1/well A1", new UpsertStatisticsRequest
                {
                    Statistics = new[] { new Statistics { RegionId = regionId, FeatureId = areaId, Tag = "all", Count = 3, Sum = 6, Min = 1, Max = 3, Mean = 2, VarianceNumerator = 2 } },
                }, CancellationToken.None).Wait();

                var store = server.Paths["plate1/well A1"];
                Assert.Equal(result.RunId, store.Runs["cfg"]);
                Assert.Equal(2, result.Features.Count);
                var row = Assert.Single(store.Statistics);
                Assert.Equal(areaId, (long)row["featureId"]);
                Assert.Equal(2.0, (double)row["mean"]);
            }
        }

        [Fact]
        public void Statistics_of_an_unknown_region_fail_with_the_server_status()
        {
            using (var server = new AggregationServerStandIn())
            {
                var api = RestService.For<IAggregationServerUpsertRestApi>(server.BaseAddress);
                var ex = Assert.Throws<AggregateException>(() => api.UpsertStatisticsAsync("p", new UpsertStatisticsRequest
                {
                    Statistics = new[] { new Statistics { RegionId = 99, FeatureId = 98, Tag = "all", Count = 0, Sum = 0, Min = null, Max = null, Mean = null, VarianceNumerator = 0 } },
                }, CancellationToken.None).Wait());
                Assert.Equal(System.Net.HttpStatusCode.BadRequest, Assert.IsType<ApiException>(ex.InnerException).StatusCode);
            }
        }
    }
}
