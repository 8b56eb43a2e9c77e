namespace AITrainings.ariviscloud;

/// <summary>
/// The training type codes the upload sends in <see cref="CreateDatasetRequest.TrainingType"/>
/// (and the cloud stand-in, stubs/Remote.Servers.StandIn, takes).
/// </summary>
internal static class TrainingType
{
    public const int SemanticSegmentation = 0;
    public const int InstanceSegmentation = 1;
}
