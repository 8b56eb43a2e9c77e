namespace ContainerApps.Factories.Containers;

using ContainerApps.Containers;
using ContainerApps.Containers.Mappings.Directories;
using ContainerApps.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Container caching factory. Caches previously created containers and returns them whenever the application
/// requests for a container with the same image and creation arguments.
/// </summary>
public class ContainerCachingFactory : IContainerCachingFactory
{
    /// <summary>
    /// Keys are fresh GUIDs made on insert, so they only identify a cache entry for later removal;
    /// lookups match on app ID and settings instead.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, IContainer> cache;
    private readonly IContainerFactory containerFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerCachingFactory"/> class.
    /// </summary>
    /// <param name="containerFactory">Container factory used to create containers when they can't be found in the cache.</param>
    public ContainerCachingFactory(IContainerFactory containerFactory)
        : this(containerFactory, new ConcurrentDictionary<Guid, IContainer>())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ContainerCachingFactory"/> class.
    /// </summary>
    /// <param name="containerFactory">Container factory used to create containers when they can't be found in the cache.</param>
    /// <param name="cache">Container caching structure to use.</param>
    internal ContainerCachingFactory(IContainerFactory containerFactory, ConcurrentDictionary<Guid, IContainer> cache)
    {
        this.containerFactory = containerFactory ?? throw new ArgumentNullException(nameof(containerFactory));
        // The cache is taken as given with no null check; a null here fails on first use, not at
        // construction.
        this.cache = cache;
    }

    /// <inheritdoc/>
    public IEnumerable<IContainer> GetCachedContainers(Guid containerAppId) => cache.Values.Where(c => c.App.Id == containerAppId);

    /// <inheritdoc/>
    public async Task<IContainer> GetContainerAsync(IContainerApp containerApp, ContainerCreationArguments creationArguments, CancellationToken cancellationToken)
    {
        // A cache hit is returned as is; no new container is created and the caller's arguments
        // are not applied to it.
        IContainer? container = await SearchInCache(containerApp, creationArguments, cancellationToken);
        if (container == null)
        {
            container = await containerFactory.CreateAsync(containerApp, creationArguments, cancellationToken);
            // Two concurrent calls that both miss will each create and cache a container; the GUID
            // key means TryAdd never collides.
            cache.TryAdd(Guid.NewGuid(), container);
        }

        return container;
    }

    /// <inheritdoc/>
    public async Task StopCachedContainersAsync()
    {
        // One failing stop ends the loop, so containers after it are not stopped, but the finally
        // block still empties the cache.
        try
        {
            foreach (IContainer container in cache.Values)
            {
                await container.StopAsync();
            }
        }
        catch
        {
            // Catch exceptions if stopping containers fail so the cache is cleared in any case.
        }
        finally
        {
            // Clearing drops every entry whether or not its stop succeeded, so later requests
            // always create new containers.
            cache.Clear();
        }
    }

    /// <summary>
    /// Performs a search in the cache to get a container with the same app and creation arguments.
    /// </summary>
    /// <param name="containerApp">Container app.</param>
    /// <param name="creationArguments">Container creation arguments.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A awaitable task that returns <see cref="IContainer"/>. If <value>null</value>, no matching container was found in the cache.</returns>
    private async Task<IContainer?> SearchInCache(IContainerApp containerApp, ContainerCreationArguments creationArguments, CancellationToken cancellationToken)
    {
        // Matching is a subset check: a cached container with extra variables or extra mounted
        // directories still matches.
        IDictionary<string, string> environmentVariables = creationArguments.EnvironmentVariables;
        IDictionary<string, DirectoryConfigurationParameters> directoriesToMount = creationArguments.DirectoriesToMap;

        // Select matching cached container.
        KeyValuePair<Guid, IContainer> cachedEntry = cache
            .Where(c => c.Value.App.Id == containerApp.Id)

            // Select containers mounting all the requested directories.
            .Where(c => directoriesToMount.Keys.All(d => c.Value.DirectoryMapping?.MappedDirectories.Contains(d) == true))

            // Select containers having environment variables.
            .Where(c => environmentVariables.All(e => c.Value.EnvironmentVariables.Contains(e)))

            // Select the first matching one.
            .FirstOrDefault();

        // On no match FirstOrDefault yields a default pair whose Value is null, which is what this
        // check relies on.
        IContainer? cachedContainer = cachedEntry.Value;
        if (cachedContainer == null)
        {
            return null;
        }

        // Only ContainerNotFoundException counts as a stale entry; any other error from the state
        // query propagates to the caller.
        try
        {
            // Do an ability check to check if the container exists.
            await cachedContainer.GetContainerStateAsync(cancellationToken);
            return cachedContainer;
        }
        catch (ContainerNotFoundException)
        {
            // If the container wasn't found, remove it from the cache.
            cache.TryRemove(cachedEntry.Key, out cachedContainer);
            // Returning null makes the caller create a fresh container rather than retry the cache
            // search.
            return null;
        }
    }
}
