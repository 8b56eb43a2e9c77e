using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Imaging.Codecs;
using Zenlelio.Micro.Imaging.Primitives;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Imaging.Sharing;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Storage;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Defines an image document.
    /// </summary>
    [Document]
    [DebuggerDisplay("[{documentType}] Name: {name} {Bounds}: {PixelType} Bytes: {size} | Disposed: {isDisposed} (<- must be false)")]
    public partial class ImageDocument : DocumentBase, IImageContainer, IImage, ILockable, IMakeSpace
    {
        private static readonly ILogger Log = new Logger(typeof(ImageDocument));

        private PixelType pixelType;
        private ImageCodec decoder;
        private ImageCodec encoder;
        private readonly object syncProgressInfo = new object();
        private bool isLoading;
        private bool isSaving;

        private BinaryDataCollection attachments;
        private CustomStorage customStorage;

        private Collection<ImageSubsetDefinition> imageSubsetDefinitions;
        private SubsetBounds bounds;
        private int dataChangedEventLockCounter;
        private bool deferEndOpenHandling;
        private FinalAndPreviewImageSubBlockCollection subBlocks = new FinalAndPreviewImageSubBlockCollection();
        private ImageState imageState = new ImageState();
        private readonly Sequencer sequencer = new Sequencer();

        private BitmapSource lastValidThumbnail;
        private ImageAccessor thumbnailAccessor;

        // added for the sake of tile placement
        public SubsetBounds AlignmentOffsetBounds { get; set; } = new();

        #region constructor / destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class.
        /// </summary>
        public ImageDocument() : base("Image")
        {
            // The dispatcher is taken from the main thread when the document is created; every
            // access check and dispatched action goes through it.
            Dispatcher = MainDispatcher.Get();

            // If we are not on the same thread the Dispatcher is not usable
            // This can happen in Blend design mode, because the main window is started with CreateInstanceAndUnwrap
            if (Dispatcher?.Thread != Thread.CurrentThread)
            {
                // Without a usable dispatcher, CheckAccess always returns true and VerifyAccess
                // never throws, so the document is not tied to any thread.
                Dispatcher = null;
            }

            if (Zenlelio.Micro.Diagnostics.ObjectObserver.Instance.TrackImages)
            {
                DocumentObjectObserverHelper.Register(this);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class for a specific <see cref="SubsetBounds"/> with <see cref="PixelType.Gray8"/>.
        /// </summary>
        /// <param name="bounds">
        /// The bounds.
        /// </param>
        public ImageDocument(SubsetBounds bounds)
            : this()
        {
            Initialize(bounds);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class for a specific <see cref="PixelType"/> and <see cref="SubsetBounds"/>.
        /// </summary>
        /// <param name="pixelType">
        /// The pixel type.
        /// </param>
        /// <param name="bounds">
        /// The bounds.
        /// </param>
        public ImageDocument(PixelType pixelType, SubsetBounds bounds)
            : this()
        {
            Initialize(pixelType, bounds);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class for a specific <see cref="PixelType"/> and <see cref="SubsetBounds"/> and with the cluster dimensions <see cref="ImageDimension"/>.
        /// </summary>
        /// <param name="pixelType">
        /// The pixel type.
        /// </param>
        /// <param name="bounds">
        /// The bounds.
        /// </param>
        /// <param name="clusterDimensions">
        /// The cluster dimensions.
        /// </param>
        public ImageDocument(PixelType pixelType, SubsetBounds bounds, ImageDimension[] clusterDimensions)
            : this()
        {
            Initialize(pixelType, bounds, clusterDimensions);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class for a specific <see cref="PixelType"/> and <see cref="SubsetBounds"/> and with the cluster dimensions <see cref="ImageDimension"/>.
        /// </summary>
        /// <param name="pixelType">
        /// The pixel type.
        /// </param>
        /// <param name="bounds">
        /// The bounds.
        /// </param>
        /// <param name="clusterDimensions">
        /// The cluster dimensions.
        /// </param>
        public ImageDocument(PixelType pixelType, SubsetBounds bounds, ImageDimension[] clusterDimensions, bool splitInTiles)
            : this()
        {
            Initialize(pixelType, bounds, clusterDimensions, splitInTiles);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class for a specific <see cref="PixelType"/> and 
        /// size (in x and y).
        /// </summary>
        /// <param name="pixelType">
        /// The pixel type.
        /// </param>
        /// <param name="sizeX">
        /// The size in the x direction.
        /// </param>
        /// <param name="sizeY">
        /// The size in the y direction.
        /// </param>
        public ImageDocument(PixelType pixelType, int sizeX, int sizeY)
            : this()
        {
            Initialize(pixelType, new SubsetBounds(sizeX, sizeY));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDocument"/> class for a specific <see cref="PixelType"/> and 
        /// size (in x, y and z).
        /// </summary>
        /// <param name="pixelType">
        /// The pixel type.
        /// </param>
        /// <param name="sizeX">
        /// The size in the x direction.
        /// </param>
        /// <param name="sizeY">
        /// The size in the y direction.
        /// </param>
        /// <param name="sizeZ">
        /// The size in the z direction.
        /// </param>
        public ImageDocument(PixelType pixelType, int sizeX, int sizeY, int sizeZ)
            : this()
        {
            Initialize(pixelType, new SubsetBounds
                                      {
                                          SizeX = sizeX,
                                          SizeY = sizeY,
                                          SizeZ = sizeZ
                                      });
        }

        #endregion

        #region public members
        /// <summary>
        /// Gets the <see cref="BinaryDataCollection"/>.
        /// </summary>
        public BinaryDataCollection Attachments
        {
            get { return attachments ?? (attachments = new BinaryDataCollection()); }
        }

        /// <summary>
        /// Gets the custom storage providing unstructured attachment support.
        /// </summary>
        public CustomStorage CustomStorage
        {
            get { return customStorage ?? (customStorage = new CustomStorage()); }
        }

        /// <summary>
        /// Gets the image subset definitions.
        /// </summary>
        public Collection<ImageSubsetDefinition> ImageSubsetDefinitions
        {
            get { return imageSubsetDefinitions; }
        }

        /// <summary>
        /// Gets or sets the pixel type.
        /// </summary>
        /// <value>The pixel type.</value>
        public PixelType PixelType
        {
            get
            {
                // The field is read into a local once so that a concurrent Dispose setting it to
                // null cannot break the check-then-lock sequence below.
                var localSubBlocks = subBlocks;
                if (localSubBlocks != null)
                {
                    try
                    {
                        // The read lock keeps Count and the first element consistent if another
                        // thread is adding or clearing sub blocks at the same time.
                        localSubBlocks.AccessLock.EnterReadLock();
                        if (localSubBlocks.Count > 0)
                        {
                            // The first sub block decides the pixel type, and the cached field is
                            // refreshed as a side effect. With no sub blocks, the value last
                            // cached (or the default) is returned.
                            pixelType = localSubBlocks[0].PixelType;
                        }
                    }
                    finally
                    {
                        localSubBlocks.AccessLock.ExitReadLock();
                    }
                }

                return pixelType;
            }
       }

        /// <summary>
        /// Gets the image sub blocks.
        /// </summary>
        public FinalAndPreviewImageSubBlockCollection SubBlocks
        {
            get { return subBlocks ?? (subBlocks = new FinalAndPreviewImageSubBlockCollection()); }
        }

        /// <summary>
        /// Get the data size.
        /// </summary>
        public long DataSize
        {
            get
            {
                var dataSize = 0L;
                // After Dispose, subBlocks is null and the size reads as 0 instead of throwing.
                if (subBlocks != null)
                {
                    foreach (var subBlock in subBlocks)
                    {
                        dataSize += subBlock.DataSize;
                    }
                }

                return dataSize;
            }
        }

        /// <summary>
        /// Gets the state of the image.
        /// </summary>
        public ImageState ImageState
        {
            get
            {
                return imageState;
            }
        }

        /// <summary>
        /// Gets the graphic layer usage used by default for this document.
        /// </summary>
        public virtual GraphicLayerUsage DefaultGraphicLayerUsage
        {
            get { return GraphicLayerUsage.Annotation; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether updates for tiles are suppressed.
        /// </summary>
        public bool SuppressUpdateForTiles { get; set; }

        /// <summary>
        /// gets or sets the <see cref="SubsetBounds"/> of the <see cref="ImageDocument"/>.
        /// </summary>
        /// <value>The bounds.</value>
        public SubsetBounds Bounds
        {
            get { return bounds ?? (bounds = new SubsetBounds()); }
            private set
            {
                // The order matters: listeners and subset definitions read Bounds, so the field
                // must be set first, and metadata is synchronised last from the new value.
                bounds = value;

                OnPropertyChanged("Bounds");

                OnBoundsChanged();

                UpdateSubsetDefinitions();

                if (metadata != null)
                {
                    metadata.SynchronizeFrom(this, bounds);
                }
            }
        }

        private SubsetBounds experimentHotSpot = new SubsetBounds();

        /// <summary>
        /// Gets or sets the Hot spot inside stitched image that corresponds with image dimensions W, B, I, R ..
        /// </summary>
        public SubsetBounds ExperimentHotSpot
        {
            get
            {
                return experimentHotSpot;
            }
            set
            {
                // A frozen clone is stored so that callers cannot change the hot spot after
                // assigning it. Null becomes empty bounds, so the getter never returns null.
                experimentHotSpot = value?.Clone() ?? new SubsetBounds();
                experimentHotSpot.Freeze();

                OnThisPropertyChanged(nameof(ExperimentHotSpot));
            }
        }

        /// <summary>
        /// Gets the image sub blocks.
        /// </summary>
        ImageSubBlockCollection IImageContainer.SubBlocks
        {
            get { return subBlocks ?? (subBlocks = new FinalAndPreviewImageSubBlockCollection()); }
        }

        /// <summary>
        /// Gets the physical memory used by the sub blocks.
        /// </summary>
        long IMakeSpace.PhysicalMemoryUsageBytes
        {
            get { return MakeSpace.AggregateMakeSpace(SubBlocks).PhysicalMemoryUsageBytes; }
        }

        /// <summary>
        /// Registers the file types of image documents.
        /// </summary>
        /// <param name="fileTypeInfoPoolService">The file type info pool service.</param>
        public static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
        {
            IRegisterFileTypeInfos registration = new RegisterFileTypeImageDocument();
            registration.RegisterFileTypeInfos(fileTypeInfoPoolService);
        }

        /// <summary>
        /// Sets the default name for the given naming category.
        /// </summary>
        /// <param name="namingCategory">The naming category.</param>
        /// <param name="additionalToken">The additional token.</param>
        /// <param name="originalName">The original name.</param>
        public void SetDefaultNameForCategory(string namingCategory, string additionalToken, string originalName)
        {
            var nameProvider = ApplicationServiceProvider.Instance.GetService<IIndexedNameProviderService>();
            if (nameProvider.IndexedNames.Contains(namingCategory))
            {
                Name = nameProvider.CreateNewName(namingCategory, this, additionalToken, originalName);
                return;
            }

            SetDefaultName();
        }

        /// <summary>
        /// Gets the memory used by the sub blocks.
        /// </summary>
        /// <returns>The memory usage in bytes.</returns>
        public long GetMemoryUsage()
        {
            var memoryUsage = 0L;
            if (subBlocks != null)
            {
                foreach (var subBlock in subBlocks)
                {
                    memoryUsage += subBlock.MemoryUsage;
                }
            }

            return memoryUsage;
        }

        /// <summary>
        /// Recalculates the bounds from the sub blocks.
        /// </summary>
        public virtual void RecalculateBounds()
        {
            // Caches are dropped first so that Bounds and TotalMemorySize are computed from the
            // current sub blocks, not from stale values.
            SubBlocks.InvalidateCaches();
            Bounds = subBlocks.Bounds;
            SetSize(subBlocks.TotalMemorySize);
        }

        /// <summary>
        /// Opens the document from the given storage.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="readOnly">if set to <c>true</c> the document is opened read only.</param>
        public override void Open([DisallowNull] IStorageItem storage, bool readOnly)
        {
            OpenCore(storage, readOnly, true);
        }

        /// <summary>
        /// Opens the document from the given storage item.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="options">The options.</param>
        public void Open(IStorageItem storageItem, ImageOpeningOptions options)
        {
            InternalOpen(storageItem, options);
        }

        /// <summary>
        /// Opens the document from the given uri.
        /// </summary>
        /// <param name="uriString">The uri string.</param>
        /// <param name="options">The options.</param>
        public void Open(string uriString, ImageOpeningOptions options)
        {
            var storageItem = ResolveUri(uriString);
            InternalOpen(storageItem, options);
        }

        /// <summary>
        /// Loads the data of all sub blocks and closes the files.
        /// </summary>
        public void FinishLoading()
        {
            foreach (var subBlock in SubBlocks)
            {
                // Each sub block is locked while its data is pulled in and its decoder reset; the
                // files are only closed after every block has been loaded.
                subBlock.Lock();
                try
                {
                    subBlock.BeginImageDataAccess();
                    subBlock.ResetDecoder(subBlock.Decoder);
                }
                finally
                {
                    subBlock.Unlock();
                }
            }

            CloseFiles();
        }

        /// <summary>
        /// Creates an accessor for the whole image.
        /// </summary>
        /// <returns>The accessor.</returns>
        public ImageAccessor CreateAccessor()
        {
            return CreateAccessor(null, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Creates an accessor for the given bounds.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <returns>The accessor.</returns>
        public ImageAccessor CreateAccessor(SubsetBounds bounds)
        {
            return CreateAccessor(bounds, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Creates an accessor for the given bounds and origin.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="origin">The origin.</param>
        /// <returns>The accessor.</returns>
        public ImageAccessor CreateAccessor(SubsetBounds bounds, BoundsOrigin origin)
        {
            if (bounds == null)
            {
                bounds = Bounds;
            }
            else
            {
                // Relative or partial bounds are turned into effective bounds against the whole
                // document before the accessor is built.
                bounds = SubsetBounds.GetEffectiveBounds(Bounds, bounds, origin);
            }

            return new ImageAccessor((IImageContainer)this, bounds, origin);
        }

        /// <summary>
        /// Changes the bounds.
        /// </summary>
        /// <param name="newBounds">The new bounds.</param>
        public void ChangeBounds([DisallowNull] SubsetBounds newBounds)
        {
            Bounds = newBounds.Clone();
        }

        /// <summary>
        /// Takes the storage item of the other image if this document has none.
        /// </summary>
        /// <param name="otherImage">The other image.</param>
        public void SetStorageItemFromImage(ImageDocument otherImage)
        {
            if (StorageItem == null && otherImage != null)
            {
                StorageItem = otherImage.StorageItem;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Saves the document.
        /// </summary>
        /// <param name="options">The options.</param>
        public void Save(ImageSavingOptions options)
        {
            // If starting the save is refused, nothing is written and no end-of-save handling
            // runs.
            if (!InternalStartSave(StorageItem))
            {
                return;
            }

            // The exception is only captured here so that InternalEndSave always runs with the
            // outcome. InternalEndSave decides what happens to the error.
            Exception error = null;
            try
            {
                InternalSave(StorageItem, false, options);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                InternalEndSave(StorageItem, false, error);
            }
        }

        /// <summary>
        /// Saves a copy of the document.
        /// </summary>
        /// <param name="uriString">The uri string.</param>
        /// <param name="options">The options.</param>
        public void SaveCopy(string uriString, ImageSavingOptions options)
        {
            // An empty URI gives a null storage item, which makes the save fall back to the
            // document's own StorageItem.
            var storageItem = string.IsNullOrEmpty(uriString) ? null : ResolveUri(uriString);
            SaveCopy(storageItem, options, CancellationToken.None);
        }

        /// <summary>
        /// Saves a copy of the document.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="options">The options.</param>
        public void SaveCopy(IStorageItem storageItem, ImageSavingOptions options)
        {
            SaveCopy(storageItem, options, CancellationToken.None);
        }

        /// <summary>
        /// Saves a copy of the document.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="options">The options.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public void SaveCopy([MaybeNull] IStorageItem storageItem, ImageSavingOptions options, CancellationToken cancellationToken)
        {
            if (!InternalStartSave(storageItem))
            {
                return;
            }

            Exception error = null;
            try
            {
                InternalSave(storageItem, true, options, cancellationToken);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                InternalEndSave(storageItem, true, error);
            }
        }

        /// <summary>
        /// Saves the document under a new uri.
        /// </summary>
        /// <param name="uriString">The uri string.</param>
        /// <param name="options">The options.</param>
        public void SaveAs(string uriString, ImageSavingOptions options)
        {
            var storageItem = ResolveUri(uriString);
            SaveAs(storageItem, options);
        }

        /// <summary>
        /// Saves the document to a new storage item.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="options">The options.</param>
        public void SaveAs([DisallowNull] IStorageItem storageItem, ImageSavingOptions options)
        {
            if (storageItem == null)
            {
                throw new ArgumentException("Target storage must be specified in this method", nameof(storageItem));
            }

            if (!InternalStartSave(storageItem))
            {
                return;
            }

            Exception error = null;
            try
            {
                InternalSave(storageItem, false, options);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                InternalEndSave(storageItem, false, error);
            }
        }

        /// <summary>
        /// Saves the document with the given options.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="saveCopy">if set to <c>true</c> a copy is saved.</param>
        /// <param name="options">The options.</param>
        public void SaveCore(IStorageItem storageItem, bool saveCopy, ImageSavingOptions options)
        {
            InternalSave(storageItem, saveCopy, options);
        }

        /// <summary>
        /// Begins saving the document asynchronously under a new uri.
        /// </summary>
        /// <param name="uriString">The uri string.</param>
        /// <param name="options">The options.</param>
        public void BeginSaveAs(string uriString, ImageSavingOptions options)
        {
            var storageItem = ResolveUri(uriString);
            InternalBeginSave(storageItem, false, options);
        }

        /// <summary>
        /// Begins saving the document asynchronously to a new storage item.
        /// </summary>
        /// <param name="storage">The storage.</param>
        /// <param name="options">The options.</param>
        public void BeginSaveAs(IStorageItem storage, ImageSavingOptions options)
        {
            InternalBeginSave(storage, false, options);
        }

        /// <summary>
        /// Begins saving a copy of the document asynchronously.
        /// </summary>
        /// <param name="uriString">The uri string.</param>
        /// <param name="options">The options.</param>
        public void BeginSaveCopy(string uriString, ImageSavingOptions options = null)
        {
            var storageItem = ResolveUri(uriString);
            InternalBeginSave(storageItem, true, options);
        }

        /// <summary>
        /// Raises the data changed event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        public void RaiseDataChanged(ImageDataChangedEventArgs e)
        {
            if (IsDataChangedNull())
            {
                return;
            }

            RaiseDataChangedOverride(e);
        }

        /// <summary>
        /// Closes and opens the file again.
        /// </summary>
        public virtual void ReOpenFile()
        {
            CloseFiles();
            base.Open(StorageItem);
        }

        /// <summary>
        /// Suppresses all events until the returned object is disposed.
        /// </summary>
        /// <returns>The object that ends the suppression.</returns>
        public IDisposable SuppressEvents()
        {
            if (SuppressAllEvents)
            {
                // Suppression is already active, so the returned object does nothing; only the
                // outermost caller turns suppression off again. Nesting therefore relies on the
                // outermost object being disposed last.
                return new DisposeDelegate(() => { });
            }

            SuppressAllEvents = true;
            return new DisposeDelegate(() => { SuppressAllEvents = false; });
        }

        /// <summary>
        /// Sets the decoder.
        /// </summary>
        /// <param name="decoder">The decoder.</param>
        public void SetDecoder(ImageCodec decoder)
        {
            if (decoder == null)
            {
                throw new ArgumentNullException(nameof(decoder));
            }

            if (decoder == this.decoder)
            {
                return;
            }

            // Every sub block that already has a decoder must use this same decoder; mixing
            // decoders within one document is rejected before the current one is disposed.
            var conflictingSubBlock = SubBlocks.FirstOrDefault(x => x.Decoder != null && x.Decoder != decoder);
            if (conflictingSubBlock != null)
            {
                throw new InvalidOperationException(
                    $"Error trying to set decoder {decoder} on {this}: " +
                    $"The subblock with {nameof(ImageSubBlock.UniqueId)} {conflictingSubBlock.UniqueId} has a different decoder: {conflictingSubBlock.Decoder}.");
            }

            // The previous decoder is disposed before being replaced because the document owns it.
            this.decoder?.Dispose();
            this.decoder = decoder;
            decoder.AttachTo(this);
        }

        /// <summary>
        /// Frees memory of the sub blocks.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The freed memory.</returns>
        long? IMakeSpace.MakeSpace(int level)
        {
            return MakeSpace.AggregateMakeSpace(SubBlocks).MakeSpace(level);
        }
        #endregion

        #region protected members

        protected override void AsyncSaveWorkerDoWorkCore(IStorageItem storage, bool saveCopy, DocumentSavingOptions options)
        {
            if (options is ImageSavingOptions imageSavingOptions)
            {
                SaveCore(storage, saveCopy, imageSavingOptions);
                return;
            }

            base.AsyncSaveWorkerDoWorkCore(storage, saveCopy, options);
        }

        /// <summary>
        /// Called when the bounds have changed.
        /// </summary>
        protected virtual void OnBoundsChanged()
        {
        }

        protected override void OnBeginSave(IStorageItem storageItem)
        {
            base.OnBeginSave(storageItem);

            var information = this.Metadata.Information;
            // The user name and each channel's original colour are written into the metadata on
            // every save so that they reflect the state when the file was written.
            information.Document.UserName = Environment.UserName;

            if (this.Metadata.HasDisplaySetting)
            {
                foreach (var channel in this.Metadata.DisplaySetting.Channels)
                {
                    channel.OriginalColor = channel.Color;
                }
            }

            customStorage?.PrepareSave(this);
        }

        protected override void OnEndOpen()
        {
            var documentMetadata = this.Metadata.Information.Document;
            if (!documentMetadata.HasCreationDate && FileInfo != null)
            {
                documentMetadata.CreationDate = FileInfo.CreationTime;
            }
        }

        protected override void OnEndSave()
        {
            if (FileInfo != null)
            {
                this.Metadata.Information.Document.CreationDate = FileInfo.CreationTime;
            }
        }

        protected override void CloseFilesCore()
        {
            if (decoder != null)
            {
                decoder.Opened -= OpenCompleted;
                decoder.Dispose();
                decoder = null;
            }

            if (encoder != null)
            {
                encoder.Dispose();
                encoder = null;
            }
        }

        protected override void DeleteFileCore(bool shouldUseRecycleBin)
        {
            var fileTypeInfoPoolService = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
            var fileTypeInfo = fileTypeInfoPoolService.GetInfo(StorageItem.Name);

            // An unknown or non-image codec makes ThrowInvalidFileNameException raise; the null
            // checks below only guard the case where it does not throw.
            if (fileTypeInfo == null || fileTypeInfo.CodecType == null || !fileTypeInfo.CodecType.IsSubclassOf(typeof(ImageCodec)))
            {
                ThrowInvalidFileNameException(StorageItem.UserFriendlyUriString);
            }

            if (fileTypeInfo != null && fileTypeInfo.CodecType != null)
            {
                var codec = Activator.CreateInstance(fileTypeInfo.CodecType) as ImageCodec;
                if (codec != null)
                {
                    codec.AttachTo(this);
                    codec.DeleteFile(StorageItem, shouldUseRecycleBin);
                    codec.Dispose();
                }
            }
        }

        protected override void RenameFileCore(IStorageItem newStorageItem)
        {
            // The files are closed before the move so that the open decoder does not hold the old
            // file.
            CloseFiles();

            var fileTypeInfoPoolService = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
            var fileTypeInfo = fileTypeInfoPoolService.GetInfo(newStorageItem.Name);
            var codecType = fileTypeInfo?.CodecType;

            if (codecType == null || !fileTypeInfo.CodecType.IsSubclassOf(typeof(ImageCodec)))
            {
                ThrowInvalidFileNameException(newStorageItem.Name);
                return;
            }

            var codec = Activator.CreateInstance(codecType) as ImageCodec;
            if (codec != null)
            {
                codec.AttachTo(this);
                codec.MoveFile(StorageItem, newStorageItem);
                codec.Dispose();
            }

            var oldStorageItem = StorageItem;
            // The document now points at the new location and is no longer a temporary file;
            // listeners are told as if the document had been saved there.
            StorageItem = newStorageItem;
            IsTempFile = false;

            OnSaved(new DocumentSaveEventArgs(oldStorageItem, newStorageItem, false));
        }

        protected override ProgressInfo GetProgressInfoCore()
        {
            IGetProgressInfo progressSource = null;

            // The flags are read under the lock, but GetProgressInfo is called outside it so that
            // a slow codec cannot block the open or save paths that set the flags.
            lock (syncProgressInfo)
            {
                if (isLoading)
                {
                    progressSource = decoder;
                }
                else if (isSaving)
                {
                    progressSource = encoder;
                }
            }

            if (progressSource != null)
            {
                return progressSource.GetProgressInfo();
            }

            return ProgressInfo.Zero;
        }

        protected override bool CanOpenCore(IStorageItem storageItem)
        {
            var fileTypeInfoPoolService = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
            var fileTypeInfo = fileTypeInfoPoolService.GetInfo(storageItem.Name);

            return fileTypeInfo != null
                && fileTypeInfo.CodecType != null
                && fileTypeInfo.CodecType.IsSubclassOf(typeof(ImageCodec))
                && (fileTypeInfo.Usage & FileTypeUsage.Open) != 0;
        }

        protected override bool CanSaveAsCore(IStorageItem storageItem)
        {
            var fileTypeInfoPoolService = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
            var fileTypeInfo = fileTypeInfoPoolService.GetInfo(storageItem.Name);

            return fileTypeInfo != null
                && fileTypeInfo.CodecType != null
                && fileTypeInfo.CodecType.IsSubclassOf(typeof(ImageCodec))
                && (fileTypeInfo.Usage & FileTypeUsage.Save) != 0;
        }

        protected override void OpenCore(IStorageItem storageItem, bool readOnly, bool loadOnDemand)
        {
            InternalOpen(storageItem, new ImageOpeningOptions { IsReadOnly = readOnly, IsLoadOnDemand = loadOnDemand });
        }

        protected override EventArgs GetDefaultDataChangedEventArgs()
        {
            return ImageDataChangedEventArgs.All;
        }

        protected sealed override void RaiseDataChangedOverride(EventArgs e)
        {
            if (SuppressAllEvents)
            {
                return;
            }

            var imageArgs = e as ImageDataChangedEventArgs;
            var changedBounds = imageArgs?.Bounds;
            var previewBounds = imageArgs?.PreviewBounds;
            var dirtyBounds = imageArgs?.DirtyBounds;

            // Missing or empty bounds mean the whole image changed. Frozen clones are passed on so
            // that handlers on other threads see fixed values.
            if (SubsetBounds.IsNullOrEmpty(changedBounds))
            {
                changedBounds = Bounds;
            }

            if (SubsetBounds.IsNullOrEmpty(dirtyBounds))
            {
                dirtyBounds = Bounds;
            }

            if (changedBounds != null)
            {
                changedBounds = changedBounds.Clone();
                changedBounds.Freeze();
            }

            if (previewBounds != null)
            {
                previewBounds = previewBounds.Clone();
                previewBounds.Freeze();
            }

            if (dirtyBounds != null)
            {
                dirtyBounds = dirtyBounds.Clone();
                dirtyBounds.Freeze();
            }

            var args = new ImageDataChangedEventArgs(imageArgs?.Hints ?? ImageDataChangeHints.All, changedBounds, previewBounds, dirtyBounds);
            if (imageArgs != null)
            {
                args.RequestSynchronousComposition = imageArgs.RequestSynchronousComposition;
                args.DxRenderSpecific = imageArgs.DxRenderSpecific;
            }

            // Pixel-only changes are raised straight away on the calling thread, even during a
            // reopen. Every other change is skipped while a reopen holds the lock counter, and is
            // otherwise dispatched.
            if (args.Hints == ImageDataChangeHints.Pixels)
            {
                OnDataChanged(args);
                return;
            }

            if (dataChangedEventLockCounter > 0)
            {
                return;
            }

            DispatchedAction.Invoke<ImageDataChangedEventArgs>(OnDataChanged, args);
        }

        /// <summary>
        /// Called when the image data has changed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnDataChanged(ImageDataChangedEventArgs e)
        {
            base.OnDataChanged(e);
        }

        protected sealed override void OnDataChanged(EventArgs e)
        {
            if (e is ImageDataChangedEventArgs imageArgs)
            {
                OnDataChanged(imageArgs);
                return;
            }

            base.OnDataChanged(e);
        }

        /// <summary>
        /// Opens the image from the given storage item.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="options">The options.</param>
        protected virtual void InternalOpen(IStorageItem storageItem, ImageOpeningOptions options)
        {
            try
            {
                // The counter is above zero while any open runs, so ReopenImage does not start
                // another reopen concurrently.
                Interlocked.Increment(ref reopenCounter);
                InternalOpen(storageItem, options, out _);
            }
            finally
            {
                Interlocked.Decrement(ref reopenCounter);
            }
        }

        /// <summary>
        /// Opens the image from the given storage item.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="options">The options.</param>
        /// <param name="boundsOfNewSubBlocks">The bounds of the sub blocks that have been read.</param>
        protected virtual void InternalOpen(IStorageItem storageItem, ImageOpeningOptions options, out SubsetBounds boundsOfNewSubBlocks)
        {
            var useSharedImageInfo = options.EnableFileWatcher;

            // A read-only plain open switches to live-update options when an acquisition is
            // publishing this file through shared memory.
            if (options.IsReadOnly && !options.EnableFileWatcher && !options.IsReopenMode && !options.IsIncrementalReopenMode && !options.UseSharedPixelAccess)
            {
                useSharedImageInfo = IsSharedImageInfoChannelAvailable(storageItem.UriString);
                if (useSharedImageInfo)
                {
                    options = new ImageOpeningOptions
                    {
                        UseAdditionalPreviewFile = options.UseAdditionalPreviewFile,
                        UseSharedPixelAccess = true,
                        IsConcurrentMode = true,
                        IsReadOnly = true,
                        IsLoadOnDemand = true,
                        EnableAutoReopen = true,
                        EnableFileWatcher = true
                    };
                }
            }

            if (!options.IsReopenMode && !options.IsIncrementalReopenMode && !useSharedImageInfo)
            {
                CloseSharedImageInfoClient();
            }

            // An incremental reopen is only used when the existing decoder supports it. Otherwise
            // the path falls back to a full reload, even if incremental mode was requested.
            var isIncrementalOpen = options.IsIncrementalReopenMode
                && decoder != null
                && decoder.Capabilities.HasFlag(CodecCapabilities.SupportsIncrementalReopen);

            // Preview sub blocks are removed before loading; they are merged back in after the
            // open if a preview image is used.
            if (previewImage != null)
            {
                SubBlocks.RemovePreviewSubBlocks();
            }

            usePageFileForReopenOfMainFile = options.UseSystemPagingFile;
            isAlignXyLockedForReopen = options.IsAlignXYLocked;
            SubBlocks.UseAccessLockInternally = options.UseSharedPixelAccess || options.IsConcurrentMode;

            InternalStartOpen(storageItem, options.IsReadOnly, isIncrementalOpen);

            if (decoder != null)
            {
                // The handler is always removed before being added again, so that repeated reopens
                // with the same decoder do not fire OpenCompleted more than once.
                decoder.Opened -= OpenCompleted;
            }

            if (!options.IsReopenMode && !options.IsIncrementalReopenMode && decoder != null)
            {
                decoder.Dispose();
                decoder = null;
            }

            if (!isIncrementalOpen)
            {
                Attachments?.Clear();
            }

            // For an incremental open, only the sub blocks appended after this index are new, and
            // they define the dirty bounds. For example, with 10 blocks before and 14 after,
            // blocks 10 to 13 are new.
            var firstNewSubBlockIndex = isIncrementalOpen ? SubBlocks.Count : 0;

            if (decoder == null && options.Codec != null)
            {
                decoder = options.Codec;
            }
            else if (decoder == null)
            {
                var fileTypeInfoPoolService = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
                var fileTypeInfo = fileTypeInfoPoolService.GetInfo(storageItem.Name);

                if (fileTypeInfo == null || fileTypeInfo.CodecType == null || !fileTypeInfo.CodecType.IsSubclassOf(typeof(ImageCodec)))
                {
                    ThrowInvalidFileNameException(storageItem.UriString);
                }

                if (fileTypeInfo != null && fileTypeInfo.CodecType != null)
                {
                    decoder = Activator.CreateInstance(fileTypeInfo.CodecType) as ImageCodec;
                }
            }

            if (decoder == null)
            {
                throw new InvalidOperationException("No Decoder available");
            }

            decoder.AttachTo(this);
            decoder.Opened += OpenCompleted;

            lock (syncProgressInfo)
            {
                isLoading = true;
            }

            // The previous lock state is captured first so that the finally block can restore it
            // even if the decoder throws.
            var wasUpdateOnLoadLocked = this.Metadata.DisplaySetting.IsUpdateOnLoadLocked;
            try
            {
                if (options.IsUpdateDisplaySettingLocked)
                {
                    this.Metadata.DisplaySetting.IsUpdateOnLoadLocked = true;
                }

                if (!isIncrementalOpen)
                {
                    subBlocks?.Clear();
                }

                // The decoder fills the sub blocks and raises Opened, which updates the bounds
                // through OpenCompleted.
                decoder.Open(storageItem, options);
            }
            catch (NotSupportedException ex)
            {
                var message = string.Format(ResourceStrings.ImageCodec_UnsupportedFileFormat, storageItem.UriString);
                throw new UserException(message, (string)null, ex);
            }
            finally
            {
                lock (syncProgressInfo)
                {
                    isLoading = false;
                }

                if (options.IsUpdateDisplaySettingLocked)
                {
                    this.Metadata.DisplaySetting.IsUpdateOnLoadLocked = wasUpdateOnLoadLocked;
                }
            }

            // The data is loaded eagerly and the files are closed only for mapped, non-shared
            // opens that are not load-on-demand.
            if (!options.IsLoadOnDemand && options.UseFileMapping && !options.UseSharedPixelAccess)
            {
                FinishLoading();
            }

            SubsetBounds newBounds = null;
            var newSubBlocks = new ImageSubBlockCollection();
            if (isIncrementalOpen)
            {
                for (var index = firstNewSubBlockIndex; index < SubBlocks.Count; index++)
                {
                    newSubBlocks.Add(SubBlocks[index]);
                }

                newBounds = newSubBlocks.GetBounds();
            }

            if (options.UseAdditionalPreviewFile && previewImage != null)
            {
                SubBlocks.MergeWithPreviewSubBlocks(previewImage.SubBlocks, newSubBlocks);
            }
            else
            {
                ClosePreviewImage();
            }

            RecalculateBounds();

            if (newBounds == null)
            {
                newBounds = Bounds;
            }

            boundsOfNewSubBlocks = newBounds;

            // During a reopen, the end-of-open handling is deferred so that InternalReopenImage
            // can raise the events itself on the dispatcher.
            if (!deferEndOpenHandling)
            {
                InternalEndOpen(storageItem, options.IsIncrementalReopenMode, newBounds);
            }

            HasSharedAccess = options.UseSharedPixelAccess;

            // The shared-memory reader is opened only once, on the first real open, never during a
            // reopen.
            if (!options.IsReopenMode && !options.IsIncrementalReopenMode)
            {
                if (useSharedImageInfo && sharedImageInfoReader == null)
                {
                    OpenSharedImageInfoReader(storageItem.UriString, options.UseAdditionalPreviewFile);
                }
            }
        }

        /// <summary>
        /// Ends the opening of the document.
        /// </summary>
        /// <param name="storageItem">The storage item.</param>
        /// <param name="incrementalOpen">if set to <c>true</c> the document was opened incrementally.</param>
        /// <param name="boundsOfNewPart">The bounds of the new part.</param>
        protected void InternalEndOpen(IStorageItem storageItem, bool incrementalOpen, SubsetBounds boundsOfNewPart)
        {
            var args = new ImageDataChangedEventArgs(ImageDataChangeHints.All | ImageDataChangeHints.Incremental, (SubsetBounds)null, (SubsetBounds)null, boundsOfNewPart);
            base.InternalEndOpen(storageItem, args);
        }

        /// <summary>
        /// Raises the data changed and opened events at the end of an open.
        /// </summary>
        /// <param name="incrementalOpen">if set to <c>true</c> the document was opened incrementally.</param>
        /// <param name="boundsOfNewPart">The bounds of the new part.</param>
        protected void InternalRaiseDataChangedOnEndOpen(bool incrementalOpen, SubsetBounds boundsOfNewPart)
        {
            // Events frozen during the reopen are unfrozen before the final change and opened
            // events are raised.
            FreezeEvents(false);

            if (!SuppressAllEvents)
            {
                if (incrementalOpen)
                {
                    var args = new ImageDataChangedEventArgs(ImageDataChangeHints.All | ImageDataChangeHints.Incremental, (SubsetBounds)null, (SubsetBounds)null, boundsOfNewPart);
                    RaiseDataChanged(args);
                }
                else
                {
                    RaiseDataChanged();
                }

                OnOpened(new DocumentOpenEventArgs(StorageItem, true, false));
            }
        }

        protected override void SaveCore(IStorageItem storageItem, bool saveCopy)
        {
            InternalSave(storageItem, saveCopy, new ImageSavingOptions { AddXmlMetadata = true, ReportProgress = true });
        }

        protected override object GetThumbnailCore()
        {
            var thumbnail = TryGetThumbnailFromAttachment();
            if (thumbnail != null)
            {
                return thumbnail;
            }

            var displaySetting = this.Metadata.DisplaySetting.Clone();

            // For pyramid-capable images that have no pyramid yet, the last thumbnail is reused
            // instead of rendering the full resolution.
            if (this.CanHavePyramid() && !this.HasImagePyramid() && lastValidThumbnail != null)
            {
                return lastValidThumbnail;
            }

            // Rendering gets at most 500 ms; on timeout, the last good thumbnail is used if one
            // exists.
            var cancellationTokenSource = new CancellationTokenSource(500);
            var cancellationToken = cancellationTokenSource.Token;

            if (thumbnailAccessor == null || !thumbnailAccessor.Bounds.Matches(Bounds))
            {
                thumbnailAccessor = CreateAccessor();
            }

            thumbnail = thumbnailAccessor.GetThumbnail(256, displaySetting, cancellationToken);

            if (cancellationToken.IsCancellationRequested && lastValidThumbnail != null)
            {
                thumbnail = lastValidThumbnail;
            }

            // A 1x1 result counts as invalid and is neither cached nor returned.
            if (thumbnail != null && (thumbnail.PixelWidth > 1 || thumbnail.PixelHeight > 1))
            {
                lastValidThumbnail = thumbnail;
                return thumbnail;
            }

            return null;
        }

        protected override bool GetHasRatingCore()
        {
            return true;
        }

        protected override bool CanSaveAsyncCore()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseSharedImageInfoClient();

                if (decoder != null)
                {
                    decoder.Opened -= OpenCompleted;
                    decoder.Dispose();
                    decoder = null;
                }

                if (encoder != null)
                {
                    encoder.Dispose();
                    encoder = null;
                }

                if (subBlocks != null)
                {
                    // The sub blocks are owned by the document and are disposed before the
                    // collection is dropped. After this, subBlocks is null, which the null-guarded
                    // members rely on.
                    foreach (var subBlock in SubBlocks)
                    {
                        subBlock.Dispose();
                    }

                    subBlocks.Clear();
                    subBlocks = null;
                }
            }

            base.Dispose(disposing);
        }

        protected override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);
            ((BindableObject)this.Metadata).FreezeEvents(freeze);
        }

        /// <summary>
        /// Updates the bounds from the sub blocks.
        /// </summary>
        /// <param name="alignToZero">if set to <c>true</c> the bounds are aligned to zero.</param>
        /// <param name="alignXyToZero">if set to <c>true</c> the x and y bounds are aligned to zero.</param>
        protected virtual void UpdateBoundsFromSubBlocks(bool alignToZero, bool alignXyToZero)
        {
            if (alignToZero || alignXyToZero)
            {
                subBlocks.AlignBoundsToZero(alignXyToZero, !alignToZero);
            }

            Bounds = subBlocks.Bounds;
        }
        #endregion

        #region private methods

        private SubsetBounds GetBoundsFromMetadata(SubsetBounds initialBounds)
        {
            // missing XML or truncated one?
            if (!this.Metadata.Information.HasImage)
            {
                return null;
            }

            var result = initialBounds.Clone();

            var imageMetadata = this.Metadata.Information.Image;

            // Metadata only widens a dimension when it gives a size above 1, so a size of 0 or 1
            // in the XML keeps the size from the sub blocks.
            if (imageMetadata.SizeX > 1) result.SizeX = imageMetadata.SizeX;
            if (imageMetadata.SizeY > 1) result.SizeY = imageMetadata.SizeY;
            if (imageMetadata.SizeC > 1) result.SizeC = imageMetadata.SizeC;
            if (imageMetadata.SizeZ > 1) result.SizeZ = imageMetadata.SizeZ;
            if (imageMetadata.SizeT > 1) result.SizeT = imageMetadata.SizeT;
            if (imageMetadata.SizeS > 1) result.SizeS = imageMetadata.SizeS;
            if (imageMetadata.SizeH > 1) result.SizeH = imageMetadata.SizeH;
            if (imageMetadata.SizeI > 1) result.SizeI = imageMetadata.SizeI;
            if (imageMetadata.SizeR > 1) result.SizeR = imageMetadata.SizeR;
            if (imageMetadata.SizeB > 1) result.SizeB = imageMetadata.SizeB;
            if (imageMetadata.SizeV > 1) result.SizeV = imageMetadata.SizeV;

            return result;
        }

        private void OpenCompleted(object sender, ImageDocumentOpenEventArgs e)
        {
            // The old bounds are taken before the update so that the new alignment offset can be
            // computed from the difference. In incremental mode they are shifted back by the
            // current offset first.
            var oldBounds = this.SubBlocks.Bounds.Clone();
            if (e.Options.IsIncrementalReopenMode)
            {
                oldBounds.Offset(this.AlignmentOffsetBounds);
            }

            bool alignToZero = !e.Options.KeepBoundsOrigin && !e.Options.UseSharedPixelAccess;
            bool alignXyToZero = !e.Options.IsAlignXYLocked;

            // With locked auto-update, the bounds also cover the sizes declared in the metadata,
            // so an image still being acquired shows its full planned extent.
            if (e.Options.IsAutoUpdateBoundsLocked)
            {
                UpdateBoundsFromSubBlocks(false, alignXyToZero);

                var intermediateBounds = Bounds.Clone();
                var boundsFromMetadata = GetBoundsFromMetadata(intermediateBounds);

                if (boundsFromMetadata != null)
                {
                    intermediateBounds.Union(boundsFromMetadata);
                }

                this.Bounds = intermediateBounds;
            }
            else
            {
                UpdateBoundsFromSubBlocks(alignToZero, alignXyToZero);
            }

            // The offset between the new and old bounds is stored so that later dirty bounds and
            // preview blocks can be shifted into document-local coordinates.
            this.AlignmentOffsetBounds = this.Bounds.GetOffset(oldBounds);
        }

        private void InternalSave([MaybeNull] IStorageItem storageItem, bool saveCopy, ImageSavingOptions options)
        {
            InternalSave(storageItem, saveCopy, options, CancellationToken.None);
        }

        private void InternalSave([MaybeNull] IStorageItem storageItem, bool saveCopy, ImageSavingOptions options, CancellationToken cancellationToken)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(Name);
            }

            if (options.ApplyDisplayMappings && this.Metadata != null && this.Metadata.DisplaySetting != null && this.Metadata.DisplaySetting.IsToneMappingActive)
            {
                Log.DebugFormat("InternalSave - active tone mapping state ignored while saving file {0}", storageItem?.UriString);
            }

            CompressionMetadataHelper.HandleCompressionParameters(this, options);

            if (encoder != null)
            {
                encoder.Dispose();
                encoder = null;
            }

            var isSameStorage = false;
            // An empty URI saves to the document's own storage item. Only an existing target equal
            // to the current storage counts as the same storage.
            if (storageItem == null || string.IsNullOrEmpty(storageItem.UriString))
            {
                storageItem = StorageItem;
            }
            else
            {
                var exists = storageItem.Exists();
                if (exists && StorageItem != null)
                {
                    isSameStorage = StorageItem.Equals(storageItem);
                }
            }

            // The reopen-required flag is cleared before saving and is set again only after a
            // successful save of the document to a new file.
            SetReOpenRequired(false);

            if (options.Codec != null)
            {
                encoder = options.Codec;
            }
            else
            {
                var fileTypeInfoPoolService = ApplicationServiceProvider.Instance.GetService<IFileTypeInfoPoolService>();
                var fileTypeInfo = fileTypeInfoPoolService.GetInfo(storageItem.Name);
                var codecType = fileTypeInfo?.CodecType;

                if (codecType == null || !codecType.IsSubclassOf(typeof(ImageCodec)))
                {
                    ThrowInvalidFileNameException(storageItem.Name);
                    return;
                }

                encoder = Activator.CreateInstance(fileTypeInfo.CodecType) as ImageCodec;
            }

            if (encoder == null)
            {
                throw new InvalidProgramException("No encoder available");
            }

            encoder.AttachTo(this);

            // An unmodified document only needs its metadata written, but that is only allowed in
            // place, with a capable encoder and no burned-in content.
            var updateMetadataOnly = options.UpdateMetadataOnly || !IsDataModified;
            var appendNewSubBlocksOnly = options.AppendNewSubBlocksOnly;
            var canUpdateMetadataInplace = (encoder.Capabilities & CodecCapabilities.CanUpdateMetadataInplace) != 0;
            var canAppendSubBlocksInplace = (encoder.Capabilities & CodecCapabilities.CanAppendSubBlocksInplace) != 0;

            if (!canAppendSubBlocksInplace)
            {
                appendNewSubBlocksOnly = false;
            }

            if (!canUpdateMetadataInplace || options.ApplyDisplayMappings || options.BurnInAnnotations || !isSameStorage || appendNewSubBlocksOnly)
            {
                updateMetadataOnly = false;
            }

            // Rewriting the same file fully goes through a sibling file named with "~". The
            // original is only replaced after the encoder succeeds, so a failed save leaves it
            // intact.
            var useTemporaryFile = isSameStorage && !(updateMetadataOnly || appendNewSubBlocksOnly);
            var targetStorageItem = storageItem;
            Exception error = null;

            if (useTemporaryFile)
            {
                targetStorageItem = storageItem.Container.GetItem(storageItem.Name + "~");
            }

            try
            {
                lock (syncProgressInfo)
                {
                    isSaving = true;
                }

                options.FileExtension = storageItem.Extension;
                options.TrySaveInplace = isSameStorage && (updateMetadataOnly || appendNewSubBlocksOnly);
                encoder.Save(targetStorageItem, options, cancellationToken);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                lock (syncProgressInfo)
                {
                    isSaving = false;
                }
            }

            if (error == null && useTemporaryFile)
            {
                if (storageItem.Exists())
                {
                    // The decoder still has the original file open and must be closed before the
                    // file can be deleted and replaced.
                    if (decoder != null)
                    {
                        decoder.Close();
                        decoder = null;
                    }

                    encoder?.DeleteFile(storageItem);
                }

                encoder?.MoveFile(targetStorageItem, storageItem);
            }

            if (error != null)
            {
                SetReOpenRequired(false);
            }
            else if (!saveCopy && (!isSameStorage || useTemporaryFile))
            {
                // A save to a new file, or one that replaced the file, leaves the decoder pointing
                // at stale data, so a reopen is needed. Saving a copy never needs one.
                SetReOpenRequired(true);
            }

            encoder.Dispose();
            encoder = null;

            if (error != null)
            {
                Log.ErrorFormat("InternalSave(): error: {0}", error);
                // The error is rethrown with its original stack after the encoder has been
                // disposed.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Updates the collection of <see cref="ImageSubsetDefinition" />.
        /// </summary>
        private void UpdateSubsetDefinitions()
        {
            // One subset definition is built per B index; for example, StartB = 2 and SizeB = 3
            // gives entries for B = 2, 3 and 4. With SizeB of 1 or less, the collection becomes
            // null.
            if (Bounds.SizeB > 1)
            {
                var bounds = Bounds;
                this.imageSubsetDefinitions = new Collection<ImageSubsetDefinition>();
                var endColor = bounds.StartB + bounds.SizeB;

                for (var i = bounds.StartB; i < endColor; i++)
                {
                    var subBlocks = this.SubBlocks.GetSubset(new SubsetBounds { StartB = i });
                    var newBounds = subBlocks.GetBounds();

                    this.imageSubsetDefinitions.Add(new ImageSubsetDefinition(newBounds));
                }
            }
            else
            {
                this.imageSubsetDefinitions = null;
            }

            OnPropertyChanged("ImageSubsetDefinitions");
        }
        
        private BitmapSource TryGetThumbnailFromAttachment()
        {
            var data = Attachments.Find("Thumbnail");
            BitmapSource bitmapSource = null;

            if (data != null)
            {
                //// just get the first and remove it from the attachments
                Attachments.Remove(data);

                try
                {
                    bitmapSource = data.CreateBitmap();
                    // An image one pixel wide or high counts as a broken attachment and is
                    // replaced by a freshly rendered thumbnail, unless that would need a missing
                    // pyramid.
                    if (bitmapSource == null || bitmapSource.PixelHeight == 1 || bitmapSource.PixelWidth == 1)
                    {
                        if (this.CanHavePyramid() && !this.HasImagePyramid())
                        {
                            return null;
                        }

                        bitmapSource = this.CreateAccessor().GetThumbnail(256, this.Metadata.DisplaySetting);
                        string text = "Attached thumbnail was invalid. A new one was created. Please save the changes, if you want to keep the thumbnail for this image.";
                        UserInformation info = new UserInformation(UserInformationType.Warning, text);
                        ApplicationServiceProvider.Instance?.TryGetService<ILocalEventLogService>()?.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    Log.WarnFormat("TryGetThumbnailFromAttachment(): Exception: {0}", ex);
                }
            }

            // The bitmap is frozen so that it can be used across threads; a WriteableBitmap is
            // left unfrozen.
            if (bitmapSource != null && !bitmapSource.IsFrozen && !(bitmapSource is WriteableBitmap))
            {
                bitmapSource.Freeze();
            }

            return bitmapSource;
        }
        #endregion

        #region arithmetics

        private enum Operation
        {
            Addition,
            Subtraction,
            Multiplication,
            Division
        }

        /// <summary>
        /// Adds the specified left value.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator +(ImageDocument a, ImageDocument b)
        {
            return Arithmetic(Operation.Addition, a, b) as ImageDocument;
        }

        /// <summary>
        /// Adds the specified left value.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator +(ImageDocument a, double b)
        {
            // The scalar is passed first for scalar operations; operand order within the inputs
            // carries meaning for the processing module.
            return Arithmetic(Operation.Addition, b, a) as ImageDocument;
        }

        /// <summary>
        /// Adds the specified left value.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator +(double a, ImageDocument b)
        {
            return Arithmetic(Operation.Addition, a, b) as ImageDocument;
        }

        /// <summary>
        /// Subtracts the specified left value.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator -(ImageDocument a, ImageDocument b)
        {
            return Arithmetic(Operation.Subtraction, a, b) as ImageDocument;
        }

        /// <summary>
        /// Subtracts the specified a.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator -(ImageDocument a, double b)
        {
            // Subtracting a scalar is carried out as adding its negation.
            return Arithmetic(Operation.Addition, -b, a) as ImageDocument;
        }

        /// <summary>
        /// Subtracts the specified a.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator -(double a, ImageDocument b)
        {
            return Arithmetic(Operation.Subtraction, a, b) as ImageDocument;
        }

        /// <summary>
        /// Multiplies the specified left value.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator *(ImageDocument a, ImageDocument b)
        {
            return Arithmetic(Operation.Multiplication, a, b) as ImageDocument;
        }

        /// <summary>
        /// Multiplies the specified left value.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator *(ImageDocument a, double b)
        {
            return Arithmetic(Operation.Multiplication, b, a) as ImageDocument;
        }

        /// <summary>
        /// Multiplies the specified left value.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator *(double a, ImageDocument b)
        {
            return Arithmetic(Operation.Multiplication, a, b) as ImageDocument;
        }

        /// <summary>
        /// Divides the specified left value.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">B.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator /(ImageDocument a, ImageDocument b)
        {
            return Arithmetic(Operation.Division, a, b) as ImageDocument;
        }

        /// <summary>
        /// Divides the specified a.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator /(ImageDocument a, double b)
        {
            // Dividing by a scalar becomes multiplying by 1/b; when b is 0, this is infinity and
            // no exception is thrown.
            return Arithmetic(Operation.Multiplication, 1.0/b, a) as ImageDocument;
        }

        /// <summary>
        /// Divides the specified a.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>ImageDocument.</returns>
        public static ImageDocument operator /(double a, ImageDocument b)
        {
            return Arithmetic(Operation.Division, a, b) as ImageDocument;
        }

        /// <summary>
        /// Helper for the operator overloads of ImageDocument
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="inputs">The inputs.</param>
        /// <returns>Object</returns>
        private static object Arithmetic(Operation operation, params object[] inputs)
        {
            return Arithmetic(operation, 0.0, inputs);
        }

        /// <summary>
        /// Helper for the operator overloads of ImageDocument
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="operand">The operand.</param>
        /// <param name="inputs">The inputs.</param>
        /// <returns>Object.</returns>
        private static object Arithmetic(Operation operation, double operand, params object[] inputs)
        {
            // The processing assembly is loaded by name at run time, so this assembly does not
            // reference it; a missing type or member fails here.
            return Assembly.Load("Zenlelio.Micro.Processing")
                .GetType("Zenlelio.Micro.Processing.ScalarArithmetic")
                .InvokeMember("Execute", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new object[] { operation, operand, inputs }, CultureInfo.InvariantCulture);
        }
        #endregion

        #region helpers for attachments        

        /// <summary>
        /// Sets the thumbnail.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="attachment">The data.</param>
        public void SetAttachment(string prefix, SubsetBounds bounds, BinaryData attachment)
        {
            // The attachment name encodes the prefix and bounds, for example "prefix_" plus the
            // storage suffix. GetAttachmentsCore later parses the bounds back from this name. An
            // existing name wins and the new attachment is ignored.
            attachment.Name = GetBoundsKey(bounds, prefix);
            Attachments.AddIfAttachmentNameDoesNotExist(attachment);
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="match">The match.</param>
        /// <returns>BinaryData.</returns>
        public BinaryDataCollection GetAttachments(string prefix, SubsetBounds bounds, Predicate<BinaryData> match)
        {
            var newAttachments = new BinaryDataCollection();
            GetAttachmentsCore(prefix, bounds, match, newAttachments);
            return newAttachments;
        }

        /// <summary>
        /// Resets the attachments.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="match">The match.</param>
        public void ResetAttachments(string prefix, SubsetBounds bounds, Predicate<BinaryData> match)
        {
            var attachments = GetAttachments(prefix, bounds, match);

            if (attachments != null)
            {
                foreach (var attachment in attachments)
                {
                    Attachments.Remove(attachment);
                }
            }
        }

        /// <summary>
        /// Copies the specified affine transformation.
        /// </summary>
        /// <param name="referenceDocument">The reference document.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="match">The match.</param>
        public void CopyAttachment(ImageDocument referenceDocument, string prefix, SubsetBounds bounds, Predicate<BinaryData> match)
        {
            var attachments = referenceDocument.GetAttachments(prefix, bounds, match);

            if (attachments != null)
            {
                foreach (var attachment in attachments)
                {
                    // Never move actual attachments from the reference document to the new document as this may mess up the reference image
                    Attachments.AddIfAttachmentNameDoesNotExist(attachment.Clone());
                }
            }
        }

        /// <summary>
        /// Copies all attachments from referenceDocument.
        /// Attachments with the same dataFormat and name in the receiving document are replaced.
        /// </summary>
        /// <param name="referenceDocument">The reference document.</param>
        public void CopyAttachmentsFrom(ImageDocument referenceDocument)
        {
            Lockable.PerformAction(this, () =>
            {
                foreach (var referenceAttachment in referenceDocument.Attachments)
                {
                    if (referenceAttachment.Name != null)
                    {
                        var attachment = Attachments.Find(referenceAttachment.Name);
                        if (attachment != null)
                        {
                            Attachments.Remove(attachment);
                        }
                    }

                    // The reference attachment instance itself is added, not a clone, so both
                    // documents hold the same object.
                    Attachments.Add(referenceAttachment);
                }
            },
            Access.ReadWrite);
        }

        private static string GetBoundsKey(SubsetBounds bounds, string prefix)
        {
            var result = string.Format("{0}_{1}", prefix, bounds.GetStorageSuffix(false));
            return result;
        }

        private void GetAttachmentsCore(string prefix, SubsetBounds bounds, Predicate<BinaryData> match, BinaryDataCollection newAttachments)
        {
            foreach (var attachment in Attachments)
            {
                // is nullable !
                if (attachment != null)
                {
                    // Name is dereferenced without a null check, so named attachments are assumed
                    // here. A null bounds argument matches every attachment with the prefix.
                    if (attachment.Name.StartsWith(prefix))
                    {
                        var currentBounds = SubsetBounds.Parse(attachment.Name, false);
                        if (bounds == null || currentBounds.IntersectsWith(bounds))
                        {
                            if (match == null || match(attachment))
                            {
                                newAttachments.Add(attachment);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region File IO

        /// <summary>
        /// Initialize this <see cref="ImageDocument"/> as a shallow copy from an existing <see cref="ImageDocument"/>.
        /// </summary>
        /// <param name="imageDocument"> The image document.</param>
        /// <param name="modes"> The modes.</param>
        public void InitializeFrom(ImageDocument imageDocument, ImageInitializeModes modes)
        {
            InitializeFrom(imageDocument, modes, false, PixelType.Gray8);
        }

        #endregion

        /// <summary>
        /// Gets or sets the dispatcher the image must only be modified from.
        /// </summary>
        /// <value>The dispatcher.</value>
        public Dispatcher Dispatcher
        {
            get { return sequencer.Dispatcher; }
            set { sequencer.Dispatcher = value; }
        }

        /// <summary>
        /// Performs the action on all associated dispatchers of the specified list of virtual microscope images.
        /// </summary>
        /// <param name="images">The images.</param>
        /// <param name="access">The access.</param>
        /// <param name="action">The action.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void PerformActionDispatched(Action action, IList<ImageDocument> images, Access access)
        {
            // The action runs with all the documents' sequencers held together; read access only
            // takes shared locks.
            Sequencer.PerformAction(images.Select(document => document.sequencer).ToArray(), action, access == Access.Read);
        }

        /// <summary>
        /// Performs the action on all associated dispatchers of the specified list of virtual microscope images.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="access">The access.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PerformActionDispatched(Action action, Access access)
        {
            sequencer.PerformAction(action, access == Access.Read);
        }

        /// <summary>
        /// Asserts whether the calling thread has read access to this object.
        /// </summary>
        [Conditional("DEBUG")]
        public void AssertMayRead()
        {
        }

        /// <summary>
        /// Asserts whether the calling thread has write access to this object.
        /// </summary>
        [Conditional("DEBUG")]
        public void AssertMayWrite()
        {
        }

        /// <summary>
        /// Determines whether the calling thread has access to this object.
        /// </summary>
        /// <returns>True if the calling thread has access to this object.</returns>
        public bool CheckAccess()
        {
            var result = true;
            var dispatcher = Dispatcher;
            if (dispatcher != null)
            {
                result = dispatcher.CheckAccess();
            }

            return result;
        }

        /// <summary>
        /// Verifies access to the virtual microscope image
        /// </summary>
        /// <exception cref="System.InvalidOperationException">If the current access from the current thread is invalid.</exception>
        public void VerifyAccess()
        {
            var dispatcher = Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.VerifyAccess();
            }
        }

        /// <summary>
        /// Creates a snapshot, i.e. a read-only image document limited to the given bounds and with access to a copy of the pixel and metadata.
        /// </summary>
        /// <param name="accessorBounds">The accessor bounds.</param>
        /// <param name="origin">The origin.</param>
        /// <returns>A snapshot accessor.</returns>
        /// <remarks>
        /// NOTE: this method does not return a snapshot - instead of creating a separate image, the SubBlocks are shared and the snapshot is created on demand. 
        /// </remarks>
        public ImageAccessor CreateSnapshotAccessor(SubsetBounds accessorBounds, BoundsOrigin origin)
        {
            ImageAccessor snapshotAccessor = null;

            PerformActionDispatched(() =>
            {
                var snapshotImage = new ImageDocument();
                {
                    snapshotImage.Name = "Snapshot of " + this.Name;
                    // The snapshot has no dispatcher, so it can be used from any thread. It shares
                    // sub blocks with this document instead of copying pixels.
                    snapshotImage.Dispatcher = null;

                    if (accessorBounds == null)
                    {
                        accessorBounds = Bounds;
                    }

                    snapshotImage.SetMetadata(this.Metadata.Clone(true));
                    snapshotImage.SubBlocks.Add(SubBlocks.GetSubset(accessorBounds).ToArray());
                    snapshotImage.RecalculateBounds();

                    snapshotAccessor = snapshotImage.CreateAccessor(accessorBounds, origin);
                }
            }, Access.Read);

            return snapshotAccessor;
        }

        #region Implementation of IDispatched

        /// <summary>
        /// Waits until this object can be accessed and lock it then for reading or writing.
        /// </summary>
        /// <param name="access">The required access type.</param>
        /// <param name="millisecondsTimeout">A timeout in milliseconds.</param>
        /// <returns>True if the DataContainer could be locked</returns>
        public bool TryLock(Access access, int millisecondsTimeout)
        {
            return sequencer.TryLock(access, millisecondsTimeout);
        }

        /// <summary>
        /// Unlocks this object.
        /// </summary>
        /// <param name="access">The access used to lock this object before.</param>
        public void Unlock(Access access)
        {
            sequencer.Unlock(access);
        }

        /// <summary>
        /// Asserts whether the calling thread has write access to this object.
        /// </summary>
        [Conditional("DEBUG")]
        private void DiagnoseWriteAccess()
        {
        }

        /// <summary>
        /// Asserts whether the calling thread has read access to this object.
        /// </summary>
        [Conditional("DEBUG")]
        private void DiagnoseReadAccess()
        {
        }
        #endregion
    }
}
