/*
 * Models one page of the dataset listing as JSON, with the datasets under "data" and the paging
 * counters under "meta".
 */
using System.Text.Json.Serialization;

namespace AITrainings.ariviscloud;

internal class PagedDatasetMeta
{
    [JsonPropertyName("pageNumber")]
    public int PageNumber { get; set; }

    [JsonPropertyName("pageSize")]
    public int PageSize { get; set; }

    [JsonPropertyName("totalCount")]
    public int TotalCount { get; set; }
}

internal class PagedDatasetResponse
{
    [JsonPropertyName("data")]
    public List<DatasetResponse> Data { get; set; } = [];

    [JsonPropertyName("meta")]
    public PagedDatasetMeta Meta { get; set; } = new PagedDatasetMeta();

    // Convenience properties to keep existing code working
    [JsonIgnore]
    public List<DatasetResponse> Items => Data;
    /// <summary>
    /// If "meta" arrives as JSON null, Meta becomes null and these properties fall back to page 1,
    /// size 10 and a total of 0, the same defaults GetAllDatasetsAsync uses.
    /// </summary>
    [JsonIgnore]
    public int PageNumber => Meta?.PageNumber ?? 1;
    [JsonIgnore]
    public int PageSize => Meta?.PageSize ?? 10;
    [JsonIgnore]
    public int TotalCount => Meta?.TotalCount ?? 0;
}
