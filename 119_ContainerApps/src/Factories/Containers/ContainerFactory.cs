/*
 * Builds a new container for a container app. It first checks that the app's image exists, then
 * assembles directory mappings, one host port per port-reachable API, environment variables
 * including host API URLs, a GPU decision and a unique name into creation parameters. The
 * container manager creates the container and returns its id, which is wrapped in a Container that
 * shares the same port mappings, directory mapping and environment dictionary. The factory keeps
 * no per-call state; all tool access goes through the container tool client.
 */
namespace ContainerApps.Factories.Containers;

using ContainerApps.Checkers;
using ContainerApps.Containers;
using ContainerApps.Containers.Mappings;
using ContainerApps.Containers.Mappings.Directories;
using ContainerApps.Containers.Mappings.Ports;
using ContainerApps.Model;
using ContainerApps.Model.API;
using ContainerApps.Model.Requirements;
using ContainerApps.Resources;
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Container factory.
/// </summary>
public class ContainerFactory : IContainerFactory
{
    private readonly IContainerToolClient containerToolClient;
    private readonly string containerNamePrefix;
    private readonly IFileSystem fileSystem;
    private readonly Func<int> getFreeTcpPort;
    private readonly Func<bool> getMountGpuPreference;
    private readonly long sharedMemorySizeBytes;
    private const long sharedMemorySizeBytesDefault = 67108864L; // 64 MB shm size.

    /// <inheritdoc/>
    public ContainerFactory(IContainerToolClient containerToolClient, string containerNamePrefix, IFileSystem fileSystem, Func<int> getFreeTcpPort, Func<bool> getMountGpuPreference, long sharedMemorySizeBytes = sharedMemorySizeBytesDefault)
    {
        this.containerToolClient = containerToolClient ?? throw new ArgumentNullException(nameof(containerToolClient));
        this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        this.getFreeTcpPort = getFreeTcpPort ?? throw new ArgumentNullException(nameof(getFreeTcpPort));
        this.getMountGpuPreference = getMountGpuPreference ?? throw new ArgumentNullException(nameof(getMountGpuPreference));
        // No range check here; a negative value only fails later, when CreateAsync builds
        // ContainerCreationParameters, which rejects it.
        this.sharedMemorySizeBytes = sharedMemorySizeBytes;
        if (string.IsNullOrEmpty(containerNamePrefix))
        {
            throw new ArgumentNullException(nameof(containerNamePrefix));
        }

        this.containerNamePrefix = containerNamePrefix;
    }

    /// <summary>
    /// These three properties read through the client on every access rather than caching the
    /// managers or URL at construction.
    /// </summary>
    private IImageManager ImageManager => containerToolClient.ImageManager;

    private IContainerManager ContainerManager => containerToolClient.ContainerManager;

    private string ContainerBaseUrl => containerToolClient.UrlConfiguration.ContainersBaseUrl;

    /// <inheritdoc/>
    public async Task<IContainer> CreateAsync(IContainerApp containerApp, ContainerCreationArguments creationArguments, CancellationToken cancellationToken)
    {
        string imageName = containerApp.ImageName;
        string imageTag = containerApp.ImageTag;
        if (!(await ImageManager.DoesImageExistAsync(imageName, imageTag, cancellationToken).ConfigureAwait(false)))
        {
            throw new InvalidOperationException(ResourceStrings.ImageNotAvailable);
        }

        // The drive lookup is passed as a delegate, so drives are queried by the mapping itself
        // rather than here.
        WindowsToUnixDirectoryMapping directoryMappings = new (creationArguments.DirectoriesToMap, fileSystem, fileSystem.DriveInfo.GetDrives);
        IEnumerable<ContainerPortMapping> portMappings = GetPortMappings(containerApp);
        IDictionary<string, string> envVariables = creationArguments.EnvironmentVariables;
        // Writes into the caller's own EnvironmentVariables dictionary. With a standard
        // Dictionary, Add throws if a host API name is already a variable, which includes reusing
        // the same arguments object for a second call.
        AddHostApisToEnvVariables(envVariables, creationArguments.HostApis);
        bool mountGpu = MustGpuBeMounted(containerApp);
        // For prefix "app" this gives "app_<app id>_<new guid>"; the fresh guid keeps names unique
        // even for repeated creations of one app.
        string containerName = containerNamePrefix + "_" + containerApp.Id.ToString() + "_" + Guid.NewGuid().ToString();
        ContainerCreationParameters creationParameters = new (imageName, imageTag, containerName, mountGpu, portMappings, creationArguments.EnvironmentVariables, directoryMappings, sharedMemorySizeBytes, creationArguments.Commands);
        string id = await ContainerManager.CreateContainerAsync(creationParameters, cancellationToken);
        // Receives the same dictionary that now holds the host API entries, so cache lookups that
        // compare environment variables see those entries too.
        return new Container(id, ContainerBaseUrl, containerApp, ContainerManager, portMappings, directoryMappings, creationArguments.EnvironmentVariables);
    }

    private void AddHostApisToEnvVariables(IDictionary<string, string> envVariables, IDictionary<string, string> hostApis)
    {
        foreach (KeyValuePair<string, string> hostApi in hostApis)
        {
            envVariables.Add(hostApi.Key, containerToolClient.MapHostUrl(hostApi.Value));
        }
    }

    /// <summary>
    /// Checks the container tool configuration and the user preferences to decide whether the GPU must be mounted or not.
    /// </summary>
    internal bool MustGpuBeMounted(IContainerApp containerApp)
    {
        CheckerResult gpuCheck = containerToolClient.CheckIfGpuCanBeMounted();
        bool gpuRequired = (containerApp.Requirements as IGpuRequirement)?.GpuRequired == true;

        // A required GPU that the tool cannot mount fails with the check's reason, or an empty
        // message if none is given.
        if (!gpuCheck.IsGood && gpuRequired)
        {
            throw new GpuMountingException(gpuCheck.FailReason ?? string.Empty);
        }

        // A required GPU the user has opted out of also fails.
        if (!getMountGpuPreference() && gpuRequired)
        {
            throw new GpuMountingException(ResourceStrings.GPUNotMounted);
        }

        // Otherwise mounting needs both a good check and the preference. For example, a good check
        // with the preference off gives false, and so does a failed check with the preference on
        // and no requirement. The preference delegate may run twice per call.
        return gpuCheck.IsGood && getMountGpuPreference();
    }

    /// <summary>
    /// Gets the port mappings.
    /// </summary>
    /// <param name="containerApp">Container app.</param>
    /// <returns>Port mappings.</returns>
    internal IEnumerable<ContainerPortMapping> GetPortMappings(IContainerApp containerApp)
    {
        List<ContainerPortMapping> portMappings = new ();
        // Only APIs implementing IPortReachableApi get a mapping; other APIs expose no port.
        IEnumerable<int> containerPorts = containerApp.Apis.OfType<IPortReachableApi>().Select(a => a.Port);
        foreach (int containerPort in containerPorts)
        {
            // Every container port gets its own freshly requested host port. For ports 80 and
            // 8080, getFreeTcpPort is called twice, giving two mappings.
            int hostPort = getFreeTcpPort();
            portMappings.Add(new ContainerPortMapping(hostPort, containerPort));
        }

        return portMappings;
    }
}
