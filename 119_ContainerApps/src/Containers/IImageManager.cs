using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ContainerApps.Utils;

namespace ContainerApps.Containers
{
    /// <summary>
    /// Provide interface for image layer progress tracker.
    /// </summary>
    public interface IImageLayerProgressTracker : IProgressTracker
    {
        /// <summary>
        /// Sets layer download status by layer id.
        /// </summary>
        /// <param name="layerId">Layer id.</param>
        /// <param name="status">Current status.</param>
        void UpdateImageLayerStatus(string layerId, string status);
    }

    /// <summary>
    /// Provides interface for manipulating container images.
    /// </summary>
    public interface IImageManager
    {
        /// <summary>
        /// Pulls an image from a registry with a given image name and tag.
        /// </summary>
        /// <param name="imageName">Name of the image to pull from the remote registry.</param>
        /// <param name="imageTag">Tag of the image to pull from the remote registry.</param>
        /// <param name="registryToken">Registry token needed to pull from private registries (optional).</param>
        /// <param name="progressHandler">
        /// Invoked when the image pull operation progresses with a value between 0 and 100 indicating the progress.
        /// </param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>Instance of task that has no return value.</returns>
        Task PullImageAsync(
            string imageName,
            string imageTag,
            string registryToken,
            Action<BasicProgress> progressHandler,
            CancellationToken cancellationToken);

        /// <summary>
        /// Deletes the image with the given name and tag.
        /// </summary>
        /// <param name="imageName">Name of the image to delete.</param>
        /// <param name="imageTag">Tag of the image to delete.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>Instance of task that has no return value.</returns>
        Task DeleteImageAsync(string imageName, string imageTag, CancellationToken cancellationToken);

        /// <summary>
        /// Checks if an image with the given name and tag exists in the local docker engine.
        /// </summary>
        /// <param name="imageName">Name of the image to check.</param>
        /// <param name="imageTag">Tag of the image to check.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>true if the image is available.</returns>
        Task<bool> DoesImageExistAsync(string imageName, string imageTag, CancellationToken cancellationToken);

        /// <summary>
        /// Loads an image from a tar file stream.
        /// </summary>
        /// <param name="tarFileStream">a tar file stream that contains exactly one fullyspecified repository, tag and image.</param>
        /// <param name="progressHandler">Invoked when the image load operation progresses with a value between 0 and 100 indicating the progress.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>Instance of task that has no return value.</returns>
        Task LoadImageFromTarAsync(
            Stream tarFileStream,
            Action<BasicProgress> progressHandler,
            CancellationToken cancellationToken);

        /// <summary>
        /// Saves an image with a given name and tag into a tar file stream.
        /// </summary>
        /// <param name="imageName">Name of the image to save.</param>
        /// <param name="imageTag">Tag of the image to save.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>A stream with a tar file containing one image.</returns>
        Task<Stream> SaveImageToTarAsync(string imageName, string imageTag, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the image id of an image with a given name and tag.
        /// </summary>
        /// <param name="imageName">Name of the image to get the id for.</param>
        /// <param name="imageTag">Tag of the image to get the id for.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>The image id or null if not found.</returns>
        Task<string> GetImageIdAsync(string imageName, string imageTag, CancellationToken cancellationToken);
    }
}
