/*
 * Upsert request for a run, carrying the run's settings and its feature and region settings.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests;

using System.Collections.Generic;
using Models;

public record UpsertRunFeaturesRegionsRequest : RunSettings
{
    public required IReadOnlyCollection<FeatureSettings> Features { get; init; }
    public required IReadOnlyCollection<RegionSettings> Regions { get; init; }
}
