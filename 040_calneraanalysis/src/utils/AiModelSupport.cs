/*
 * Manages AI model containers against a local or remote Docker endpoint. It browses a remote model
 * store, keeps a file-backed repository of downloaded model versions, queues downloads, and tracks
 * the containers it creates for each model app. StartAsync and StopAsync serialize setup and
 * teardown under m_syncRoot. Setup builds the Docker client, container factory, image manager,
 * repository and download queue. Teardown stops tracked containers, drains and disposes the queue,
 * and disposes the repository. Any change to either preference object triggers a full restart.
 * Compatibility queries pick the first "instancesegmentation" API at the required version, then a
 * "sis" input and an "objects" output on that API.
 */
using static calnera.Browser;

using calnera.analysis.preferences;


using ContainerApps.AiModels.Data;
using ContainerApps.AiModels;
using ContainerApps.AiModels.Factories;
using ContainerApps.AiModels.Repository;
using ContainerApps.Checkers;
using ContainerApps.Containers;
using IContainer = ContainerApps.Containers.IContainer;
using ContainerApps.Containers.Mappings.Directories;
using ContainerApps.Docker;
using ContainerApps.Docker.Factories;
using ContainerApps.Factories.Containers;
using ContainerApps.Model;
using ContainerApps.Model.API;
using ContainerApps.Model.Requirements;
using ContainerApps.Store;
using ContainerApps.Utils;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.analysis.utils
{
    public class AiModelSupport
    {
        public event EventHandler? Stopping;
        public event EventHandler? Restarted;
        public event EventHandler? DownloadStarted;
        public event EventHandler<ModelDownloadEventArgs>? DownloadCompleted;
        public event EventHandler<ModelDownloadProgressEventArgs>? DownloadProgress;

        /// <summary>
        /// True when at least one app id maps to a non-empty container array. The count is taken
        /// under the same lock on m_containers that guards adding and releasing containers.
        /// </summary>
        public bool HasRunningContainers
        {
            get
            {
                var containerCount = 0;
                lock (m_containers)
                {
                    containerCount = m_containers.Where(itm => itm.Value.Length > 0).Count();
                }

                return containerCount > 0;
            }
        }

        public bool IsInitialized => m_isInitialized;
        public readonly string PathIdentifier = "calnera.analysis.dockeraimodels";

        public const string ZenrelioModelStoreUrl = "https://ai-registry.zenrelio.com";

        /// <summary>
        /// m_useRemoteDocker keeps its last value after a stop, so m_isInitialized is what makes
        /// this false once support is torn down.
        /// </summary>
        public bool IsInitializedUsingRemoteDocker => m_isInitialized && m_useRemoteDocker;

        /// <summary>
        /// Created on each successful start and set to null on stop. Public methods copy it into a
        /// local first, because a concurrent stop can replace or dispose it.
        /// </summary>
        private BlockingCollection<Tuple<AiModelVersion, CancellationTokenSource>>? m_downloadQueue;
        private ContainerFactory? m_containerFactory;
        private IAiModelRepository? m_aiModelRepository;
        /// <summary>
        /// The store is built on first use. It receives GetApiKey as a delegate rather than a key
        /// value, so it can read whichever SSO or stored token is current.
        /// </summary>
        private readonly Lazy<IContainerAppStore<AiModelVersion>> m_store;
        private IImageManager? m_imageManager;
        private readonly object m_syncRoot = new object();
        private bool m_isInitialized;
        private bool m_hasFailedToInit;
        private bool m_useRemoteDocker;
        private string? m_targetDirectory;
        private CudaPreferences m_mlPreferences;
        private AiModelPreferences m_aiModelPreferences;
        private IAiModelAccessTokenProvider m_accessTokenProvider;
        /// <summary>
        /// Maps a model app id to the containers created for it. Arrays are replaced, not mutated,
        /// on each add or release. An empty array means nothing is running for that id.
        /// </summary>
        private readonly Dictionary<Guid, IContainer[]> m_containers = new Dictionary<Guid, IContainer[]>();
        /// <summary>
        /// Streaming data transfer needs the higher of these two API versions; every other mode
        /// uses the minimum (see RequiredApiVersion).
        /// </summary>
        private static Version MinimumApiVersion = new Version("1.0.0");
        private static Version MinStreamingApiVersion = new Version("1.2.0");
        /// <summary>
        /// Set by StartDownloadsAsync to the item being processed and cleared when its loop ends.
        /// StopAsyncInternal cancels this item's token source to abort the running download.
        /// </summary>
        public Tuple<AiModelVersion, CancellationTokenSource>? ActiveDownload { get; private set; }

        /// <summary>
        /// Field initializers, including m_logger, run before this body, so the default-directory
        /// helper can already log. Filling in an empty metadata directory matters because
        /// StartAsyncInternal returns without initializing when that directory is empty.
        /// </summary>
        internal AiModelSupport(IAiModelAccessTokenProvider accessTokenProviders)
        {
            m_store = new Lazy<IContainerAppStore<AiModelVersion>>(CreateStore);

            m_mlPreferences = AnalysisCore.Preferences.GetPreferences<CudaPreferences>();
            m_aiModelPreferences = AiModelPreferences.Get();
            m_accessTokenProvider = accessTokenProviders;

            if (string.IsNullOrEmpty(m_aiModelPreferences.ModelMetadataDirectory))
                m_aiModelPreferences.ModelMetadataDirectory = GetDefaultModelMetadataDirectory();
        }

        /// <summary>
        /// Resolves the "AIModels" data path and creates it if missing; Path.Combine with a single
        /// argument returns it unchanged. On any failure it logs and returns null, which leaves the
        /// preference empty and keeps StartAsync from initializing.
        /// </summary>
        public string? GetDefaultModelMetadataDirectory()
        {
            try
            {
                var subfolders = LocationService.ResolveDataPath("AIModels");
                var userPath   = Path.Combine(subfolders);

                if (!Directory.Exists(userPath))
                    Directory.CreateDirectory(userPath);

                return userPath;
            }
            catch
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_MetaDataDirectoryMissing, "Failed to provide a default model metadata directory.");
                return null;
            }
        }

        private IContainerAppStore<AiModelVersion> CreateStore()
        {
            var store = new ContainerApps.AiModels.Zenrelio.Store.AiModelStore(ZenrelioModelStoreUrl, GetApiKey, new ContainerApps.AiModels.Zenrelio.Conversion.ConversionService()) as IContainerAppStore<AiModelVersion>;
            return store;
        }

        /// <summary>
        /// Uses the SSO token only when single sign-on is enabled and a provider exists; otherwise
        /// uses the stored access token. Either may be null.
        /// </summary>
        private string? GetApiKey()
        {
            if (m_aiModelPreferences.UseSingleSignOn && m_accessTokenProvider != null)
            {
                return m_accessTokenProvider.GetAccessToken();
            }

            return m_aiModelPreferences.AccessToken;
        }

        /// <summary>
        /// The SSO refresh logs and swallows its own failures, so the store query still runs with
        /// whatever token GetApiKey returns afterwards.
        /// </summary>
        public async Task<IEnumerable<AiModelVersion>> GetAvailableModelVersionsInStore()
        {
            await EnsureSSOAccessTokenIsValidAsync();
            return await m_store.Value.GetAll();
        }

        /// <summary>
        /// Always checks against MinimumApiVersion, whatever the transfer mode. The input and
        /// output lookups below use RequiredApiVersion, which can be higher.
        /// </summary>
        public bool IsModelVersionSupported(AiModelVersion modelVersion)
        {
            return IsApiVersionCompatible(modelVersion, MinimumApiVersion);
        }

        /// <summary>
        /// A version with no compatible API or input yields null pixel types, which
        /// IsSupportedPixelTypeValid turns into false.
        /// </summary>
        public bool IsModelVersionCompatible(AiModelVersion modelVersion)
        {
            var supportedPixelTypes = GetModelVersionSupportedPixelTypes(modelVersion);
            return IsSupportedPixelTypeValid(supportedPixelTypes);
        }

        public Version RequiredApiVersion
        {
            get
            {
                return (m_aiModelPreferences.ContainerDataTransfer == ContainerDataTransfer.Streaming) ? MinStreamingApiVersion : MinimumApiVersion;
            }
        }

        private IExposedApiSpec? GetCompatibleApi(AiModelVersion modelVersion, Version requiredApiVersion)
        {
            // Returns the first matching API in list order. A version string that Version.Parse
            // cannot read throws out of this call and out of every query built on it.
            return modelVersion.Apis?.FirstOrDefault((api) => api != null && api.Type == "instancesegmentation" && VersionCompatibilityChecker.AreVersionsCompatible(requiredApiVersion, Version.Parse(api.Version)));
        }

        private bool IsApiVersionCompatible(AiModelVersion modelVersion, Version requiredApiVersion)
        {
            return GetCompatibleApi(modelVersion, requiredApiVersion) != null;
        }

        /// <summary>
        /// Returns true only when the API, the "sis" input and the "objects" output are all found.
        /// The out values are always assigned, and the public getters ignore the return value and
        /// test the out value they need.
        /// </summary>
        private bool GetCompatibleApiAndInputOutput(AiModelVersion modelVersion, out IExposedApiSpec? supportedApi, out InputOutputSpecification? compatibleInput, out InputOutputSpecification? compatibleOutput)
        {
            supportedApi = GetCompatibleApi(modelVersion, RequiredApiVersion);

            if (supportedApi == null)
            {
                compatibleInput = null;
                compatibleOutput = null;
                return false;
            }

            compatibleInput = supportedApi.Inputs?.FirstOrDefault((input) => input != null && input.GetFormatsInfo().ContainsKey("sis"));

            compatibleOutput = supportedApi.Outputs?.FirstOrDefault((output) => output != null && output.GetFormatsInfo().ContainsKey("objects"));

            return compatibleInput != null && compatibleOutput != null;
        }

        /// <summary>
        /// A cancelled refresh is ignored silently and any other failure is logged. Callers
        /// therefore never see an exception from token validation.
        /// </summary>
        public async Task EnsureSSOAccessTokenIsValidAsync()
        {
            if (m_aiModelPreferences.UseSingleSignOn && m_accessTokenProvider != null)
            {
                try
                {
                    await m_accessTokenProvider.EnsureAccessTokenIsValidAsync();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    m_logger.LogError(AnalysisEventIds.AiSupport_GetModelException, ex, "Failed to ensure model is available");
                }
            }
        }
        /// <summary>
        /// Syncs the image before reading the record, so a version whose image is missing locally
        /// can be pulled first. Returns null when not initialized, when cancelled, on any failure,
        /// or when the image is still unavailable after the sync.
        /// </summary>
        public async Task<AiModelVersion?> GetModelVersionAsync(Guid containerAppId, Action<BasicProgress>? progressHandler, CancellationToken cancellationToken)
        {
            if (!IsInitialized)
                return null;

            try
            {
                await m_aiModelRepository.SyncImageAsync(containerAppId, GetApiKey(), progressHandler, cancellationToken);
                var model = await m_aiModelRepository.GetByIdAsync(containerAppId);

                if (model != null && model.IsImageAvailable)
                    return model;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_GetModelException, ex, "Failed to ensure model is available");
            }

            return null;
        }

        public async Task<IEnumerable<AiModelVersion>> GetLocallyAvailableModelVersionsAsync()
        {
            // Only versions whose image is present locally are returned; records without an image
            // are filtered out.
            return (await m_aiModelRepository.GetAllAsync()).Where((a) => a.IsImageAvailable);
        }

        /// <summary>
        /// Synchronous wrapper: the async lookup runs on a thread-pool thread and Result blocks
        /// until it finishes. Result wraps failures in an AggregateException, so the inner
        /// exception is the one logged.
        /// </summary>
        public AiModelVersion? GetLocalModelVersion(Guid modelVersionId)
        {
            try
            {
                return Task.Run(async () =>
                {
                    return await m_aiModelRepository.GetByIdAsync(modelVersionId);
                }).Result;
            }
            catch (AggregateException aggEx)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_GetModelVersionFailed, aggEx.InnerException, "Unable to get local model version");
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_GetModelVersionFailed, ex, "Unable to get local model version");
            }

            return null;
        }

        /// <summary>
        /// Deletable only when no tracked containers remain for the version's id, either because
        /// none were ever created or because all were released. Any failure reports false.
        /// </summary>
        public bool CanDeleteModelVersion(AiModelVersion localModelVersion)
        {
            try
            {
                lock (m_containers)
                {
                    var downloadedContainers = m_containers.GetValueOrDefault(localModelVersion.Id) ?? Array.Empty<IContainer>();
                    return downloadedContainers == null || downloadedContainers.Length == 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Also returns true when the repository has no such version, since there is nothing to
        /// delete. A version with tracked containers is refused and reported as false.
        /// </summary>
        public async Task<bool> DeleteLocalModelVersionAsync(AiModelVersion localModelVersion)
        {
            try
            {
                var modelVersion = await m_aiModelRepository.GetByIdAsync(localModelVersion.Id);

                if (modelVersion != null)
                {
                    if (CanDeleteModelVersion(localModelVersion))
                    {
                        await m_aiModelRepository.DeleteByIdAsync(localModelVersion.Id);
                    }
                    else
                    {
                        m_logger.LogError(AnalysisEventIds.AiSupport_DeleteModelFailed, "Cannot delete AI model version, it is in use by a container.", localModelVersion.Name);
                        return false;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_DeleteModelFailed, ex, "Delete AI model version failed.");
                return false;
            }

            return true;
        }

        public async Task<IEnumerable<AiModelVersion>> GetLocallyAvailableModelVersionsAsync(AiModel model)
        {
            // Unlike the parameterless overload, this returns every version under the parent model
            // id without filtering on IsImageAvailable.
            return await m_aiModelRepository?.GetByParentIdAsync(model.Id);
        }

        /// <summary>
        /// Returns null when the version lacks a compatible API or "objects" output.
        /// </summary>
        public string[] GetModelVersionOutputClasseNames(AiModelVersion modelVersion)
        {
            InputOutputSpecification? output;
            GetCompatibleApiAndInputOutput(modelVersion, out _, out _, out output);

            if (output == null)
                return null;

            return output.GetClassNames();
        }

        /// <summary>
        /// True only when the requirements object implements IGpuRequirement and reports that a GPU
        /// is required; otherwise false.
        /// </summary>
        public bool GetModelVersionGPURequirements(AiModelVersion modelVersion) => (modelVersion.Requirements as IGpuRequirement)?.GpuRequired ?? false;

        /// <summary>
        /// Returns the minimal allowed x,y,z values for an image when using this model version
        /// May be null if invalid or not found
        /// </summary>
        /// <param name="modelVersion"></param>
        /// <returns></returns>
        public MinimumImageSize? GetModelVersionMinimumAllowedImageSize(AiModelVersion modelVersion)
        {
            InputOutputSpecification? input;
            GetCompatibleApiAndInputOutput(modelVersion, out _, out input, out _);

            if (input == null)
                return null;

            return input.GetMinimumImageSize();
        }

        /// <summary>
        /// Returns the channel structure (c,t) for an image when using this model version
        /// May be null if invalid or not found
        /// </summary>
        /// <param name="modelVersion"></param>
        /// <returns></returns>
        public string[]? GetModelVersionChannelStructure(AiModelVersion modelVersion)
        {
            InputOutputSpecification? input;
            GetCompatibleApiAndInputOutput(modelVersion, out _, out input, out _);

            var channelStructure = input?.GetTrainedChannelStructure();

            if (channelStructure == null || !channelStructure.Channels.Any())
                return null;

            // Pixel types from all channels are flattened in channel order before expansion.
            var allPixelTypes = channelStructure.Channels.SelectMany(ch => ch.PixelTypes);

            List<string> rgbExpandedPixelTypes = new List<string>();

            // Colour types become one gray entry per colour channel. For example, pixel types
            // ["Bgr24", "Gray16"] produce ["Gray8", "Gray8", "Gray8", "Gray16"]. Unknown types are
            // copied through unchanged.
            foreach (var pt in allPixelTypes)
            {
                switch (pt)
                {
                    case "Bgr24":
                        rgbExpandedPixelTypes.AddRange(new[] { "Gray8", "Gray8", "Gray8" });
                        break;
                    case "Bgr48":
                        rgbExpandedPixelTypes.AddRange(new[] { "Gray16", "Gray16", "Gray16" });
                        break;
                    default:
                        rgbExpandedPixelTypes.Add(pt);
                        break;
                }
            }

            return rgbExpandedPixelTypes.ToArray();
        }

        /// <summary>
        /// Returns the supported pixel types for an image when using this model version
        /// May be null if invalid or not found
        /// </summary>
        /// <param name="modelVersion"></param>
        /// <returns></returns>
        public string[]? GetModelVersionSupportedPixelTypes(AiModelVersion modelVersion)
        {
            InputOutputSpecification? input;
            GetCompatibleApiAndInputOutput(modelVersion, out _, out input, out _);

            if (input == null)
                return null;

            return input.GetSupportedPixelTypeSIS();
        }

        /// <summary>
        /// Valid when at least one listed type is accepted. For example, ["Int8", "UInt16"] gives
        /// true, while null or ["Int8"] gives false.
        /// </summary>
        public bool IsSupportedPixelTypeValid(string[]? modelVersionPixelTypes)
        {
            if(modelVersionPixelTypes != null)
            {
                return modelVersionPixelTypes.Any(pt => pt == "UInt8" || pt == "UInt16"
                    || pt == "UInt32" || pt == "Float32");
            }
            return false;
        }

        /// <summary>
        /// Only enqueues the item; nothing downloads until StartDownloadsAsync runs. Returns false
        /// when support is not started (queue is null), when the queue is disposed, or when TryAdd
        /// refuses. The caller keeps ownership of the token source.
        /// </summary>
        public bool AddDownload(AiModelVersion modelVersion, CancellationTokenSource token)
        {
            var downloadQueue = m_downloadQueue;
            if (downloadQueue == null)
                return false;

            try
            {
                return downloadQueue.TryAdd(new Tuple<AiModelVersion, CancellationTokenSource>(modelVersion, token));
            }
            catch (ObjectDisposedException)
            {

            }

            return false;
        }

        /// <summary>
        /// Enumerating the blocking collection reads its current items without removing them. The
        /// item currently being downloaded has already been taken, so it is not found here; see
        /// ActiveDownload.
        /// </summary>
        public Tuple<AiModelVersion, CancellationTokenSource>? GetQueuedDownloadInfo(AiModelVersion modelVersion)
        {
            var downloadQueue = m_downloadQueue;
            try
            {
                return downloadQueue?.Where(t => t.Item1.Id == modelVersion.Id).FirstOrDefault();
            }
            catch (ObjectDisposedException)
            {

            }

            return null;
        }

        /// <summary>
        /// A version already in the repository only has its image synced; a new one is committed
        /// with the current key. On failure or cancellation the version is deleted from the
        /// repository, even if it was known before.
        /// </summary>
        private async Task<bool> DownloadModelAsync(AiModelVersion modelVersion, Action<BasicProgress>? progressHandler, CancellationToken cancellationToken)
        {
            bool success = false;

            try
            {
                await EnsureSSOAccessTokenIsValidAsync();

                AiModelVersion? knownModel = null;
                // A failed lookup is only logged, so the version is then treated as new and
                // committed.
                try
                {
                    knownModel = await m_aiModelRepository.GetByIdAsync(modelVersion.Id);
                }
                catch (Exception ex)
                {
                    m_logger.LogError(AnalysisEventIds.AiSupport_AccessingModelFailed, ex, "Accessing known AI model {model} failed.", modelVersion.Name);
                }

                if (knownModel != null)
                {
                    await m_aiModelRepository.SyncImageAsync(modelVersion.Id, GetApiKey(), progressHandler, cancellationToken);
                }
                else
                {
                    await m_aiModelRepository.CommitAsync(modelVersion, GetApiKey(), progressHandler, cancellationToken);
                }

                success = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_DownloadingModelFailed, ex, "Downloading AI model {model} failed.", modelVersion.Name);
            }
            finally
            {
                // Cleanup failures are logged as warnings and do not change the false result.
                if (!success)
                {
                    try
                    {
                        await m_aiModelRepository.DeleteByIdAsync(modelVersion.Id);
                    }
                    catch
                    {
                        m_logger.LogWarning("Cleaning up AI model {name} failed!", modelVersion.Name);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Processes the queue one item at a time with non-blocking TryTake, and returns as soon as
        /// the queue is empty. Items added after that need another call. Event senders are the
        /// model version, not this object.
        /// </summary>
        public async Task StartDownloadsAsync()
        {
            var downloadQueue = m_downloadQueue;
            if (downloadQueue == null)
                return;

            try
            {
                while (downloadQueue.TryTake(out var info))
                {
                    (var modelVersion, var cts) = info;
                    var token = cts.Token;

                    ActiveDownload = info;

                    DownloadStarted?.Invoke(modelVersion, new EventArgs());
                    var success = await DownloadModelAsync(modelVersion, (p) =>
                    {
                        // Progress is truncated to an int percentage, so 42.9 is reported as 42.
                        DownloadProgress?.Invoke(modelVersion, new ModelDownloadProgressEventArgs() { Percentage = (int)p.Progress });
                    }, token);
                    DownloadCompleted?.Invoke(modelVersion, new ModelDownloadEventArgs() { IsSuccessful = success });
                }
            }
            catch (ObjectDisposedException)
            {
                // expected when the download queue is disposed
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_DownloadingModelFailed, ex, "Download AI model failed.");
            }
            finally
            {
                ActiveDownload = null;
            }
        }

        /// <summary>
        /// Returns null when support is not initialized, when cancelled, or on any failure. The
        /// execution directory is mapped into the container only for File data transfer. Each
        /// returned container is tracked until StopContainerAsync releases it, and until then it
        /// blocks deletion of its version.
        /// </summary>
        public async Task<IContainer?> GetAIModelVersionContainerAsync(AiModelVersion modelVersion, string executionDirectory, CancellationToken cancellationToken)
        {
            try
            {
                if (m_containerFactory == null)
                    return null;

                var args = new ContainerCreationArguments();
                args.EnvironmentVariables.Add(ContainerApps.AiModels.Constants.ApiKeyEnvVarName ?? "", GetApiKey() ?? "");
                if (m_aiModelPreferences.ContainerDataTransfer == ContainerDataTransfer.File)
                {
                    args.DirectoriesToMap.Add(executionDirectory, new DirectoryConfigurationParameters());
                }
                var c = await m_containerFactory.CreateAsync(modelVersion, args, cancellationToken);

                lock (m_containers)
                {
                    var appContainers = m_containers.GetValueOrDefault(c.App.Id) ?? Array.Empty<IContainer>();
                    // Appends to the existing array. For example, an app with [a] becomes [a, c];
                    // an app with no entry or an empty array becomes [c].
                    if (appContainers.Length == 0)
                    {
                        m_containers[c.App.Id] = new IContainer[] { c };
                    }
                    else
                    {
                        m_containers[c.App.Id] = appContainers.Append(c).ToArray();
                    }
                }
                return c;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception err)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_CreateContainerFailed, err, "Create AI model container failed.");
                return null;
            }
        }

        /// <summary>
        /// The container is released in finally, so tracking is cleared even when StopAsync throws;
        /// that exception still reaches the caller.
        /// </summary>
        public async Task StopContainerAsync(IContainer container)
        {
            if (container != null)
            {
                try
                {
                    await container.StopAsync();
                }
                finally
                {
                    ReleaseContainer(container);
                }
            }
        }

        public async Task StopAllContainersAsync()
        {
            // Containers are snapshotted into an array before stopping. The dictionary is cleared
            // in finally, even when some stops fail.
            var containers = m_containers.Values.SelectMany(v => v).ToArray();
            try
            {
                await Task.WhenAll(containers.Select(c => c.StopAsync()).ToArray());
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_ClearContainerCacheFailed, ex, "Couldn't successfully stop all containers.");
            }
            finally
            {
                m_containers.Clear();
            }
        }

        /// <summary>
        /// The restart task is started but not awaited, so the handler returns immediately.
        /// </summary>
        private void Preferences_Changed(object? sender, PropertyChangedEventArgs e)
        {
            RestartAsync();
        }

        /// <summary>
        /// Resetting the failure flag between stop and start lets a restart retry after a failed
        /// initialization, which StartAsync alone refuses.
        /// </summary>
        public async Task RestartAsync()
        {
            await StopAsync();
            m_hasFailedToInit = false;
            await StartAsync();
        }

        /// <summary>
        /// The flag check here runs outside the lock, but StartAsyncInternal repeats it under
        /// m_syncRoot, so two concurrent starts initialize once. Restarted is raised after the lock
        /// is released, including after a failed start.
        /// </summary>
        public Task StartAsync()
        {
            if (m_isInitialized || m_hasFailedToInit)
                return Task.CompletedTask;

            return Task.Run(() =>
            {
                lock (m_syncRoot)
                {
                    StartAsyncInternal().Wait();
                }
                Restarted?.Invoke(this, new EventArgs());
            });
        }

        public Task StopAsync()
        {
            // Stopping is raised before the lock is taken, so handlers run before any container or
            // queue is torn down.
            return Task.Run(() =>
            {
                Stopping?.Invoke(this, new EventArgs());

                lock (m_syncRoot)
                {
                    StopAsyncInternal().Wait();
                }
            });
        }

        /// <summary>
        /// Probes ports upward from startPort. A port that accepts a TCP connection counts as
        /// taken, and the first refused port is returned. For example, with startPort 5000, if 5000
        /// and 5001 accept and 5002 refuses, the result is 5002. If all maxCount ports accept,
        /// startPort + maxCount is returned without being probed.
        /// </summary>
        public static int GetRemoteDockerPort(string remoteHost, int startPort, int maxCount = 50)
        {
            var nextPort = startPort;
            while (nextPort - startPort < maxCount)
            {
                TcpClient? tcpClient = null;
                try
                {
                    tcpClient = new TcpClient(remoteHost, nextPort);
                    nextPort++;
                    continue;
                }
                catch (SocketException)
                {
                    break;
                }
                finally
                {
                    if (tcpClient != null) tcpClient.Close();
                }
            }
            return nextPort;
        }

        /// <summary>
        /// Any failure sets m_hasFailedToInit and runs StopAsyncInternal to undo partial setup.
        /// That includes disposing the queue created below, which is why the queue exists before
        /// the Docker client is built. Later StartAsync calls then do nothing until RestartAsync
        /// clears the flag.
        /// </summary>
        private async Task StartAsyncInternal()
        {
            try
            {
                if (m_isInitialized || m_hasFailedToInit)
                    return;

                m_targetDirectory = m_aiModelPreferences.ModelMetadataDirectory;
                // Returning here sets neither flag, so a later start tries again.
                if (string.IsNullOrEmpty(m_targetDirectory))
                    return;

                m_downloadQueue = new BlockingCollection<Tuple<AiModelVersion, CancellationTokenSource>>();

                m_useRemoteDocker = m_aiModelPreferences.DockerMode == DockerMode.Remote;

                var host = string.Empty;

                if (m_useRemoteDocker)
                {
                    try
                    {
                        // An unreadable URL is logged and setup continues with an empty host.
                        var uri = new Uri(m_aiModelPreferences.DockerRemoteUrl);
                        host = uri.Host;
                    }
                    catch (Exception ex)
                    {
                        m_logger.LogError(AnalysisEventIds.AiSupport_InvalidRemoteDockerUrl, ex, "Invalid remote Docker URL");
                    }
                }

                var containerNamePrefix = "calnera_Pro";
                // The delegate is evaluated for each container rather than once. Precedence is the
                // static port, then probing from the configured port on the remote host, then the
                // local port provider.
                Func<int> getContainerPort = () => m_aiModelPreferences.UseStaticContainerPort ? m_aiModelPreferences.StaticContainerPort :  m_useRemoteDocker ? GetRemoteDockerPort(host, m_aiModelPreferences.ContainerPort) : TcpPortProvider.GetNextPort();
                var containerToolConfiguration = m_useRemoteDocker ? DockerUrlConfigurationFactory.CreateRemote(m_aiModelPreferences.DockerRemoteUrl) : DockerUrlConfigurationFactory.CreateLocal();

                var fileSystem = new FileSystem();

                var containerToolClient = await DockerClientFactory.CreateAsync(containerToolConfiguration, UseGPU, default);

                var shmSizePreference = m_aiModelPreferences.SharedMemorySize;
                // The preference is in megabytes and is widened to long before multiplying. For
                // example, 4096 becomes 4,294,967,296 bytes without 32-bit overflow.
                var containerSharedMemory = (long)shmSizePreference * 1024 * 1024;

                m_containerFactory = new ContainerFactory(containerToolClient, containerNamePrefix, fileSystem, getContainerPort, UseGPU, sharedMemorySizeBytes: containerSharedMemory);
                m_imageManager = containerToolClient.ImageManager;

                var targetDirectory = fileSystem.DirectoryInfo.New(m_targetDirectory);
                // The repository reads the image manager through a delegate, taken from the client
                // created above.
                m_aiModelRepository = RepositoryFactory.CreateFileRepository(() => containerToolClient.ImageManager, fileSystem, targetDirectory, "aimodelv");

                m_isInitialized = true;
                m_hasFailedToInit = false;

                // Handlers are attached only after a successful setup and removed in
                // StopAsyncInternal, so repeated restarts do not stack subscriptions.
                m_aiModelPreferences.PropertyChanged += Preferences_Changed;
                m_mlPreferences.PropertyChanged += Preferences_Changed;
            }
            catch (TimeoutException ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_InitTimeout, ex, "AI model initialization failed.");
                m_hasFailedToInit = true;
                await StopAsyncInternal();
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_InitFailed, ex, "AI model initialization failed.");
                m_hasFailedToInit = true;
                await StopAsyncInternal();
            }
        }

        // This function returns the "UI config" for the running mode. For local docker mode this is the CUDA preferences, for remote it's the Preferences
        public bool UseGPU()
        {
            // Because the factory receives this as a delegate, the GPU choice is read when
            // containers are created.
            return !m_useRemoteDocker ? m_mlPreferences.CudaEnabled : m_aiModelPreferences.ContainerUseGPU;
        }

        /// <summary>
        /// Containers are stopped first. CompleteAdding then rejects new downloads, pending items
        /// are discarded without raising any download events, and the active download is cancelled.
        /// Each disposal step has its own try, so one failure does not skip the rest.
        /// </summary>
        private async Task StopAsyncInternal()
        {
            await StopAllContainersAsync();

            try
            {
                if (m_downloadQueue != null)
                {
                    m_downloadQueue.CompleteAdding();

                    while (m_downloadQueue.TryTake(out var info))
                    {
                    }
                }

                ActiveDownload?.Item2?.Cancel();
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_StopQueueFailed, ex, "Cancel queued downloads failed.");
            }

            try
            {
                if (m_downloadQueue != null)
                {
                    m_downloadQueue.Dispose();
                    m_downloadQueue = null;
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_StopQueueFailed, ex, "Disposing queued downloads failed.");
            }

            try
            {
                if (m_aiModelRepository != null)
                {
                    m_aiModelRepository.Dispose();
                    m_aiModelRepository = null;
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError(AnalysisEventIds.AiSupport_StopQueueFailed, ex, "Disposing AI model repository failed.");
            }

            // Removing a handler that was never added is a no-op, so this is also fine on the
            // failed-start path.
            m_aiModelPreferences.PropertyChanged -= Preferences_Changed;
            m_mlPreferences.PropertyChanged -= Preferences_Changed;

            m_imageManager = null;
            m_isInitialized = false;
        }

        public async Task<bool> VerifyDockerConnectionAsync()
        {
            if (!m_isInitialized || m_imageManager == null)
                return false;

            // Uses a lookup of a placeholder image only as a connectivity probe, and the result is
            // ignored. A connection failure surfaces as an exception to the caller rather than a
            // false return.
            var _ = await m_imageManager.DoesImageExistAsync("dummy", "dummy", CancellationToken.None);

            return true;
        }

        /// <summary>
        /// Leaves an empty array for the app id when its last container is removed.
        /// HasRunningContainers and CanDeleteModelVersion both treat an empty array as nothing
        /// running.
        /// </summary>
        private void ReleaseContainer(IContainer container)
        {
            lock (m_containers)
            {
                var v = m_containers.GetValueOrDefault(container.App.Id) ?? Array.Empty<IContainer>();
                if (v.Length > 0)
                {
                    m_containers[container.App.Id] = v.Except(new[] { container }).ToArray();
                }
            }
        }

        #region Logging

        /// <summary>
        /// Initialized with the fields, before the constructor body runs, so the constructor's call
        /// to GetDefaultModelMetadataDirectory can log failures.
        /// </summary>
        private ILogger m_logger = AnalysisCore.LoggerFactory.CreateLogger<AiModelSupport>();

        #endregion
    }
}
