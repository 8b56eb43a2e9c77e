using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using ContainerApps.Containers;
using ContainerApps.Model;
using ContainerApps.Resources;
using ContainerApps.Utils;

namespace ContainerApps.Repository;

/// <summary>Provides a repository implementation</summary>
/// <typeparam name="T"></typeparam>
public partial class Repository<T> : IRepository<T>, IDisposable where T : IContainerApp
{
    #region Construction

    /// <summary>Creates a new instance</summary>
    /// <param name="getImageManager">The container manager factory function</param>
    /// <param name="persistanceService">The persistence service</param>
    /// <exception cref="ArgumentNullException">Neither of parameters can be null or an empty</exception>
    public Repository(Func<IImageManager> getImageManager, IPersistenceService<T> persistanceService)
    {
        if (getImageManager == null)
        {
            throw new ArgumentNullException(nameof(getImageManager));
        }

        // The image manager is created on first use, so operations that never touch images need no
        // image manager.
        imageManager = new(getImageManager);
        persistenceService = persistanceService ?? throw new ArgumentNullException(nameof(persistanceService));
    }
    #endregion

    #region Implementation of IRepository<T>

    /// <summary>Persists a container app object</summary>
    /// <param name="containerApp">The container app to persist</param>
    /// <param name="authToken">Authentication token to use for downloading</param>
    /// <param name="progressHandler">The progress handler</param>
    /// <param name="cancellationToken">The cancellation token</param>
    /// <exception cref="InvalidOperationException">A model with the same model ID already exists</exception>
    /// <exception cref="OperationCanceledException">Operation was cancelled <paramref name="cancellationToken"/></exception>
    public async Task CommitAsync(T containerApp, string authToken, Action<BasicProgress> progressHandler, CancellationToken cancellationToken)
    {
        // The duplicate check runs before any image pull, so an existing Id never triggers a
        // download.
        if (await GetByIdAsync(containerApp.Id) != null)
        {
            throw new InvalidOperationException(string.Format(
                ResourceStrings.ContainerAppAlreadyExists, containerApp.Type, containerApp.Id));
        }

        if (!await DoesImageExist(containerApp, cancellationToken))
        {
            // The model is persisted only after a successful pull; a failed or cancelled pull
            // leaves nothing on disk.
            await imageManager.Value.PullImageAsync(containerApp.ImageName, containerApp.ImageTag, authToken, progressHandler, cancellationToken);
        }
        persistenceService.Persist(containerApp);
    }

    /// <summary>Persists a container app object in offline mode</summary>
    /// <param name="containerApp">The container app to persist</param>
    /// <exception cref="InvalidOperationException">A model with the same model ID already exists</exception>
    public async Task OfflineCommitAsync(T containerApp)
    {
        if (await GetByIdAsync(containerApp.Id) != null)
        {
            throw new InvalidOperationException(string.Format(
                ResourceStrings.ContainerAppAlreadyExists, containerApp.Type, containerApp.Id));
        }
        // No image check or pull happens here; the image may be absent.
        persistenceService.Persist(containerApp);
    }

    /// <summary>Synchronizes the image for the specified <paramref name="containerAppId"/></summary>
    /// <param name="containerAppId">The container app identifier</param>
    /// <param name="authToken">Authentication token to use for downloading</param>
    /// <param name="progressHandler">The progress handler</param>
    /// <param name="cancellationToken">The cancellation token</param>
    /// <exception cref="InvalidOperationException">The container app was not found by the specified identifier</exception>
    /// <exception cref="OperationCanceledException">Operation was cancelled <paramref name="cancellationToken"/></exception>
    public async Task SyncImageAsync(Guid containerAppId, string authToken, Action<BasicProgress> progressHandler, CancellationToken cancellationToken)
    {
        T containerApp = await GetByIdAsync(containerAppId) ?? throw new InvalidOperationException(string.Format(ResourceStrings.ContainerAppDoesNotExist, containerAppId.ToString()));

        // Already present images are not pulled again.
        if (await DoesImageExist(containerApp, cancellationToken))
        {
            return;
        }

        await imageManager.Value.PullImageAsync(containerApp.ImageName, containerApp.ImageTag, authToken, progressHandler, cancellationToken);
    }

    /// <summary>Deletes a model identified by its <paramref name="containerAppId"/> from the repository</summary>
    /// <param name="containerAppId">The containerApp identifier</param>
    public async Task DeleteByIdAsync(Guid containerAppId)
    {
        T containerApp = await GetByIdAsync(containerAppId);

        if (containerApp != null)
        {
            // delete container image
            await imageManager.Value.DeleteImageAsync(containerApp.ImageName, containerApp.ImageTag, CancellationToken.None);

            // delete model json file itself
            persistenceService.DeleteById(containerAppId);
        }
    }

    /// <summary>Gets the current model hash from the repository for the specified <paramref name="containerAppId"/></summary>
    /// <param name="containerAppId">The model Id</param>
    /// <returns></returns>
    public async Task<string> GetModelHashByIdAsync(Guid containerAppId)
    {
        T containerApp = await GetByIdAsync(containerAppId)
            ?? throw new InvalidOperationException(string.Format(ResourceStrings.ContainerAppDoesNotExist, containerAppId.ToString()));

        var hashValue = string.Empty;
        using (var stream = new MemoryStream())
        {
            persistenceService.WriteToStream(containerApp, stream);
            using (var sha256 = SHA256.Create())
            {
                // The hash covers the serialized form, so it changes with any serialized property
                // or formatting option.
                hashValue = BitConverter.ToString(sha256.ComputeHash(stream.ToArray()));
            }
        }

        // Example: bytes 0xAB,0x01 give "AB-01", which becomes "sha256:ab01".
        return $"sha256:{hashValue}".Replace("-", "").ToLower();
    }
    #endregion

    #region IDisposable implementation
    /// <summary>Releases all resources</summary>
    public void Dispose() { }
    #endregion

    #region Private methods
    private async Task<bool> DoesImageExist(T containerApp, CancellationToken cancellationToken)
    {
        return await imageManager.Value.DoesImageExistAsync(containerApp.ImageName, containerApp.ImageTag, cancellationToken);
    }
    #endregion

    private readonly Lazy<IImageManager> imageManager;
    private readonly IPersistenceService<T> persistenceService;
}
