using System.Threading.Tasks;

using ContainerApps.Model.API.REST;

using Refit;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100
{
    /// <summary>
    /// Version 1.0.0 of the instance segmentation service, exposing one run at a time with no run
    /// id on progress or cancel.
    /// </summary>
    [RestClient("instancesegmentation", "1.0.0")]
    public interface IInstanceSegmentationApi : IRestClient
    {
        /// <summary>
        ///   Start
        /// </summary>
        /// <param name="payload">Payload</param>
        /// <returns></returns>
        [Post("/prediction")]
        Task StartAsync([Body] InstanceSegmentationPayload payload);

        /// <summary>
        ///   Get progress.
        /// </summary>
        /// <returns></returns>
        [Get("/progress")]
        Task<InstanceSegmentationProgress> GetProgressAsync();

        /// <summary>
        ///   Cancels the unit analysis
        /// </summary>
        /// <returns></returns>
        [Post("/cancel")]
        Task<InstanceSegmentationProgress> CancelAsync();
    }
}
