namespace ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100
{
    /// <summary>
    /// Represents an instance segmentation progress.
    /// </summary>
    public class InstanceSegmentationProgress
    {
        /// <summary>
        /// Gets or sets the status of instance segmentation.
        /// </summary>
        public InstanceSegmentationStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the progress of instance segmentation in percent.
        /// Value between 0.0 and 1.0.
        /// </summary>
        public double Progress { get; set; }

        /// <summary>
        /// Gets or sets the details of instance segmentation.
        /// </summary>
        public string Details { get; set; }
    }
}
