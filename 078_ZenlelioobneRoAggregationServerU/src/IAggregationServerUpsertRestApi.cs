using Refit;

using Zenlelio.obneRo.AggregationServer.Upsert.RestApi.Requests;

namespace Zenlelio.obneRo.AggregationServer.Upsert.RestApi;

/// <summary>
///     A REST API for upserting data to the database.
/// </summary>
public interface IAggregationServerUpsertRestApi
{
    /// <summary>
    ///     Upserts the <see cref="Models.Statistics" />.
    /// </summary>
    /// <param name="path">The path for which the <see cref="Models.Statistics" />shall be created or updated.</param>
    /// <param name="request">The request containing the <see cref="Models.Statistics" />.</param>
    /// <param name="cancellationToken">Used for cooperative cancellation of the request.</param>
    /// <returns>A <see cref="Task" /> that completes when the corresponding request was completed.</returns>
    [Put(AggregationServerUpsertRoutes.RoutePrefix + "/" + AggregationServerUpsertRoutes.UpsertStatisticsRoute)]
    public Task UpsertStatisticsAsync([AliasAs("path")] string path, [Body(BodySerializationMethod.Serialized)] UpsertStatisticsRequest? request, CancellationToken cancellationToken);

    /// <summary>
    ///     Upserts the <see cref="Models.RunFeaturesRegions" />.
    /// </summary>
    /// <param name="path">The path for which the <see cref="Models.RunFeaturesRegions" />shall be created or updated.</param>
    /// <param name="request">The request containing the <see cref="Models.RunFeaturesRegions" />.</param>
    /// <param name="cancellationToken">Used for cooperative cancellation of the request.</param>
    /// <returns>A <see cref="Task" /> that completes when the corresponding request was completed.</returns>
    [Put(AggregationServerUpsertRoutes.RoutePrefix + "/" + AggregationServerUpsertRoutes.UpsertRunFeaturesRegionsRoute)]
    public Task<UpsertRunFeaturesRegionsResponse> UpsertRunFeaturesRegionsAsync([AliasAs("path")] string path, [Body(BodySerializationMethod.Serialized)] UpsertRunFeaturesRegionsRequest request,
                                                                                CancellationToken cancellationToken);
}

/// <summary>
///     The routes of <see cref="IAggregationServerUpsertRestApi" /> (constants in an interface need a newer runtime).
/// </summary>
public static class AggregationServerUpsertRoutes
{
    /// <summary>
    ///     The overall route of the API.
    /// </summary>
    public const string RoutePrefix = "/api/v1";

    /// <summary>
    ///     The route that shall be used for the <see cref="IAggregationServerUpsertRestApi.UpsertStatisticsAsync(string, UpsertStatisticsRequest?, CancellationToken)" /> action.
    /// </summary>
    public const string UpsertStatisticsRoute = "{path}/statistics";

    /// <summary>
    ///     The route that shall be used for the <see
    ///         cref="IAggregationServerUpsertRestApi.UpsertRunFeaturesRegionsAsync(string, UpsertRunFeaturesRegionsRequest, CancellationToken)" />
    ///     action.
    /// </summary>
    public const string UpsertRunFeaturesRegionsRoute = "{path}/run-features-regions";
}
