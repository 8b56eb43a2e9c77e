using calnera.ImageAbstraction;
using calnera.objectstore.aggregation;
using Refit;
using Zenlelio.obneRo.AggregationServer.Upsert.RestApi;
using Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;
using Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests;

namespace calnera.analysisoperations.aggregatefeatures;

/// <summary>
/// Sends everything to the aggregation server and blocks on each request. Region removal and
/// old-run removal do nothing here.
/// </summary>
class RestAggregationStorage
     : IAggregationStorage
{
    private readonly IAggregationServerUpsertRestApi m_api;
    
    public RestAggregationStorage(string baseUrl)
    {
        m_api = RestService.For<IAggregationServerUpsertRestApi>(baseUrl);
    }

    public bool SupportRemoveRegion => false;

    public void AddOrUpdateStatistics(AggregationStatistics s)
    {
        // Non-finite values become null for min, max and mean, and 0 for sum, count and variance
        // numerator. For example, a NaN Mean is sent as null and an infinite Sum as 0.
        var statistics = new Statistics()
        {
            RegionId = s.Region.Id,
            FeatureId = s.Feature.Id,
            Tag = s.Tag,
            Min = !(double.IsNaN(s.Min) || double.IsInfinity(s.Min)) ? s.Min : null,
            Max = !(double.IsNaN(s.Max) || double.IsInfinity(s.Max)) ? s.Max : null,
            Mean = !(double.IsNaN(s.Mean) || double.IsInfinity(s.Mean)) ? s.Mean : null,
            Sum = !(double.IsNaN(s.Sum) || double.IsInfinity(s.Sum)) ? s.Sum : 0,
            Count = double.IsFinite((double)s.Count) ? s.Count : 0,
            VarianceNumerator = !(double.IsNaN(s.VarianceNumerator) || double.IsInfinity(s.VarianceNumerator)) ? s.VarianceNumerator : 0,
        };

        UpsertStatisticsRequest requestt = new()
        {
            Statistics = [ statistics ]
        };

        // This blocks, and a failed request surfaces as an AggregateException.
        m_api
            .UpsertStatisticsAsync(s.Region.Run.Identifier, requestt, CancellationToken.None)
            .Wait();
    }

    public void Dispose()
    {
        (m_api as IDisposable)?.Dispose();
    }

    public void Prepare(AggregationRegion region, IEnumerable<AggregationFeature> features)
    {
        var request = new UpsertRunFeaturesRegionsRequest()
        {
            Configuration = region.Run.Configuration,
            Setup = region.Run.Setup,
            Features = features.Select(f => new FeatureSettings() { Identifier = f.Identifier, Value = f.Value }).ToList(),
            Regions = [ new RegionSettings() {  Region = region.Region, Data = region.Data } ],
        };

        // The reply supplies the server ids. The region and each feature are matched by their
        // values, and First throws if the reply lacks a match.
        var result = m_api
            .UpsertRunFeaturesRegionsAsync(region.Run.Identifier, request, CancellationToken.None)
            .Result;

        region.Run.Id = result.RunId;
        region.Id = result.Regions.First(x => x.Value.Region == region.Region).Key;
        // features is enumerated twice, so it has to yield the same objects both times or the
        // assigned Ids are lost.
        foreach (var feature in features)
        {
            feature.Id = result.Features.First((x) => x.Value.Identifier == feature.Identifier && x.Value.Value == feature.Value).Key;
        }
    }

    public void RaiseAggregationStoreChanged(calnera.ImageAbstraction.IDocument document, long aggregationRunId, long regionId)
    {
         // do nothing here as we do not have valid aggregation ids
    }

    public void RemoveOldRuns(AggregationRun currentRun)
    {
        // do nothing, client side aggregation and upsert api will do this.
    }

    public void RemoveRegion(long regionId)
    {
        // Not supported for rest storage
    }
}
