using System;
using System.Collections.Generic;
using ContainerApps.Model.API;
using ContainerApps.Model.Requirements;

namespace ContainerApps.Model
{
    /// <summary>
    /// Provides interface for accessing the metadata of containerized model-apps.
    /// </summary>
    public interface IContainerApp
    {
        /// <summary>
        /// Gets the type of the container app.
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Gets the unique identifier of the container app.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the base image name of the container image for the containerized app.
        /// </summary>
        string ImageName { get; }

        /// <summary>
        /// Gets the image tag of the container image for this container app.
        /// </summary>
        string ImageTag { get; }

        /// <summary>
        /// Gets the collection of API specifications of the container app.
        /// </summary>
        IEnumerable<IExposedApiSpec> Apis { get; }

        /// <summary>
        /// Gets the list of requirements of the container app.
        /// </summary>
        IRequirements Requirements { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the container image is available.
        /// </summary>
        bool IsImageAvailable { get; set; }
    }
}
