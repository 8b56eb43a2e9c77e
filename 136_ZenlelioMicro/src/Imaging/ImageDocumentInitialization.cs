/*
 * Creates and refills the document's sub blocks, and exposes properties that read and write its
 * metadata store. The Initialize overloads either clear the sub blocks and set the bounds
 * directly, or build empty sub blocks of one pixel type per accessor plane, tiling large planes;
 * they then derive Bounds from the sub blocks. InitializeFrom copies the sub type, attachments,
 * metadata and sub blocks from another document while holding a read lock on the source and a
 * write lock on this one. Sub blocks are either appended or merged into existing ones that match
 * by bounds and scale. The metadata store is created lazily and synchronized with the current
 * bounds field, and the title, description, comment, keyword, rating and label setters write into
 * it only when the value actually changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Zenlelio.Micro.Imaging.Primitives;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Graphics;


namespace Zenlelio.Micro.Imaging
{
    public partial class ImageDocument 
    {
        #region initialization

        /// <summary>
        /// Initializes the document with the given bounds and without sub blocks.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        public void Initialize(SubsetBounds bounds)
        {
            // Dispose sets the sub-block field to null, and the SubBlocks getter would quietly
            // create a new collection, so a disposed document is rejected before anything is
            // touched.
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(ImageDocument));
            }

            SubBlocks.Clear();
            // The private Bounds setter raises the Bounds change, calls OnBoundsChanged, rebuilds
            // the subset definitions and syncs existing metadata. The instance passed in is stored
            // as is, not cloned as ChangeBounds does.
            Bounds = bounds;
            RaiseDataChanged();
        }

        /// <summary>
        /// Initializes the document with sub blocks of the given pixel type.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="clusterDimensions">The cluster dimensions.</param>
        public void Initialize(PixelType pixelType, SubsetBounds bounds, ImageDimension[] clusterDimensions)
        {
            // splitInTiles defaults to true, so planes above the pixel threshold below are tiled.
            Initialize(pixelType, bounds, clusterDimensions, true);
        }

        /// <summary>
        /// Initializes the document with sub blocks of the given pixel type.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="clusterDimensions">The cluster dimensions.</param>
        /// <param name="splitInTiles">if set to <c>true</c> large planes are split into tiles.</param>
        public void Initialize(PixelType pixelType, SubsetBounds bounds, ImageDimension[] clusterDimensions, bool splitInTiles)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(ImageDocument));
            }

            // The field is tested instead of SubBlocks so that a collection that was never created
            // is not created just for this comparison.
            if (subBlocks != null)
            {
                // If the pixel type and both the stored bounds and the sub-block bounds already
                // match, ignoring invalid dimensions, the existing sub blocks and their pixels are
                // kept unchanged.
                if (this.PixelType == pixelType
                    && Bounds != null
                    && Bounds.Matches(bounds, SubsetComparisonMode.ExcludeInvalidDimensions)
                    && subBlocks.Bounds.Matches(bounds, SubsetComparisonMode.ExcludeInvalidDimensions))
                {
                    return;
                }

                subBlocks.Clear();
            }

            var accessors = new ImageAccessorCollection();
            var containedDimensions = bounds.GetContainedDimensions(false);
            // Each accessor collected here supplies the bounds of one plane, which becomes one sub
            // block or one group of tiles in the loop below.
            new ImageAccessor().AddImageAccessors(accessors, bounds, containedDimensions, 0, clusterDimensions);

            foreach (var accessor in accessors)
            {
                var planeBounds = accessor.Bounds;
                // The cast to long keeps the product from overflowing int; 50000 × 50000 would
                // wrap. An 8000 × 6000 plane (48,000,000 pixels) is tiled, while 6000 × 6000
                // (36,000,000) stays one sub block.
                if (splitInTiles && (long)planeBounds.SizeX * planeBounds.SizeY > 40000000L)
                {
                    var tiles = new Image2dTileCollection(Image2dTileMode.Square, planeBounds.StartX, planeBounds.StartY, planeBounds.SizeX, planeBounds.SizeY, 5000000);
                    var tileIndex = 0;

                    foreach (Image2dTile tile in tiles)
                    {
                        // Cloning the plane bounds keeps every non-XY dimension. Each tile then
                        // gets SizeM 1 and its own StartM (0, 1, 2, …), together with its
                        // rectangle, so tiles of one plane differ only by M and XY.
                        var tileBounds = planeBounds.Clone();
                        tileBounds.SizeM = 1;
                        tileBounds.StartM = tileIndex++;
                        tileBounds.StartX = tile.Rect.X;
                        tileBounds.StartY = tile.Rect.Y;
                        tileBounds.SizeX = tile.Rect.Width;
                        tileBounds.SizeY = tile.Rect.Height;

                        var tileSubBlock = new ImageSubBlock();
                        tileSubBlock.Initialize(pixelType, tileBounds);
                        SubBlocks.Add(tileSubBlock);
                    }
                }
                else
                {
                    var subBlock = new ImageSubBlock();
                    subBlock.Initialize(pixelType, planeBounds);
                    SubBlocks.Add(subBlock);
                }
            }

            // The final bounds come from the sub blocks actually created, with no alignment to
            // zero, so the document covers exactly the tiles and planes above.
            UpdateBoundsFromSubBlocks(false, false);
        }

        /// <summary>
        /// Initializes the document with sub blocks of the given pixel type.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="bounds">The bounds.</param>
        public void Initialize(PixelType pixelType, SubsetBounds bounds)
        {
            // Passing null cluster dimensions goes through the three-argument overload, which
            // leaves tiling on.
            Initialize(pixelType, bounds, clusterDimensions: null);
        }

        /// <summary>
        /// Initializes the document with sub blocks of the given pixel type.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="splitInTiles">if set to <c>true</c> large planes are split into tiles.</param>
        public void Initialize(PixelType pixelType, SubsetBounds bounds, bool splitInTiles)
        {
            Initialize(pixelType, bounds, null, splitInTiles);
        }

        /// <summary>
        /// Initializes the document from a bitmap.
        /// </summary>
        /// <param name="bitmapSource">The bitmap source.</param>
        public void InitializeFromBitmapSource(BitmapSource bitmapSource)
        {
            // Existing sub blocks are not cleared. The bitmap's sub block is appended, and the
            // bounds are recomputed over all of them.
            var subBlock = new ImageSubBlock();
            subBlock.InitializeFromBitmapSource(bitmapSource);
            SubBlocks.Add(subBlock);

            UpdateBoundsFromSubBlocks(false, false);

            // A store set through SetMetadata may have no channels, hence FirstOrDefault and the
            // null check.
            var channel = this.Metadata.DisplaySetting.Channels.FirstOrDefault();
            if (channel != null)
            {
                channel.ColorMode = ChannelColorModes.None;
            }
        }

        /// <summary>
        /// Initializes this document from an existing one using the given pixel type.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <param name="modes">The modes.</param>
        /// <param name="externalPixelType">The pixel type to use.</param>
        public void InitializeFrom(ImageDocument imageDocument, ImageInitializeModes modes, PixelType externalPixelType)
        {
            // Forcing the external pixel type makes every copied sub block use externalPixelType
            // instead of the source pixel type.
            InitializeFrom(imageDocument, modes, true, externalPixelType);
        }

        /// <summary>
        /// Initializes this document from an existing one.
        /// </summary>
        /// <param name="imageDocument">The image document.</param>
        /// <param name="modes">The modes.</param>
        /// <param name="forceExternalPixelType">if set to <c>true</c> the new pixel type is used.</param>
        /// <param name="newPixelType">The new pixel type.</param>
        public void InitializeFrom(ImageDocument imageDocument, ImageInitializeModes modes, bool forceExternalPixelType, PixelType newPixelType)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(Name);
            }

            // The two arrays pair up by index: the source document is locked for reading and this
            // document for read-write until the using block ends.
            ILockable[] lockables = new ILockable[] { imageDocument, this };
            using (new MultiLock(lockables, new[] { Access.Read, Access.ReadWrite }))
            {
                // Without KeepExistingData the document is emptied and its bounds recomputed
                // before anything is copied, so the later union starts from the empty collection's
                // bounds.
                if (!modes.HasFlag(ImageInitializeModes.KeepExistingData))
                {
                    SubBlocks.Clear();
                    RecalculateBounds();
                }

                // The sub type is copied whatever the modes are.
                DocumentSubType = imageDocument.DocumentSubType;

                // Attachment rule: copy all with Attachments, or only the CzTims, CzEvl and CzFoc
                // formats when only Metadata is set. An attachment named "Thumbnail" is never
                // copied. Clones are added, and names already present here are kept.
                if (modes.HasFlag(ImageInitializeModes.Attachments) || modes.HasFlag(ImageInitializeModes.Metadata))
                {
                    foreach (var attachment in imageDocument.Attachments)
                    {
                        var copyAttachment = modes.HasFlag(ImageInitializeModes.Attachments);

                        if (modes.HasFlag(ImageInitializeModes.Metadata))
                        {
                            copyAttachment = copyAttachment
                                || attachment.DataFormat == BinaryDataFormats.CzTims
                                || attachment.DataFormat == BinaryDataFormats.CzEvl
                                || attachment.DataFormat == BinaryDataFormats.CzFoc;
                        }

                        if (attachment.Name == "Thumbnail")
                        {
                            copyAttachment = false;
                        }

                        if (copyAttachment)
                        {
                            Attachments.AddIfAttachmentNameDoesNotExist(attachment.Clone());
                        }
                    }
                }

                if (modes.HasFlag(ImageInitializeModes.MetadataCore))
                {
                    // MetadataNodes decides whether the cloned store includes nodes; replacing the
                    // store goes through the Metadata setter's change notification.
                    var includeNodes = modes.HasFlag(ImageInitializeModes.MetadataNodes);
                    SetMetadata(imageDocument.Metadata.Clone(includeNodes));
                }

                if (modes.HasFlag(ImageInitializeModes.SubBlocks))
                {
                    // Union mutates the current Bounds object in place, so no Bounds events fire
                    // here; the call at the end of the method replaces Bounds anyway.
                    Bounds.Union(imageDocument.Bounds);

                    // Bounds are always part of the sub-block copy; the metadata, pixel and mask
                    // parts are added only for the matching document flags.
                    var subBlockModes = ImageSubBlockInitializeModes.Bounds;
                    if (modes.HasFlag(ImageInitializeModes.MetadataSubBlocks))
                    {
                        subBlockModes |= ImageSubBlockInitializeModes.Metadata;
                    }

                    if (modes.HasFlag(ImageInitializeModes.Pixels))
                    {
                        subBlockModes |= ImageSubBlockInitializeModes.Pixels;
                    }

                    if (modes.HasFlag(ImageInitializeModes.Masks))
                    {
                        subBlockModes |= ImageSubBlockInitializeModes.Mask;
                    }

                    // With KeepExistingData a source sub block first looks for a target with the
                    // same bounds and scale. If none is found, a new sub block is created. Scaled
                    // sub blocks are skipped unless AllResolutions is set.
                    foreach (var sourceSubBlock in imageDocument.SubBlocks)
                    {
                        ImageSubBlock targetSubBlock = null;
                        if (modes.HasFlag(ImageInitializeModes.KeepExistingData))
                        {
                            targetSubBlock = GetSubBlockMatchingBoundsAndScale(sourceSubBlock);
                        }

                        if (targetSubBlock != null)
                        {
                            // In this branch the target's IsScaled decides, whereas for new sub
                            // blocks the source's IsScaled decides.
                            if (modes.HasFlag(ImageInitializeModes.AllResolutions) || !targetSubBlock.IsScaled)
                            {
                                // Without the Pixels flag a matched target keeps its current pixel
                                // data, and only its metadata may be merged.
                                if (modes.HasFlag(ImageInitializeModes.Pixels))
                                {
                                    if (forceExternalPixelType)
                                    {
                                        targetSubBlock.InitializeFrom(sourceSubBlock, subBlockModes, newPixelType);
                                    }
                                    else
                                    {
                                        targetSubBlock.InitializeFrom(sourceSubBlock, subBlockModes);
                                    }
                                }

                                if (subBlockModes.HasFlag(ImageSubBlockInitializeModes.Metadata))
                                {
                                    // Source metadata access is begun before its metadata is read;
                                    // it is merged into the target's, not replacing it.
                                    sourceSubBlock.BeginImageMetadataAccess();
                                    targetSubBlock.Metadata.Merge(sourceSubBlock.Metadata);
                                }
                            }
                        }
                        else if (modes.HasFlag(ImageInitializeModes.AllResolutions) || !sourceSubBlock.IsScaled)
                        {
                            targetSubBlock = new ImageSubBlock();
                            if (forceExternalPixelType)
                            {
                                targetSubBlock.InitializeFrom(sourceSubBlock, subBlockModes, newPixelType);
                            }
                            else
                            {
                                targetSubBlock.InitializeFrom(sourceSubBlock, subBlockModes);
                            }

                            if (subBlockModes.HasFlag(ImageSubBlockInitializeModes.Metadata))
                            {
                                sourceSubBlock.BeginImageMetadataAccess();
                                targetSubBlock.Metadata.Merge(sourceSubBlock.Metadata);
                            }

                            // Only newly created sub blocks are added; matched ones are already in
                            // the collection.
                            SubBlocks.Add(targetSubBlock);
                        }
                    }
                }

                // The bounds are rebuilt from the resulting sub blocks, which overrides the union
                // done earlier.
                UpdateBoundsFromSubBlocks(false, false);
            }
        }

        private ImageSubBlock GetSubBlockMatchingBoundsAndScale(ImageSubBlock referenceSubBlock)
        {
            // The candidates are sub blocks selected by the reference bounds and filtered to the
            // same scale. The loop then returns the first whose bounds match exactly, or null.
            var candidates = SubBlocks.GetSubset(referenceSubBlock.Bounds, subBlock => subBlock.HasSameScale(referenceSubBlock));
            for (var i = 0; i < candidates.Count; i++)
            {
                if (candidates[i].Bounds.Matches(referenceSubBlock.Bounds))
                {
                    return candidates[i];
                }
            }

            return null;
        }
        #endregion

        #region public members

        /// <summary>
        /// Get or set the sub type of the document.
        /// </summary>
        public string DocumentSubType
        {
            get
            {
                // Information and Document are probed through the nullable helpers, and a missing
                // sub type reads as an empty string, never null.
                var information = NullableMetadata.TryGetInformation(this.Metadata);
                var subType = information == null ? null : NullableMetadata.TryGetDocument(information)?.SubType;
                return subType ?? string.Empty;
            }
            set
            {
                if (this.Metadata.Information.Document.SubType != value)
                {
                    this.Metadata.Information.Document.SubType = value;
                    // Events are unfrozen just long enough to raise this property change, then the
                    // earlier freeze state is restored, so the notification is not held back
                    // during a frozen phase.
                    bool freezeEvents = this.AreEventsFrozen;
                    this.FreezeEvents(false);
                    this.OnPropertyChanged(nameof(DocumentSubType));
                    this.FreezeEvents(freezeEvents);
                }
            }
        }

        /// <summary>
        /// Stays null until Metadata is first read; the Bounds setter only syncs metadata when this
        /// field is set.
        /// </summary>
        private ImageMetadataStore metadata;

        /// <summary>
        /// Gets the dynamic metadata store.
        /// </summary>
        /// <value>The metadata.</value>
        public ImageMetadataStore Metadata
        {
            [return: NotNull]
            get 
            {
                if (metadata == null)
                {
                    this.metadata = new ImageMetadataStore();
                    // The bounds field is read, not the Bounds property, so creating the store
                    // does not also create default bounds.
                    if (bounds != null)
                    {
                        metadata.SynchronizeFrom(this, bounds);
                    }

                    // Every new store has at least one display channel; the first channel always
                    // gets color mode None.
                    if (metadata.DisplaySetting.Channels.Count == 0)
                    {
                        this.metadata.DisplaySetting.Channels.SetSize(1);
                        this.metadata.DisplaySetting.Channels[0].Name = string.Empty;
                    }

                    this.metadata.DisplaySetting.Channels[0].ColorMode = ChannelColorModes.None;
                }

                return metadata; 
            }
            private set
            {
                // Replacing the store raises the Metadata change but does not resync it with the
                // current bounds.
                SetProperty(ref metadata, value, "Metadata");
            }
        }

        /// <summary>
        /// Gets or sets the rating.
        /// </summary>
        /// <value>The rating.</value>
        public int Rating
        {
            get { return this.Metadata.Information.Document.Rating; }
            set
            {
                // The value is clamped to 0–5: 7 becomes 5 and -2 becomes 0. The store, modified
                // flag and event change only if the clamped value differs.
                var newValue = Math.Max(0, Math.Min(5, value));

                var metaData = this.Metadata.Information.Document;
                var oldValue = metaData.Rating;

                if (oldValue != newValue)
                {
                    metaData.Rating = newValue;
                    IsMetadataModified = true;

                    OnPropertyChanged(nameof(Rating));
                }
            }
        }

        /// <summary>
        /// Gets or sets the label rotation field, relative to east, in radians.
        /// </summary>
        public double LabelRotationAngle
        {
            get
            {
                AttachmentLabelInfoMetadata labelInfo = Metadata.AttachmentInfos.FindLabelInfo();
                if (labelInfo != null)
                {
                    // A NaN stored angle is treated as unset, so the getter then returns 0.0, just
                    // as when no label info exists.
                    double angle = labelInfo.DisplayRotationAngle;
                    if (!double.IsNaN(angle))
                    {
                        return angle;
                    }
                }

                return 0.0;
            }

            set
            {
                AttachmentLabelInfoMetadata labelInfo = Metadata.AttachmentInfos.OpenLabelInfo();
                // The write happens when the stored angle is NaN or differs by more than
                // float.Epsilon, so any real difference counts; equal values leave the modified
                // flag alone.
                if (double.IsNaN(labelInfo.DisplayRotationAngle) || Math.Abs(labelInfo.DisplayRotationAngle - value) > float.Epsilon)
                {
                    labelInfo.DisplayRotationAngle = value;
                    IsMetadataModified = true;

                    OnPropertyChanged(nameof(LabelRotationAngle));
                }
            }
        }

        /// <summary>
        /// Gets or sets the title of the recording, stored in Information.Document.
        /// </summary>
        public string Title
        {
            get
            {
                var metaData = this.Metadata.Information.Document;
                return metaData.Title;
            }
            set
            {
                var metaData = this.Metadata.Information.Document;
                // As with Description, Comment and Keywords, string inequality guards the write,
                // and a change both notifies and marks the metadata modified.
                if (metaData.Title != value)
                {
                    metaData.Title = value;
                    OnPropertyChanged(nameof(Title));
                    IsMetadataModified = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the description of the recording, stored in Information.Document.
        /// </summary>
        public string Description
        {
            get
            {
                var metaData = this.Metadata.Information.Document;
                return metaData.Description;
            }
            set
            {
                var metaData = this.Metadata.Information.Document;
                if (metaData.Description != value)
                {
                    metaData.Description = value;
                    OnPropertyChanged(nameof(Description));
                    IsMetadataModified = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the comment of the recording, stored in Information.Document.
        /// </summary>
        public string Comment
        {
            get
            {
                var metaData = this.Metadata.Information.Document;
                return metaData.Comment;
            }
            set
            {
                var metaData = this.Metadata.Information.Document;
                if (metaData.Comment != value)
                {
                    metaData.Comment = value;
                    OnPropertyChanged(nameof(Comment));
                    IsMetadataModified = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the keywords of the recording, stored in Information.Document.
        /// </summary>
        public string Keywords
        {
            get
            {
                var metaData = this.Metadata.Information.Document;
                return metaData.Keywords;
            }
            set
            {
                var metaData = this.Metadata.Information.Document;
                if (metaData.Keywords != value)
                {
                    metaData.Keywords = value;
                    OnPropertyChanged(nameof(Keywords));
                    IsMetadataModified = true;
                }
            }
        }            

        /// <summary>
        /// Sets the metadata.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public void SetMetadata(ImageMetadataStore metadata)
        {
            // Goes through the private Metadata setter and its change notification.
            this.Metadata = metadata;
        }
        #endregion

        #region protected overrides
        /// <summary>
        /// Gets the document metadata core.
        /// </summary>
        /// <returns>
        /// The <see cref="InformationDocumentMetadata" />.
        /// </returns>
        protected override InformationDocumentMetadata GetDocumentMetadataCore()
        {
            return Metadata.Information.Document;
        }

        /// <summary>
        /// Sets the document metadata core.
        /// </summary>
        /// <param name="newDocumentMetadata">
        /// The new document metadata.
        /// </param>
        protected override void SetDocumentMetadataCore(InformationDocumentMetadata newDocumentMetadata)
        {
            // Replaces the whole Document section, so Title, Rating and the other properties read
            // from the new object afterwards.
            Metadata.Information.Document = newDocumentMetadata;
        }
        #endregion
    }
}
