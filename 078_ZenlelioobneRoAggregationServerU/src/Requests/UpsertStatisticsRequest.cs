/*
 * Request body carrying a required read-only collection of Statistics entries.
 */
namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests;

using System.Collections.Generic;
using Models;

public record UpsertStatisticsRequest
{
    public required IReadOnlyCollection<Statistics> Statistics { get; init; }
}
