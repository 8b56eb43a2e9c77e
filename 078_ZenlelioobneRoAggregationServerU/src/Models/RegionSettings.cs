/*
 * Region payload adding optional Data, which may stay null, to RegionKeys.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;

public record RegionSettings : RegionKeys
{
	public string? Data { get; init; }
}
