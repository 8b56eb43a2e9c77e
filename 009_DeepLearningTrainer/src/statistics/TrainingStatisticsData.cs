/*
 * JSON payload for a training usage event. It holds the training type, the summary and the GPU
 * description, and GPU is null when no device was resolved.
 */
namespace DeepLearningTrainer.statistics
{
    using Newtonsoft.Json;

    internal class TrainingStatisticsData
    {
        [JsonProperty("trainingType")]
        public string Type
        {
            get;
            set;
        }

        [JsonProperty("summary")]
        public TrainingSummaryData Summary
        {
            get;
            set;
        }

        [JsonProperty("gpu")]
        public GPUData GPU
        {
            get;
            set;
        }
    }
}
