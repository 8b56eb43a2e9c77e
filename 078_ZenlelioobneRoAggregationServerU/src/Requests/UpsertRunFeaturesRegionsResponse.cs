/*
 * Upsert result holding the run's RunId, with feature keys and region keys each stored against a
 * long number.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests;

using Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;

using System.Collections.Generic;

public record UpsertRunFeaturesRegionsResponse
{
    public required long RunId { get; init; }
    public required IReadOnlyDictionary<long, FeatureKeys> Features { get; init; }
    public required IReadOnlyDictionary<long, RegionKeys> Regions { get; init; }
}
