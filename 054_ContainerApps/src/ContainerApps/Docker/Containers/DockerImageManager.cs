/*
 * Implements the image operations on top of Docker.DotNet's image API: pull with a registry token,
 * existence check, delete, tar load and save, and ID lookup. Images are addressed as "name:tag"
 * via GetFullImageName. Failures become ContainerException unless the caller's token was
 * cancelled, in which case OperationCanceledException is raised. Delete, save and ID lookup first
 * call DoesImageExistAsync, which treats Docker's not-found error as false. Pull and load progress
 * messages go through GetProgress, which updates the per-layer tracker and reports a BasicProgress
 * to the caller's handler.
 */
using ContainerApps.Containers;
using ContainerApps.Utils;
using Docker.DotNet;
using Docker.DotNet.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static ContainerApps.Resources.ResourceStrings;
using DockerUtils = ContainerApps.Docker.Utils.DockerUtils;

namespace ContainerApps.Docker.Containers
{
    /// <inheritdoc/>
    internal class DockerImageManager : IImageManager
    {
        /// <summary>
        /// Docker.DotNet image operations that every method delegates to.
        /// </summary>
        private readonly IImageOperations imagesApi;
        /// <summary>
        /// May be null; GetProgress then returns a reporter that ignores all messages.
        /// </summary>
        private readonly IImageLayerProgressTracker imageLayerProgressTracker;

        /// <summary>
        /// Separator sign between id and message of the live stream.
        /// </summary>
        private const string DockerDownloadSplit = "]  ";
        /// <summary>
        /// The array form is what the string.Split(string[], StringSplitOptions) overload takes.
        /// </summary>
        private static readonly string[] DockerDownloadSplitArray = new string[] { DockerDownloadSplit };

        /// <summary>
        /// Initializes an instance of <see cref="DockerImageManager"/> class with specified <see cref="IImageOperations"/> and <see cref="IImageLayerProgressTracker"/>.
        /// </summary>
        /// <param name="imagesApi">The image operations reference managed by docker dotnet framework.</param>
        /// <param name="imageLayerProgressTracker">The progress tracker for image layer pull operations.</param>
        /// <exception cref="ArgumentNullException"><paramref name="imagesApi"/> is <c>null</c>.</exception>
        public DockerImageManager(IImageOperations imagesApi, IImageLayerProgressTracker imageLayerProgressTracker)
        {
            this.imagesApi = imagesApi ?? throw new ArgumentNullException(nameof(imagesApi));
            this.imageLayerProgressTracker = imageLayerProgressTracker;
        }

