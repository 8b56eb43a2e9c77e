/*
 * Names a feature by Identifier and Value, both required at initialization.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;

public record FeatureKeys
{
    public required string Identifier { get; init; }
    public required string Value { get; init; }
}
