namespace ContainerApps.Containers;

using ContainerApps.Containers.Mappings.Directories;
using ContainerApps.Containers.Mappings.Ports;
using System;
using System.Collections.Generic;

/// <summary>
/// Container creation parameters.
/// </summary>
public record ContainerCreationParameters
{
    private readonly string imageName;
    private readonly string imageTag;
    private readonly string containerName;
    private readonly bool mountGpu;
    private readonly WindowsToUnixDirectoryMapping directoryMapping;
    private readonly IEnumerable<ContainerPortMapping> portMappings;
    private readonly IDictionary<string, string> environmentVariables;
    private readonly long sharedMemorySizeBytes;
    private readonly List<string> commands;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerCreationParameters"/> class.
    /// </summary>
    /// <param name="imageName">Image name.</param>
    /// <param name="imageTag">Image tag.</param>
    /// <param name="containerName">Container name.</param>
    /// <param name="mountGpu">GPU mounting option.</param>
    /// <param name="portMappings">Port mappings.</param>
    /// <param name="environmentVariables">Environment variables.</param>
    /// <param name="directoryMapping">Directory mapping.</param>
    /// <param name="sharedMemorySizeBytes">Shared memory size in bytes.</param>
    /// <param name="commands">Container commands.</param>
    public ContainerCreationParameters(string imageName, string imageTag, string containerName, bool mountGpu, IEnumerable<ContainerPortMapping> portMappings, IDictionary<string, string> environmentVariables, WindowsToUnixDirectoryMapping directoryMapping, long sharedMemorySizeBytes, List<string> commands)
    {
        // Empty strings are rejected too, and reported as ArgumentNullException.
        if (string.IsNullOrEmpty(imageName))
        {
            throw new ArgumentNullException(nameof(imageName));
        }

        if (string.IsNullOrEmpty(imageTag))
        {
            throw new ArgumentNullException(nameof(imageTag));
        }

        if (string.IsNullOrEmpty(containerName))
        {
            throw new ArgumentNullException(nameof(containerName));
        }

        // Zero is accepted; only negative sizes are rejected.
        if (sharedMemorySizeBytes < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(sharedMemorySizeBytes), "Value must not be negative.");
        }

        this.imageName = imageName;
        this.imageTag = imageTag;
        this.containerName = containerName;
        this.mountGpu = mountGpu;
        // Collections and the mapping are kept by reference with no null checks, so later changes
        // by the caller are visible here.
        this.directoryMapping = directoryMapping;
        this.portMappings = portMappings;
        this.environmentVariables = environmentVariables;
        this.sharedMemorySizeBytes = sharedMemorySizeBytes;
        this.commands = commands;
    }

    /// <summary>
    /// Gets <see cref="imageName"/>.
    /// </summary>
    public string ImageName
    {
        get
        {
            return this.imageName;
        }
    }

    /// <summary>
    /// Gets <see cref="imageTag"/>.
    /// </summary>
    public string ImageTag
    {
        get
        {
            return this.imageTag;
        }
    }

    /// <summary>
    /// Gets <see cref="containerName"/>.
    /// </summary>
    public string ContainerName
    {
        get
        {
            return this.containerName;
        }
    }

    /// <summary>
    /// Gets <see cref="mountGpu"/>.
    /// </summary>
    public bool MountGpu
    {
        get
        {
            return this.mountGpu;
        }
    }

    /// <summary>
    /// Gets <see cref="directoryMapping"/>.
    /// </summary>
    public WindowsToUnixDirectoryMapping DirectoryMapping
    {
        get
        {
            return this.directoryMapping;
        }
    }

    /// <summary>
    /// Gets <see cref="portMappings"/>.
    /// </summary>
    public IEnumerable<ContainerPortMapping> PortMappings
    {
        get
        {
            return this.portMappings;
        }
    }

    /// <summary>
    /// Gets <see cref="environmentVariables"/>.
    /// </summary>
    public IDictionary<string, string> EnvironmentVariables
    {
        get
        {
            return this.environmentVariables;
        }
    }

    /// <summary>
    /// Gets <see cref="sharedMemorySizeBytes"/>.
    /// </summary>
    public long SharedMemorySizeBytes
    {
        get
        {
            return this.sharedMemorySizeBytes;
        }
    }

    /// <summary>
    /// Gets <see cref="commands"/>.
    /// </summary>
    public List<string> Commands
    {
        get
        {
            return this.commands;
        }
    }
}
