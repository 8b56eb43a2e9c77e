/*
 * Names a run by a required Configuration string set at initialization.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;

public record RunKeys
{
    public required string Configuration { get; init; }
}