        /// <inheritdoc/>
        public async Task PullImageAsync(
            string imageName,
            string imageTag,
            string registryToken,
            Action<BasicProgress> progressHandler,
            CancellationToken cancellationToken)
        {
            // Name and tag go in separate fields here, unlike the other methods, which pass the
            // joined "name:tag".
            var imageCreateParameters = new ImagesCreateParameters() { FromImage = imageName, Tag = imageTag };
            // The registry token is sent both in the auth config and as a bearer Authorization
            // header.
            var authConfig = new AuthConfig() { RegistryToken = registryToken };
            var registryAuthHeader = new Dictionary<string, string>()
            {
                {"Authorization", $"Bearer { registryToken }" },
            };

            try
            {
                await imagesApi.CreateImageAsync(
                                    imageCreateParameters,
                                    authConfig,
                                    registryAuthHeader,
                                    GetProgress(progressHandler),
                                    cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The message combines the full "name:tag" image name with the original error
                // text.
                throw new ContainerException(string.Format(CouldNotPullImageFormat, DockerUtils.GetFullImageName(imageName, imageTag), ex.Message));
            }
        }

        /// <inheritdoc/>
        public async Task DeleteImageAsync(
            string imageName,
            string imageTag,
            CancellationToken cancellationToken)
        {
            // Deleting an image that is not present is a silent no-op rather than an error.
            bool doesImageExist = await DoesImageExistAsync(imageName, imageTag, cancellationToken);
            if (!doesImageExist)
            {
                return;
            }

            var fullImageName = DockerUtils.GetFullImageName(imageName, imageTag);

            try
            {
                await imagesApi.DeleteImageAsync(fullImageName, new ImageDeleteParameters(), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The Docker error text is appended directly after the formatted message.
                throw new ContainerException(string.Format(CouldNotDeleteImage, fullImageName) + ex.Message);
            }
        }

        /// <inheritdoc/>
        public async Task<bool> DoesImageExistAsync(
            string imageName,
            string imageTag,
            CancellationToken cancellationToken)
        {
            var fullImageName = DockerUtils.GetFullImageName(imageName, imageTag);

            try
            {
                // The inspect result is discarded; completing without an exception is what signals
                // that the image exists.
                await imagesApi.InspectImageAsync(fullImageName, cancellationToken).ConfigureAwait(false);
            }
            catch (DockerImageNotFoundException)
            {
                // Only Docker's not-found error means absent; any other failure is wrapped as
                // ContainerException rather than reported as false.
                return false;
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new ContainerException(ex.Message);
            }

            return true;
        }

        /// <inheritdoc/>
        public async Task LoadImageFromTarAsync(
            Stream tarFileStream,
            Action<BasicProgress> progressHandler,
            CancellationToken cancellationToken)
        {
            try
            {
                var progress = GetProgress(progressHandler);
                // Progress is reported through the same layer tracker as pulls.
                await imagesApi.LoadImageAsync(new ImageLoadParameters(), tarFileStream, progress, cancellationToken);
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new ContainerException(ex.Message);
            }
        }

        /// <inheritdoc/>
        public async Task<Stream> SaveImageToTarAsync(
            string imageName,
            string imageTag,
            CancellationToken cancellationToken)
        {
            bool doesImageExist = await DoesImageExistAsync(imageName, imageTag, cancellationToken);
            if (!doesImageExist)
            {
                // A missing image raises InvalidOperationException, not ContainerException.
                throw new InvalidOperationException(ImageNotAvailable);
            }

            try
            {
                // The tar stream comes straight from the Docker API and is handed to the caller,
                // who must dispose it.
                Stream tarData = await imagesApi.SaveImageAsync(DockerUtils.GetFullImageName(imageName, imageTag), cancellationToken);
                return tarData;
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new ContainerException(ex.Message);
            }
        }

        /// <inheritdoc/>
        public async Task<string> GetImageIdAsync(
            string imageName,
            string imageTag,
            CancellationToken cancellationToken)
        {
            var fullImageName = DockerUtils.GetFullImageName(imageName, imageTag);

            // The image is inspected twice: once here to check existence, then again below to read
            // the ID.
            bool doesImageExist = await DoesImageExistAsync(imageName, imageTag, cancellationToken);
            if (!doesImageExist)
            {
                throw new InvalidOperationException(ImageNotAvailable);
            }

            ImageInspectResponse image;
            try
            {
                image = await imagesApi.InspectImageAsync(fullImageName, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw new ContainerException(ex.Message);
            }

            // Returns Docker's image ID from the inspect response.
            return image.ID;
        }

        /// <summary>
        /// Adapts Docker JSON progress messages to the caller's BasicProgress handler. The
        /// Progress&lt;T&gt; callback is posted to the captured synchronization context or the
        /// thread pool rather than running inline.
        /// </summary>
        private IProgress<JSONMessage> GetProgress(Action<BasicProgress> progressHandler)
        {
            if (imageLayerProgressTracker == null)
            {
                // Without a tracker, progress messages are accepted and dropped, and
                // progressHandler is never called.
                return new Progress<JSONMessage>();
            }

            return new Progress<JSONMessage>(m =>
            {
                Console.WriteLine(m.Status);
                // The layer status is recorded before progress is computed, so this message
                // already counts toward the completed-layer share.
                imageLayerProgressTracker.UpdateImageLayerStatus(m.ID, m.Status);
                if (progressHandler != null)
                {
                    // Starts from the tracker's overall percentage and message; only the message
                    // may be replaced below.
                    var basicProgress = imageLayerProgressTracker.GetProgress();
                    if (!string.IsNullOrWhiteSpace(m.ProgressMessage))
                    {
                        string customMessage = m.ProgressMessage;

                        // The (current / total) progress info run along the docker download modifier ']' followed by two spaces.
                        // ex. ]     2.825MB/7.766MB
                        if (customMessage.Contains(DockerDownloadSplit))
                        {
                            // Keeps the text after the separator, e.g. "[==>   ]  2.8MB/7.7MB"
                            // yields "2.8MB/7.7MB". RemoveEmptyEntries drops the empty piece when
                            // the message ends with the separator.
                            customMessage = customMessage
                                .Split(DockerDownloadSplitArray, StringSplitOptions.RemoveEmptyEntries)
                                .Last(); 
                        }

                        // The tracker's percentage is kept and only the message is replaced with
                        // Docker's per-layer byte counts.
                        basicProgress = new BasicProgress(basicProgress.Progress, customMessage);
                    }

                    // Called for every message that arrives while a handler is supplied, including
                    // messages with no layer ID.
                    progressHandler(basicProgress);
                }
            });
        }
    }
}
