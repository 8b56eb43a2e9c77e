using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100;
using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V110;
using ContainerApps.Model.API.REST;
using Refit;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.API.V120
{
    /// <summary>
    /// Version 1.2.0 adds per-run endpoints keyed by the returned run id, so several predictions
    /// can be tracked separately, unlike the single global progress of 1.0.0.
    /// </summary>
    [RestClient("instancesegmentation", "1.2.0")]
    public interface IInstanceSegmentationApiV120 : IInstanceSegmentationApiV110
    {
        /// <summary>
        ///   Start
        /// </summary>
        [Post("/stream-prediction/")]
        [Multipart("----MyGreatBoundary")]
        Task<PredictionRun> StartAsync([AliasAs("file")] StreamPart input, [AliasAs("roi")] List<int> roi, [AliasAs("plane")] IDictionary<string, List<int>> plane, [AliasAs("scene")] int? scene);

        /// <summary>
        ///   Gets progress on analysis of a file.
        /// </summary>
        /// <param name="id"></param>
        [Get("/stream-prediction/{id}/progress")]
        Task<InstanceSegmentationProgress> GetProgressAsync(Guid id);

        /// <summary>
        ///   Gets result.
        /// </summary>
        /// <param name="id"></param>
        [Get("/stream-prediction/{id}/result")]
        Task<Stream> GetResultAsync(Guid id);

        /// <summary>
        ///   Deletes the specified unit.
        /// </summary>
        /// <param name="id"></param>
        [Delete("/stream-prediction/{id}")]
        Task DeleteAsync(Guid id);
    }
}
