namespace AITrainings
{
    public enum FileUploadState
    {
        NotStarted,
        CreatingFileReference,
        UploadingFile,
        Completed,
        Failed
    }

    /// <summary>
    /// The explicit values keep the meaning of each option fixed if it is stored or sent as an
    /// integer.
    /// </summary>
    public enum DLTrainingOption
    {
        SemanticLocal = 0,
        SemanticCloud = 1,
        InstanceCloud = 2,
        // The trainer's (009) names: instance (panoptic, object) training runs in the cloud; its
        // segmentation training and the local core training are the semantic local one.
        PanopticLocal = InstanceCloud, Instance = InstanceCloud, ObjectTraining = InstanceCloud,
        SegmentationTraining = SemanticLocal, CoreTraining = SemanticLocal
    }
}
