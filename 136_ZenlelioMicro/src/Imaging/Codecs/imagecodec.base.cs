/*
 * Provides the shared plumbing for image codecs. Public operations such as open, save, delete,
 * move and sub-block loading forward to protected Core methods that derived codecs implement. Each
 * runs under the read side of one reader-writer lock, so disposal, which takes the write side,
 * waits until running operations finish and then blocks new ones. The codec is tied to its
 * document through a weak reference set by AttachTo, and disposal uses it to invalidate the
 * sub-blocks this codec decodes. Saving records a start time and progress values, which
 * GetProgressInfo reports while a progress job is listed with a job manager.
 */
using Zenlelio.Micro.Imaging.Primitives;
using Zenlelio.Micro.Imaging.Resources;
using System.Threading;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Base class of a Codec. This implementation is helping with implementing a codec
    /// </summary>
    public abstract class ImageCodec : IImageCodec, System.IDisposable, IGetProgressInfo, ISubBlockDecoder
    {
        /// <summary>
        /// Recursion is allowed so a thread already holding the read lock can enter it again
        /// without a LockRecursionException, for example when a Core method calls back into a
        /// public wrapper.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        protected ImageCodec() { }

        /// <summary>
        /// The public wrappers call these only while holding the read lock and only while the codec
        /// is not disposed; DisposeCore runs under the write lock and at most once.
        /// </summary>
        protected abstract void OpenCore(IStorageItem storageItem, ImageOpeningOptions options);
        protected abstract void SaveCore(IStorageItem storageItem, ImageSavingOptions options);
        protected abstract void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData);
        protected abstract void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters);
        protected abstract void DisposeCore(bool disposing);

        /// <summary>
        /// Read once without the lock as a fast exit and again after entering the lock, because
        /// Dispose sets it while holding the write lock.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Weak so the codec does not keep the attached document alive; its Target can become null
        /// once the document is collected.
        /// </summary>
        private System.WeakReference imageDocumentReference;

        /// <summary>
        /// The message of the current progress. Set by <see cref="SetProgressInfo"/>
        /// </summary>
        private string progressMessage = null;

        /// <summary>
        /// The percent complete of the current progress. Set by <see cref="SetProgressInfo"/>
        /// </summary>
        private double progressPercentComplete = 0;

        /// <summary>
        /// The time of the start of the current (long taking) operation
        /// </summary>
        private System.DateTime startTime;

        /// <inheritdoc/>
        public event System.EventHandler<ImageDocumentOpenEventArgs> Opened;

        /// <summary>
        /// Gets whether the codec has already been disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        /// <inheritdoc/>
        public CodecCapabilities Capabilities { get; protected set; }

        /// <inheritdoc/>
        public void AttachTo(ImageDocument imageDocument)
        {
            // Replaces any earlier attachment, so Dispose and GetImageDocument then refer to the
            // new document.
            this.imageDocumentReference = new System.WeakReference(imageDocument);
        }

        /// <inheritdoc/>
        public void Open(IStorageItem storageItem, ImageOpeningOptions options)
        {
            // On a disposed codec this returns without opening and without signalling it, because
            // the false result of InvokeMethodWithReadLock is discarded.
            InvokeMethodWithReadLock(() =>
                this.OpenCore(storageItem, options)
            );
        }

        /// <inheritdoc/>
        public void Save(IStorageItem storageItem, ImageSavingOptions options)
        {
            Save(storageItem, options, CancellationToken.None);
        }

        /// <inheritdoc/>
        public void Save(IStorageItem storageItem, ImageSavingOptions options, CancellationToken cancellationToken)
        {
            // A disposed codec makes Save a silent no-op before any progress state is touched.
            if (this.isDisposed) { return; }
            this.startTime = System.DateTime.Now;
            // Progress restarts at 0.1 on the 0.0 to 1.0 scale; an empty message, unlike null,
            // overwrites the previous one.
            SetProgressInfo(0.1, string.Empty);
            if (options.ReportProgress)
            {
                ProgressJob job = null;
                //see if job manager is there
                var jobManager = ApplicationServiceProvider.Instance?.TryGetService<IJobManager>();
                // Without a registered job manager, no job is created, but the save still runs
                // under the lock.
                if (jobManager != null)
                {
                    // This codec, which implements IGetProgressInfo, is handed to the job.
                    job = ProgressJob.Create(null, this, null);
                    // BuildJobName strips the directory and any trailing tilde from the URI
                    // string.
                    job.Name = BuildJobName(storageItem.UriString);
                    jobManager.Add(job);
                }
                try
                {
                    InvokeMethodWithReadLock(() =>
                        this.SaveCore(storageItem, options, cancellationToken)
                    );
                }
                finally
                {
                    // Removal is in finally, so the job leaves the manager even when SaveCore
                    // throws.
                    if (jobManager != null)
                    {
                        jobManager.Remove(job);
                    }
                }
            }
            else
            {
                InvokeMethodWithReadLock(() =>
                    this.SaveCore(storageItem, options, cancellationToken)
                );
            }
        }

        /// <inheritdoc/>
        public void DeleteFile(IStorageItem storageItem)
        {
            // This overload never tries the recycle bin.
            InvokeMethodWithReadLock(() =>
                this.DeleteFileCore(storageItem, false)
            );
        }

        /// <inheritdoc/>
        public void DeleteFile(IStorageItem storageItem, bool useRecycleBin)
        {
            InvokeMethodWithReadLock(() =>
                this.DeleteFileCore(storageItem, useRecycleBin)
            );
        }

        /// <inheritdoc/>
        public void MoveFile(IStorageItem oldStorageItem, IStorageItem newStorageItem)
        {
            InvokeMethodWithReadLock(() => MoveFileCore(oldStorageItem, newStorageItem));
        }

        /// <inheritdoc/>
        public void InitializeSubBlockData(ImageSubBlock subBlock, object codecParameters, object decoderData)
        {
            InvokeMethodWithReadLock(() =>
                InitializeSubBlockDataCore(subBlock, codecParameters, decoderData)
            );
        }

        /// <inheritdoc/>
        public void InitializeSubBlockData(ImageSubBlock subBlock, object codecParameters, object decoderData, out bool loaded)
        {
            // Out parameters cannot be used inside a lambda, so the locking pattern of
            // InvokeMethodWithReadLock is repeated inline here; a disposed codec reports loaded as
            // false.
            if (this.isDisposed)
            {
                loaded = false;
                return;
            }
            readerWriterLock.EnterReadLock();
            try
            {
                // Checked again because Dispose may have finished between the first check and
                // acquiring the lock.
                if (this.isDisposed)
                {
                    loaded = false;
                    return;
                }
                // Goes to the virtual overload, whose default reports loaded as true and loads at
                // once.
                InitializeSubBlockDataCore(subBlock, codecParameters, decoderData, out loaded);
            }
            finally
            {
                readerWriterLock.ExitReadLock();
            }
        }

        /// <inheritdoc/>
        public void InitializeSubBlockMetadata(ImageSubBlock subBlock, object codecParameters)
        {
            InvokeMethodWithReadLock(() =>
                InitializeSubBlockMetadataCore(subBlock, codecParameters)
            );
        }

        /// <inheritdoc/>
        public void Close()
        {
            Dispose(true);
        }

        /// <inheritdoc/>
        public void UpdateFileLocking()
        {
            InvokeMethodWithReadLock(() =>
                UpdateFileLockingCore()
            );
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Builds the result from the fields set by Save and SetProgressInfo without taking the
        /// lock.
        /// </summary>
        ProgressInfo IGetProgressInfo.GetProgressInfo()
        {
            return new ProgressInfo(progressPercentComplete, progressMessage, startTime, null, null);
        }

        /// <summary>
        /// Default for codecs that cannot defer loading: it reports loaded as true and loads
        /// through the abstract overload.
        /// </summary>
        protected virtual void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData, out bool loaded)
        {
            //Don't know, so simply load this now 
            loaded = true;
            InitializeSubBlockDataCore(subBlock, codecParameters, decoderData);
        }

        /// <summary>
        /// The default drops the cancellation token; a codec must override this overload to honour
        /// it.
        /// </summary>
        protected virtual void SaveCore(IStorageItem storageItem, ImageSavingOptions options, CancellationToken cancellationToken)
        {
            SaveCore(storageItem, options);
        }

        /// <summary>
        /// Example: with useRecycleBin true and TryDeleteRestorable returning false, the item is
        /// deleted permanently; with useRecycleBin false, Delete runs directly.
        /// </summary>
        protected virtual void DeleteFileCore(IStorageItem storageItem, bool useRecycleBin)
        {
            bool deleted = false;
            if (useRecycleBin)
            {
                deleted = storageItem.TryDeleteRestorable();
            }
            if (!deleted)
            {
                storageItem.Delete();
            }
        }

        /// <summary>
        /// Moves the file represented by oldStorageItem onto the storage represented by newStorageItem. The type of
        /// oldStorageItem and newStorageItem must match and must support move semantics.
        /// </summary>
        /// <param name="oldStorageItem">The <see cref="IStorageItem"/> represents the old file that is to be moved.</param>
        /// <param name="newStorageItem">The <see cref="IStorageItem"/> represents the new file that oldFile should be moved to.</param>
        protected virtual void MoveFileCore(IStorageItem oldStorageItem, IStorageItem newStorageItem)
        {
            oldStorageItem.Move(newStorageItem);
        }

        /// <summary>
        /// Empty by default; UpdateFileLocking runs it under the read lock.
        /// </summary>
        protected virtual void UpdateFileLockingCore()
        {
        }

        /// <summary>
        /// Returns null when nothing was attached, when the document has been collected, or after
        /// Dispose cleared the reference.
        /// </summary>
        protected ImageDocument TryGetImageDocument()
        {
            if (this.imageDocumentReference != null)
            {
                return this.imageDocumentReference.Target as ImageDocument;
            }
            return null;
        }

        /// <summary>
        /// For code that needs an attached document; it throws ArgumentException instead of
        /// returning null.
        /// </summary>
        protected ImageDocument GetImageDocument()
        {
            var imageDocument = this.TryGetImageDocument();
            if (imageDocument == null) { throw new System.ArgumentException("No image has been attached to this codec"); }
            return imageDocument;
        }

        /// <summary>
        /// updated the information about the current progress.
        /// </summary>
        /// <param name="percentComplete">The percent complete of the current progress (0.0 ... 1.0)</param>
        /// <param name="message">The message of the current progress</param>
        protected void SetProgressInfo(double percentComplete, string message)
        {
            // A null message keeps the previous text, so a caller can update only the percentage.
            if (message != null)
            {
                progressMessage = message;
            }
            this.progressPercentComplete = percentComplete;
        }

        protected void OnOpened(ImageOpeningOptions options)
        {
            if (Opened != null)
            {
                Opened(this, new ImageDocumentOpenEventArgs(options));
            }
        }

        /// <summary>
        /// Sub-blocks of the attached document whose Decoder is this codec are invalidated before
        /// the write lock is taken. DisposeCore then runs only after all read-locked operations
        /// have left.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                //Remove the decoder from the subblocks
                var imageDocument = this.TryGetImageDocument();
                if (imageDocument != null)
                {
                    foreach (ImageSubBlock subBlock in imageDocument.SubBlocks)
                    {
                        if (subBlock.Decoder == this)
                        {
                            subBlock.Invalidate();
                        }
                    }
                }
                //Now dispose the decoder
                readerWriterLock.EnterWriteLock();
                try
                {
                    // Another thread may have finished disposing while this one waited for the
                    // write lock; returning here keeps DisposeCore from running twice.
                    if (this.isDisposed) { return; }
                    this.DisposeCore(disposing);
                    // After this, TryGetImageDocument returns null.
                    this.imageDocumentReference = null;
                    this.isDisposed = true;
                }
                finally
                {
                    readerWriterLock.ExitWriteLock();
                }
                if (disposing)
                {
                    System.GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Example: "dir/image.tif~" yields "image.tif", which is inserted into the save-progress
        /// format string; a null name uses the resource text for a save without a file name.
        /// </summary>
        private static string BuildJobName(string fileName)
        {
            string jobName;
            if (fileName == null)
            {
                jobName = ResourceStrings.ImageCodec_ProgressSaveNoFileName;
            }
            else
            {
                jobName = fileName;
                try
                {
                    // If GetFileName throws ArgumentException, jobName keeps the whole input
                    // string.
                    jobName = System.IO.Path.GetFileName(fileName);
                }
                catch (System.ArgumentException)
                {
                }
                if (jobName.EndsWith("~"))
                {

                    // The range drops only the final character, the tilde.
                    jobName = jobName[0..^1];
                }

                jobName = string.Format(ResourceStrings.ImageCodec_ProgressSaveFileName, jobName);
            }
            return jobName;
        }

        /// <summary>
        /// Returns false without running the action when the codec is disposed, checked before and
        /// after entering the read lock; the lock is released in finally even if the action throws.
        /// </summary>
        private bool InvokeMethodWithReadLock(System.Action action)
        {
            if (this.isDisposed)
            {
                return false;
            }
            readerWriterLock.EnterReadLock();
            try
            {
                if (this.isDisposed)
                {
                    return false;
                }
                action();
                return true;
            }
            finally
            {
                readerWriterLock.ExitReadLock();
            }
        }
    }
}
