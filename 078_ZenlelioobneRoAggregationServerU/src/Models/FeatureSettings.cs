/*
 * Feature payload with the same required Identifier and Value as FeatureKeys.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;

public record FeatureSettings : FeatureKeys {}
