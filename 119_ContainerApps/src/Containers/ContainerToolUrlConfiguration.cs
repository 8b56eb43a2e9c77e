namespace ContainerApps.Containers;

using System;

/// <summary>
/// Container configuration.
/// </summary>
internal class ContainerToolUrlConfiguration : IContainerToolUrlConfiguration
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerToolUrlConfiguration"/> class.
    /// </summary>
    /// <param name="configUrl">Container API URL.</param>
    /// <param name="baseUrl">Container host base URL.</param>
    /// <param name="isLocal">Value indicating if the container tool is local.</param>
    internal ContainerToolUrlConfiguration(string configUrl, string baseUrl, bool isLocal = true)
    {
        if (string.IsNullOrEmpty(configUrl))
        {
            throw new ArgumentNullException(nameof(configUrl));
        }

        if (string.IsNullOrEmpty(baseUrl))
        {
            throw new ArgumentNullException(nameof(baseUrl));
        }

        // isLocal defaults to true when the caller omits it.
        this.IsLocal = isLocal;
        this.ApiUrl = configUrl;
        // This is the base URL handed to each Container as its host URL.
        this.ContainersBaseUrl = baseUrl;
    }

    /// <inheritdoc/>
    public bool IsLocal { get; }

    /// <inheritdoc/>
    public string ApiUrl { get; }

    /// <inheritdoc/>
    public string ContainersBaseUrl { get; }
}
