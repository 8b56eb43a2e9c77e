using System;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces.Tools;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Defines an image codec interface.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface IImageCodec
        : IDisposable, IGetProgressInfo, ISubBlockDecoder
    {
        /// <summary>
        /// Occurs when a file has been opened.
        /// </summary>
        event EventHandler<ImageDocumentOpenEventArgs> Opened;

        /// <summary>
        /// Gets the codecs feature set.
        /// </summary>
        CodecCapabilities Capabilities { get; }

        /// <summary>
        /// Gets a value indicating whether the codec resource is disposed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Attaches this instance to an target image document instance.
        /// </summary>
        /// <param name="imageDocument">The image document instance.</param>
        void AttachTo(ImageDocument imageDocument);

        /// <summary>
        /// Closes the codec resources.
        /// </summary>
        void Close();

        /// <summary>
        /// Delete a file.
        /// </summary>
        /// <param name="storageItem">The source storage item.</param>
        void DeleteFile(IStorageItem storageItem);

        /// <summary>
        /// Delete a file.
        /// </summary>
        /// <param name="storageItem">The source storage item.</param>
        /// <param name="useRecycleBin"><c>true</c> if file should be deleted via the recycle bin; otherwise, use regular file system deletion.</param>
        void DeleteFile(IStorageItem storageItem, bool useRecycleBin);

        /// <summary>
        /// Move a file.
        /// </summary>
        /// <param name="oldStorageItem">The source storage item.</param>
        /// <param name="newStorageItem">The target storage item.</param>
        void MoveFile(IStorageItem oldStorageItem, IStorageItem newStorageItem);

        /// <summary>
        /// Opens a file.
        /// </summary>
        /// <param name="storageItem">The source storage item.</param>
        /// <param name="options">The options.</param>
        void Open(IStorageItem storageItem, ImageOpeningOptions options);

        /// <summary>
        /// Saves the current data content to a target storage item.
        /// </summary>
        /// <param name="storageItem">The target storage item.</param>
        /// <param name="options">The options.</param>
        void Save(IStorageItem storageItem, ImageSavingOptions options);

        /// <summary>
        /// Saves the current data content to a target storage item.
        /// </summary>
        /// <param name="storageItem">The target storage item.</param>
        /// <param name="options">The options.</param>
        /// <param name="cancellationToken">Optional cancellation token.</param>
        void Save(IStorageItem storageItem, ImageSavingOptions options, CancellationToken cancellationToken);

        /// <summary>
        /// Updates file locking after the underlying file was closed.
        /// </summary>
        void UpdateFileLocking();

    }
}
