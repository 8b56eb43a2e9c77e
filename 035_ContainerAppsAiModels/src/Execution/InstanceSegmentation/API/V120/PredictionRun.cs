using System;
using System.Text.Json.Serialization;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.API.V120
{
    /// <summary>
    /// Prediction run from the instance segmentation container service.
    /// </summary>
    public class PredictionRun
    {
        /// <summary>
        /// Gets or sets the run's id.
        /// </summary>
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
    }
}
