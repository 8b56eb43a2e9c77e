using System.Collections.Generic;

namespace ContainerApps.Model.API
{
    /// <summary>
    /// Exposed API sepecification.
    /// </summary>
    public interface IExposedApiSpec
    {
        /// <summary>
        /// Gets API type. Values can vary, standard is "OServing".
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Gets API version.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets API inputs specifications.
        /// </summary>
        IEnumerable<InputOutputSpecification> Inputs { get; }

        /// <summary>
        /// Gets API outputs specifications.
        /// </summary>
        IEnumerable<InputOutputSpecification> Outputs { get; }

        /// <summary>
        /// Gets API specific properties specifications.
        /// </summary>
        IDictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// REST OServing API specification.
    /// </summary>
    public interface IPortReachableApi : IExposedApiSpec
    {
        /// <summary>
        /// Port where API endpoints are being served
        /// inside Docker container.
        /// </summary>
        int Port { get; }
    }
}
