namespace ContainerApps.Model.Requirements
{
    /// <summary>
    /// What a container app needs from the machine it runs on; each kind of requirement (for example
    /// <see cref="IGpuRequirement"/>) extends it.
    /// </summary>
    public interface IRequirements
    {
    }
}
