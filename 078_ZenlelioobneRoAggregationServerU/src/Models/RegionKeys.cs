/*
 * Names a region by a required Region string set at initialization.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;

public record RegionKeys
{
    public required string Region { get; init; }
}
