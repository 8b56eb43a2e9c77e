namespace ContainerApps.Factories.Containers;

using ContainerApps.Containers;
using ContainerApps.Containers.Mappings;
using ContainerApps.Containers.Mappings.Directories;
using ContainerApps.Resources;
using System;
using System.Collections.Generic;

/// <summary>
/// Container creation arguments.
/// </summary>
public record ContainerCreationArguments
{
    /// <summary>
    /// Mapped directories.
    /// </summary>
    private readonly IDictionary<string, DirectoryConfigurationParameters> directoriesToMap;

    /// <summary>
    /// Container commands.
    /// </summary>
    private readonly List<string> commands;

    /// <summary>
    /// Environment variables.
    /// </summary>
    private readonly IDictionary<string, string> environmentVariables;

    /// <summary>
    /// API name (e.g. "CustomVisionApi") mapped to its URL (e.g. "http://localhost:54321/api/v1").
    /// </summary>
    private readonly IDictionary<string, string> hostApis;

    /// <summary>
    /// Getter for the <see cref="directoriesToMap"/> field.
    /// </summary>
    public IDictionary<string, DirectoryConfigurationParameters> DirectoriesToMap
    {
        get
        {
            // The dictionary is handed out by reference, so callers fill it in place; the field is
            // readonly but its contents are not.
            return directoriesToMap;
        }
    }

    /// <summary>
    /// Getter for the <see cref="commands"/> field.
    /// </summary>
    public List<string> Commands
    {
        get
        {
            return commands;
        }
    }

    /// <summary>
    /// Getter for the <see cref="environmentVariables"/> field.
    /// </summary>
    public IDictionary<string, string> EnvironmentVariables
    {
        get
        {
            // These variables are also read by cache matching and by the factory, which adds host
            // API entries to this same dictionary.
            return environmentVariables;
        }
    }

    /// <summary>
    /// Getter for the <see cref="hostApis"/> field.
    /// </summary>
    public IDictionary<string, string> HostApis
    {
        get
        {
            return hostApis;
        }
    }

    /// <inheritdoc/>
    public ContainerCreationArguments()
    {
        // Every collection starts empty and is never null, so consumers can enumerate without null
        // checks.
        directoriesToMap = new Dictionary<string, DirectoryConfigurationParameters>();
        commands = new List<string>();
        environmentVariables = new Dictionary<string, string>();
        // Keys become environment variable names when a container is created, so they must not
        // clash with keys in environmentVariables.
        hostApis = new Dictionary<string, string>();
    }
}
