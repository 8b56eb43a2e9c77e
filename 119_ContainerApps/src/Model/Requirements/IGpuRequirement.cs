namespace ContainerApps.Model.Requirements
{
    /// <summary>
    /// The GPU Requirements interface.
    /// </summary>
    public interface IGpuRequirement : IRequirements
    {
        /// <summary>
        /// Gets a value indicating whether gets a value indicating whether GPU is required
        /// by a containerized model app.
        /// </summary>
        bool GpuRequired { get; }
    }
}
