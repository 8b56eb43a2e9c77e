/*
 * Extends the 1.0.0 client with a start call that posts a list of payloads to the
 * region-of-interest prediction route instead of a single payload.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100;
using ContainerApps.Model.API.REST;

using Refit;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.API.V110
{
    /// <summary>
    /// Uses the same client name as the 1.0.0 interface, tagged as version 1.1.0.
    /// </summary>
    [RestClient("instancesegmentation", "1.1.0")]
    public interface IInstanceSegmentationApiV110 : IInstanceSegmentationApi
    {
        /// <summary>
        ///   Start
        /// </summary>
        /// <param name="payload">Payload</param>
        /// <returns></returns>
        [Post("/prediction-roi/")]
        Task StartAsync([Body] List<InstanceSegmentationPayload> payload);
    }
}
