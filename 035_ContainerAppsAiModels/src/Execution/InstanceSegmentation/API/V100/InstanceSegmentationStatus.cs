/*
 * States a segmentation run can report: idle, running, completed or error.
 */
namespace ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100
{
    /// <summary>
    ///   The  status.
    /// </summary>
    public enum InstanceSegmentationStatus
    {
        Idle,
        Running,
        Completed,
        Error,
    }
}
