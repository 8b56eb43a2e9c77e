using ContainerApps.Model.Requirements;

namespace ContainerApps.AiModels.Data
{
    /// <summary>
    /// Implementation of <see cref="IRequirements"/>.
    /// Contains AI model specific requirements.
    /// </summary>
    public class Requirements : IGpuRequirement
    {
        /// <inheritdoc/>
        public bool GpuRequired { get; set; }
    }
}
