/*
 * Run payload adding optional Setup, which may stay null, to RunKeys.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Models;

public record RunSettings : RunKeys
{
	public string? Setup { get; init; }
}
