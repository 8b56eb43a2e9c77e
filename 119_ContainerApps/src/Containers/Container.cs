namespace ContainerApps.Containers;

using ContainerApps.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Container.
/// </summary>
public class Container : IContainer
{
    /// <summary>
    /// Container ID.
    /// </summary>
    private readonly string id;

    /// <summary>
    /// Container host URL.
    /// </summary>
    private readonly string hostUrl;

    /// <summary>
    /// Container app.
    /// </summary>
    private readonly IContainerApp containerApp;

    /// <summary>
    /// Container manager.
    /// </summary>
    private readonly IContainerManager containerManager;

    /// <summary>
    /// Container port mappings.
    /// </summary>
    private readonly IEnumerable<Mappings.Ports.ContainerPortMapping> portMappings;

    /// <summary>
    /// Container directory mapping.
    /// </summary>
    private readonly Mappings.IDirectoryMapping? directoryMapping;

    /// <summary>
    /// Container environment variables.
    /// </summary>
    private readonly IDictionary<string, string> environmentVariables = new Dictionary<string, string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="Container"/> class.
    /// </summary>
    /// <param name="id">Container ID.</param>
    /// <param name="hostUrl">Host URL to access the container.</param>
    /// <param name="containerApp">Container app.</param>
    /// <param name="containerManager">Container manager.</param>
    internal Container(string id, string hostUrl, IContainerApp containerApp, IContainerManager containerManager)
    {
        // Null and empty IDs are both rejected, since every manager call is keyed by this ID.
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        this.id = id;
        this.hostUrl = hostUrl;
        this.containerApp = containerApp ?? throw new ArgumentNullException(nameof(containerApp));
        this.containerManager = containerManager ?? throw new ArgumentNullException(nameof(containerManager));
        // This constructor leaves no directory mapping (null) and an empty variable dictionary, so
        // cache matching with any requested directory fails for it.
        this.portMappings = Array.Empty<Mappings.Ports.ContainerPortMapping>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Container"/> class.
    /// </summary>
    /// <param name="id">Container ID.</param>
    /// <param name="hostUrl">Host URL to access the container.</param>
    /// <param name="containerApp">Container app.</param>
    /// <param name="containerManager">Container manager.</param>
    /// <param name="portMappings">Port mappings.</param>
    /// <param name="directoryMapping">Directory mapping.</param>
    /// <param name="environmentVariables">Environment variables.</param>
    internal Container(
        string id,
        string hostUrl,
        IContainerApp containerApp,
        IContainerManager containerManager,
        IEnumerable<Mappings.Ports.ContainerPortMapping> portMappings,
        Mappings.IDirectoryMapping? directoryMapping,
        IDictionary<string, string> environmentVariables)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        this.id = id;
        this.hostUrl = hostUrl;
        this.containerApp = containerApp ?? throw new ArgumentNullException(nameof(containerApp));
        this.containerManager = containerManager ?? throw new ArgumentNullException(nameof(containerManager));
        // Stored by reference with no null check; the factory passes the same dictionary it
        // filled.
        this.portMappings = portMappings;
        // Null is allowed; cache matching treats a null mapping as mounting nothing.
        this.directoryMapping = directoryMapping;
        // This replaces the field initializer, so a null argument leaves EnvironmentVariables
        // null.
        this.environmentVariables = environmentVariables;
    }

    /// <inheritdoc/>
    public IContainerApp App => containerApp;

    /// <inheritdoc/>
    public string HostUrl => hostUrl;

    /// <inheritdoc/>
    public IEnumerable<Mappings.Ports.ContainerPortMapping> PortMappings => portMappings;

    /// <inheritdoc/>
    public IDictionary<string, string> EnvironmentVariables => environmentVariables;

    /// <inheritdoc/>
    public Mappings.IDirectoryMapping? DirectoryMapping => directoryMapping;

    /// <inheritdoc/>
    public async Task<ContainerState> GetContainerStateAsync(CancellationToken cancellationToken) => await containerManager.GetContainerStateAsync(id, cancellationToken);

    /// <inheritdoc/>
    public async Task<Stream> GetContainerLogsAsync(CancellationToken cancellationToken) => await containerManager.GetContainerLogsAsync(id, cancellationToken);

    /// <inheritdoc/>
    public async Task StartAsync(CancellationToken cancellationToken) => await containerManager.StartContainerAsync(id, cancellationToken);

    /// <inheritdoc/>
    public async Task StopAsync() => await containerManager.StopContainerAsync(id);
}
