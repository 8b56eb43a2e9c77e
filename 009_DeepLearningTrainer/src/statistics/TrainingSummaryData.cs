namespace DeepLearningTrainer.statistics
{
    using Newtonsoft.Json;

    /// <summary>
    /// Summary of the training data.
    /// </summary>
    internal class TrainingSummaryData
    {
        /// <summary>
        /// The number of epochs to train.
        /// </summary>
        [JsonProperty("totalEpochs")]
        public int TotalEpochs { get; set; }

        /// <summary>
        /// Number of classes.
        /// </summary>
        [JsonProperty("classCount")]
        public int ClassCount { get; set; }

        /// <summary>
        /// Live or optical slices.
        /// </summary>
        [JsonProperty("effectivePlaneCount")]
        public int EffectivePlaneCount { get; set; }

        /// <summary>
        /// Timepoints.
        /// </summary>
        [JsonProperty("effectiveTimepointCount")]
        public int EffectiveTimepointCount { get; set; }

        /// <summary>
        /// All planes with objects true/false.
        /// </summary>
        [JsonProperty("useAllPlanesWithObjects")]
        public bool UseAllPlanesWithObjects { get; set; }

        /// <summary>
        /// Number of channels.
        /// </summary>
        [JsonProperty("channelCount")]
        public int ChannelCount { get; set; }

        /// <summary>
        /// Continue Training true/false.
        /// </summary>
        [JsonProperty("continueTraining")]
        public bool ContinueTraining { get; set; }

        /// <summary>
        /// Gets or sets the batch size.
        /// </summary>
        [JsonProperty("batchSize")]
        public int BatchSize { get; set; }
    }
}
