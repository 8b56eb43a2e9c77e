/*
 * Reads LSM image files into an ImageDocument through a native ILSMImporter obtained from the
 * application's class factory. Opening builds one ImageSubBlock per image plane, or one per tile
 * and plane for tiled files, and shifts each by its scene's X/Y start. It then fills channel,
 * display, scaling and document metadata from the importer's bounds, pixel types and two JSON
 * strings. Pixel data is read separately, in InitializeSubBlockDataCore, by asking the same
 * importer for a subblock's coordinates and copying the result out of an unmanaged buffer. The
 * importer is held until InternalCloseFile disposes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Native.Interfaces;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using ZenlelioNative = Zenlelio.Micro.Imaging.Utilities.ZenlelioNativeUtilities;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Image codec to read and write lsm files.
    /// </summary>
    public class LsmImageCodec : ImageCodec
    {
        /// <summary>
        /// SubBlock initialization information.
        /// </summary>
        protected class InitializeSubBlockInfo : IDisposable
        {
            /// <summary>
            /// Native importer shared by every instance built from one open file. Dispose on this
            /// object disposes that importer, which all other instances from the same file also
            /// hold.
            /// </summary>
            private ILSMImporter importer;
            /// <summary>
            /// Tile (M) index sent to the importer when reading. -1 marks a non-tiled plane, for
            /// which IsMValid is false and no M is set on the read request.
            /// </summary>
            private int lsmMIndex;

            /// <summary>
            /// Constructor. Does not take ownership of lsmImporter.
            /// </summary>
            /// <param name="lsmImporter">lsm importer instance</param>
            public InitializeSubBlockInfo(ILSMImporter lsmImporter)
            {
                importer = lsmImporter;
                lsmMIndex = -1;
            }

            /// <summary>
            /// Constructor. Does not take ownership of lsmImporter.
            /// </summary>
            /// <param name="lsmImporter">lsm importer instance</param>
            /// <param name="lsmN">lsm N index</param>
            public InitializeSubBlockInfo(ILSMImporter lsmImporter, int lsmN)
            {
                importer = lsmImporter;
                // Any negative value also counts as invalid, since IsMValid only checks for values
                // of 0 or more.
                lsmMIndex = lsmN;
            }

            /// <summary>
            /// Gets the opened importer instance.
            /// </summary>
            public ILSMImporter Importer
            {
                get
                {
                    return importer;
                }
            }

            /// <summary>
            /// Returns whether M is valid.
            /// </summary>
            public bool IsMValid
            {
                get
                {
                    return lsmMIndex >= 0;
                }
            }

            /// <summary>
            /// Returns M index.
            /// </summary>
            public int M
            {
                get
                {
                    return lsmMIndex;
                }
            }

            /// <summary>
            /// Dispose.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Dispose.
            /// </summary>
            /// <param name="disposing">true if disposing</param>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The null check plus the reset make repeated Dispose calls harmless: the
                    // importer is disposed at most once per instance.
                    if (importer != null)
                    {
                        importer.Dispose();
                        importer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the importer opened by OpenCore so InternalCloseFile can dispose it. It is null
        /// before opening and after closing.
        /// </summary>
        private LsmImageCodec.InitializeSubBlockInfo lsmReaderInitSubBlockInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LsmImageCodec() : base()
        {
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~LsmImageCodec()
        {
            Dispose(false);
        }

        /// <summary>
        /// Registers the "lsm" extension so that files of this type open as ImageDocument pictures
        /// in the Images group, with this codec as their reader.
        /// </summary>
        internal static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
        {
            fileTypeInfoPoolService.AddInfo(new FileTypeInfo("lsm",
                "LSM Files", typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.Picture, typeof(LsmImageCodec)));
        }

        /// <summary>
        /// Opens the lsm file.
        /// </summary>
        /// <param name="storageItem">storage item</param>
        /// <param name="options">image opening options</param>
        protected override void OpenCore(IStorageItem storageItem, ImageOpeningOptions options)
        {
            // The importer is created from a file path, so the storage item is first resolved to a
            // local file name.
            string filePath = storageItem.GetLocalFileNameOrThrowNotSupported(this);

            // Timing is only recorded when pixel-load tracing is on. A null section makes
            // OpenCorePostProcess skip the stop message.
            TimingSection timingSection = TraceSettings.LoadPixelData ? new TimingSection(this, 0, "OpenCore", "Imaging") : null;

            IClassFactoryService classFactoryService = ApplicationServiceProvider.Instance.TryGetService<IClassFactoryService>();
            if (classFactoryService == null)
            {
                throw new ApplicationException("Did not get ClassFactoryService.");
            }
            // The load-on-demand option is forwarded to the importer. A null result is treated as
            // a failure to open.
            ILSMImporter importer = classFactoryService.CreateLsmImporter(filePath, options.IsLoadOnDemand);
            if (importer == null)
            {
                throw new ApplicationException("LSMImporter cannot be created.");
            }
            // Kept in a field so the importer can be disposed on close. The per-subblock instances
            // created below share this same importer.
            lsmReaderInitSubBlockInfo = new LsmImageCodec.InitializeSubBlockInfo(importer);

            // Converts the importer's width, height and per-dimension ranges into the bounds whose
            // planes are iterated on both the tiled and non-tiled paths.
            SubsetBounds bounds = ToSubsetBounds(importer.GetBounds());

            ImageDocument imageDocument = GetImageDocument();

            // Initialize SubBlocks
            IList<LSMSceneInfo> sceneInfoList = importer.GetSceneInfo();

            // Stays -1 for non-tiled files. For tiled files it becomes the largest tile count
            // found on any plane, and post-processing uses it to set SizeM.
            int maxTileCount = -1;
            if (!importer.IsTiledImage())
            {
                // One parameter object with no M index is shared by every plane's subblock,
                // because a plane is addressed by its dimension starts alone.
                LsmImageCodec.InitializeSubBlockInfo initSubBlockInfo = new LsmImageCodec.InitializeSubBlockInfo(importer);

                BoundsHelper.IterateAllImages(bounds,
                    (SubsetBounds innerBounds) =>
                    {
                        // Runs once per plane. innerBounds describes a single plane, so each
                        // subblock covers one whole image.
                        ImageSubBlock aSubBlock = new ImageSubBlock(this, initSubBlockInfo);
                        // Multiple channels are stored in one subblock.
                        // So we are interested in the original physical channel (not relative).
                        int c = innerBounds.StartC;
                        // Shifts X/Y by the start of the plane's scene. For example, a plane in
                        // scene 1 whose scene starts at (1000, 500) gets StartX 1000 and StartY
                        // 500 instead of 0 and 0.
                        SubsetBounds innerBoundsShifted = OffsetStartXStartYForScene(sceneInfoList, innerBounds);
                        aSubBlock.Initialize(ZenlelioNative.ZenlelioNativePixelTypeToZenPixelType(importer.GetPixelType(c)), innerBoundsShifted, null);
                        // Only the Z and T starts of these bounds matter for the focus position
                        // and acquisition time lookup.
                        SetSubBlockMetaInfo(importer, aSubBlock, innerBoundsShifted);
                        imageDocument.SubBlocks.Add(aSubBlock);
                    }
                );
            }
            else
            {
                // Tiled files: each plane is split into one subblock per tile listed by the
                // importer, and each subblock keeps its tile's M index.
                BoundsHelper.IterateAllImages(bounds,
                    (SubsetBounds innerBounds) =>
                    {
                        int c = innerBounds.StartC;
                        // Stored-size bounds for a tile. The origin stays at (0, 0), and the size
                        // is set to the tile's width and height inside the loop.
                        SubsetBounds sbb = new SubsetBounds();
                        sbb.SetStart(ImageDimension.X, 0);
                        sbb.SetStart(ImageDimension.Y, 0);

                        // Cloned so the per-tile X/Y edits do not alter innerBounds, which still
                        // supplies the scene index and the metadata bounds.
                        SubsetBounds innerBoundsTiled = innerBounds.Clone();
                        // The tile list is requested without any plane coordinates, once for each
                        // plane.
                        IEnumerable<LSMTileInfo> tiles = importer.GetTileInfo();
                        int countOfTiles = 0;
                        foreach (LSMTileInfo tile in tiles)
                        {
                            innerBoundsTiled.StartX = tile.StartX;
                            innerBoundsTiled.StartY = tile.StartY;
                            innerBoundsTiled.SizeX = tile.Width;
                            innerBoundsTiled.SizeY = tile.Height;
                            sbb.SetSize(ImageDimension.X, tile.Width);
                            sbb.SetSize(ImageDimension.Y, tile.Height);

                            // Each tile gets its own parameter object so
                            // InitializeSubBlockDataCore can pass that tile's M index to the
                            // importer.
                            LsmImageCodec.InitializeSubBlockInfo initSubBlockInfoTiled = new LsmImageCodec.InitializeSubBlockInfo(importer, tile.LsmMIndex);

                            ImageSubBlock aSubBlock = new ImageSubBlock(this, initSubBlockInfoTiled);
                            // The scene is looked up from innerBounds, and its offset is applied
                            // both to the tile bounds and to sbb. A tile at (512, 0) in a scene
                            // starting at (1000, 500) is placed at (1512, 500).
                            aSubBlock.Initialize(ZenlelioNative.ZenlelioNativePixelTypeToZenPixelType(importer.GetPixelType(c)), OffsetStartXStartYForScene(sceneInfoList, innerBoundsTiled, innerBounds), OffsetStartXStartYForScene(sceneInfoList, sbb, innerBounds));
                            // Metadata lookup uses the whole plane's bounds, so all tiles of a
                            // plane get the same focus position and acquisition time.
                            SetSubBlockMetaInfo(importer, aSubBlock, OffsetStartXStartYForScene(sceneInfoList, innerBounds));
                            imageDocument.SubBlocks.Add(aSubBlock);
                            countOfTiles++;
                        }
                        // Example: planes with 4, 6 and 6 tiles leave maxTileCount at 6.
                        maxTileCount = Math.Max(maxTileCount, countOfTiles);
                    }
                );
            }

            // Initialize document and image dimensions
            imageDocument.RecalculateBounds();

            // All subblocks must be added and bounds recalculated before post-processing, which
            // reads SubBlocks.Bounds to size the channel lists.
            OpenCorePostProcess(options, timingSection, importer, imageDocument, maxTileCount);
        }

        /// <summary>
        /// Returns a shifted clone of boundsToShift when bounds has a valid scene with a nonzero
        /// start. Otherwise it returns boundsToShift itself, not a copy. The scene is read from
        /// bounds so that tile bounds can be shifted by their plane's scene.
        /// </summary>
        private static SubsetBounds OffsetStartXStartYForScene(IList<LSMSceneInfo> sceneInfoList, SubsetBounds boundsToShift, SubsetBounds bounds)
        {
            int startX;
            int startY;
            if (bounds.ValidS)
            {
                if (GetStartXStartYForScene(sceneInfoList, bounds.StartS, out startX, out startY))
                {
                    // A zero offset skips the clone, so the caller then shares the original
                    // object.
                    if (startX != 0 || startY != 0)
                    {
                        SubsetBounds shiftedBounds = boundsToShift.Clone();
                        shiftedBounds.StartX = shiftedBounds.StartX + startX;
                        shiftedBounds.StartY = shiftedBounds.StartY + startY;
                        return shiftedBounds;
                    }
                }
            }

            return boundsToShift;
        }

        /// <summary>
        /// Shorthand for shifting a bounds object by its own scene.
        /// </summary>
        private static SubsetBounds OffsetStartXStartYForScene(IList<LSMSceneInfo> sceneInfoList, SubsetBounds bounds)
        {
            return OffsetStartXStartYForScene(sceneInfoList, bounds, bounds);
        }

        /// <summary>
        /// Reads the scene's X/Y start when the index is below the list count. A null list or a
        /// too-large index leaves both outputs at 0 and returns false, so the bounds stay
        /// unshifted.
        /// </summary>
        private static bool GetStartXStartYForScene(IList<LSMSceneInfo> sceneInfoList, int sceneIndex, out int startX, out int startY)
        {
            startX = startY = 0;
            if (sceneInfoList != null && sceneIndex < sceneInfoList.Count)
            {
                startX = sceneInfoList[sceneIndex].StartX;
                startY = sceneInfoList[sceneIndex].StartY;
                return true;
            }
            return false;
        }

        private void OpenCorePostProcess(ImageOpeningOptions options, TimingSection timingSection, ILSMImporter importer, ImageDocument imageDocument, int maxTileCount)
        {
            // Runs before the bounds are read, so the channel sizes and the channel loop below use
            // the aligned bounds.
            imageDocument.SubBlocks.AlignBoundsToZero(true);

            SubsetBounds bounds = imageDocument.SubBlocks.Bounds;

            // >== update channel settings
            InformationImageMetadata imageMetadata = imageDocument.Metadata.Information.Image;

            // The display and information channel lists are sized to the channel count before
            // SetDocumentMetadata and SetDisplaySetting index into them. TryGetChannelIndex limits
            // JSON channel keys to this same count.
            imageDocument.Metadata.DisplaySetting.Channels.SetSize(bounds.SizeC);
            imageMetadata.Dimensions.Channels.SetSize(bounds.SizeC);

            // Set various values
            SetDocumentMetadata(importer, imageDocument);
            // Any document pixel type this sets from JSON is overwritten by the first channel's
            // pixel type in the loop below.
            SetDisplaySetting(importer, imageDocument);
            SetScaling(importer, imageDocument);

            // initialize pixel type
            for (int c = bounds.StartC; c < bounds.StartC + bounds.SizeC; c++)
            {
                // The Channels collections are indexed by the absolute channel c, and the importer
                // by the channel's offset from StartC. With StartC 2, c = 2 asks the importer for
                // channel 0.
                Imaging.PixelType pixelType = ZenlelioNative.ZenlelioNativePixelTypeToZenPixelType(importer.GetPixelType(c - bounds.StartC));
                imageDocument.Metadata.Information.Image.Dimensions.Channels[c].PixelType = pixelType;
                int bitCount = importer.GetValidBitsPerPixel(c - bounds.StartC);
                imageDocument.Metadata.Information.Image.Dimensions.Channels[c].ComponentBitCount = bitCount;
                // The document-level pixel type follows the first channel.
                if (c == bounds.StartC)
                {
                    imageDocument.Metadata.Information.Image.PixelType = pixelType;
                }
            }

            OnOpened(options);

            // SizeM is set after OnOpened, and only when some plane had more than one tile.
            // Otherwise the recalculated SizeM is kept.
            if (importer.IsTiledImage() && maxTileCount > 1)
            {
                imageDocument.Bounds.SizeM = maxTileCount;
            }

            if (timingSection != null)
            {
                // When timing is enabled, reports the subblock count formatted with group
                // separators (N0).
                timingSection.Stop(string.Format("Open: {0:N0} SubBlocks", GetImageDocument().SubBlocks.Count));
            }
        }

        /// <summary>
        /// Clears the field after disposal, so later calls do nothing.
        /// </summary>
        private void InternalCloseFile()
        {
            if (lsmReaderInitSubBlockInfo != null)
            {
                lsmReaderInitSubBlockInfo.Dispose();
                lsmReaderInitSubBlockInfo = null;
            }
        }

        /// <summary>
        /// Release the managed and unamaged resources used by the LsmImageCodec.
        /// </summary>
        /// <param name="disposing">If true the managed resources will be released as well.</param>
        protected override void DisposeCore(bool disposing)
        {
            // The importer is released whatever the value of disposing, because InternalCloseFile
            // runs before the check.
            InternalCloseFile();
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Width and height become SizeX and SizeY. Every reported dimension range is copied with
        /// its start and size. A null argument throws ArgumentNullException.
        /// </summary>
        private static SubsetBounds ToSubsetBounds(ExtentAndDimensionBounds extentAndDimensionBounds)
        {
            if (extentAndDimensionBounds == null)
            {
                throw new ArgumentNullException("extentAndDimensionBounds");
            }

            SubsetBounds result = new SubsetBounds { SizeX = extentAndDimensionBounds.Width, SizeY = extentAndDimensionBounds.Height };

            foreach (DimensionAndRange range in extentAndDimensionBounds.DimensionBounds.Enumerate())
            {
                // An unknown dimension index throws here and aborts the conversion.
                ImageDimension dimension = DimensionIndexToZenImageDimension(range.DimensionIndex);
                result.SetStart(dimension, range.Start);
                result.SetSize(dimension, range.Size);
            }
            return result;
        }

        private static ImageDimension DimensionIndexToZenImageDimension(DimensionIndex dimensionIndex)
        {
            ImageDimension result;
            switch (dimensionIndex)
            {
                case DimensionIndex.B:
                    result = ImageDimension.B;
                    break;

                case DimensionIndex.C:
                    result = ImageDimension.C;
                    break;

                case DimensionIndex.H:
                    result = ImageDimension.H;
                    break;

                case DimensionIndex.I:
                    result = ImageDimension.I;
                    break;

                case DimensionIndex.R:
                    result = ImageDimension.R;
                    break;

                case DimensionIndex.S:
                    result = ImageDimension.S;
                    break;

                case DimensionIndex.T:
                    result = ImageDimension.T;
                    break;

                case DimensionIndex.Z:
                    result = ImageDimension.Z;
                    break;

                case DimensionIndex.V:
                    result = ImageDimension.V;
                    break;

                // The Scene index is mapped to ImageDimension.None, not to S.
                case DimensionIndex.Scene:
                    result = ImageDimension.None;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("dimensionIndex");
            }
            return result;
        }

        /// <summary>
        /// NaN marks an axis with no scale, and such axes keep their existing scaling. Values are
        /// taken as meters, so 2e-7 becomes a distance of 2e-7 m.
        /// </summary>
        private static void SetScaling(ILSMImporter importer, ImageDocument imageDocument)
        {
            LSMScalingInfo lsmScalingInfo = importer.GetScaling();

            Scaling scaling = imageDocument.Metadata.Scaling;
            if (!double.IsNaN(lsmScalingInfo.ScaleX))
            {
                scaling[ImageDimension.X] = DistanceUnitItem.FromMeters(lsmScalingInfo.ScaleX);
            }
            if (!double.IsNaN(lsmScalingInfo.ScaleY))
            {
                scaling[ImageDimension.Y] = DistanceUnitItem.FromMeters(lsmScalingInfo.ScaleY);
            }
            if (!double.IsNaN(lsmScalingInfo.ScaleZ))
            {
                scaling[ImageDimension.Z] = DistanceUnitItem.FromMeters(lsmScalingInfo.ScaleZ);
            }
        }

        /// <summary>
        /// Parses the importer's display-settings JSON, and absent properties leave settings
        /// unchanged. JsonDocument.Parse throws on malformed text, and GetInt32, GetBoolean and
        /// GetDouble throw when a present property has the wrong JSON type.
        /// </summary>
        private static void SetDisplaySetting(ILSMImporter importer, ImageDocument imageDocument)
        {
            string displaySettingsJson = importer.GetDisplaySettingsJson();

            using JsonDocument doc = JsonDocument.Parse(displaySettingsJson);

            InformationImageMetadata imageMetadata = imageDocument.Metadata.Information.Image;

            // Parse display settings
            if (doc.RootElement.TryGetProperty("displaysettings", out var displaySettings))
            {
                // Document-level pixel type
                int pixelTypeValue = displaySettings.TryGetProperty("pixeltype", out var pixelType)
                    ? pixelType.GetInt32() : -1;
                // -1 stands for an absent property. Any non-negative number is cast directly to
                // the pixel type enum.
                if (pixelTypeValue >= 0)
                {
                    imageMetadata.PixelType = (Imaging.PixelType)pixelTypeValue;
                }

                // Component bit count
                int bitCount = displaySettings.TryGetProperty("component_bit_count", out var bc)
                    ? bc.GetInt32() : -1;
                if (bitCount >= 0)
                {
                    imageMetadata.ComponentBitCount = bitCount;
                }

                // Per-channel settings
                if (displaySettings.TryGetProperty("channels", out var channels) &&
                    channels.ValueKind == JsonValueKind.Object)
                {
                    int nrOfChannels = 0;
                    // Bounds are already recalculated at this point, so keys are checked against
                    // the real channel count.
                    int channelCount = imageDocument.SubBlocks.Bounds.SizeC;
                    foreach (var prop in channels.EnumerateObject())
                    {
                        nrOfChannels++;
                        string channelKey = prop.Name; // 0-based channel index as string

                        // Keys that are not integers or lie outside 0 to SizeC-1 are skipped. For
                        // example, "5" is ignored when there are 3 channels.
                        if (!TryGetChannelIndex(channelKey, channelCount, out int channelIndex))
                        {
                            continue;
                        }

                        ChannelSetting channel = imageDocument.Metadata.DisplaySetting.Channels[channelIndex];

                        var channelSettings = prop.Value;

                        // Color
                        var colorStr = channelSettings.TryGetProperty("color", out var color) ? color.GetString() : string.Empty;
                        // Only a "#RRGGBB" string changes the color. Alpha is fixed at 255, and
                        // the color mode switches only when the parse succeeds.
                        if (!string.IsNullOrEmpty(colorStr) && TryParseHexRgb(colorStr, out var r, out var g, out var b))
                        {
                            channel.Color = System.Windows.Media.Color.FromArgb(255, r, g, b);
                            channel.ColorMode = ChannelColorModes.Color;
                        }

                        // Name
                        var name = channelSettings.TryGetProperty("name", out var n) ? n.GetString() : null;
                        if (name != null)
                        {
                            channel.Name = name;
                            // A JSON name replaces the channel name and clears the dye name.
                            channel.DyeName = string.Empty;
                        }

                        // Selected
                        if (channelSettings.TryGetProperty("selected", out var selected))
                        {
                            // GetBoolean accepts only JSON true or false and throws for strings or
                            // numbers.
                            var isSelected = selected.GetBoolean();
                            channel.IsSelected = isSelected;
                        }

                        // Gamma
                        if (channelSettings.TryGetProperty("gamma", out var gamma))
                        {
                            var gammaValue = gamma.GetDouble();
                            channel.Gamma = gammaValue;
                        }

                        // Range initialization from bit count and pixel type
                        if (channelSettings.TryGetProperty("initialize_range", out var initRange) &&
                            initRange.ValueKind == JsonValueKind.Object
                            && initRange.TryGetProperty("bitcount", out var bcProp)
                            && initRange.TryGetProperty("zis_pixeltype", out var ptProp))
                        {
                            // Both bitcount and zis_pixeltype must be present inside an object.
                            // Otherwise the range is left as it was.
                            channel.InitializeRange(bcProp.GetInt32(), (Imaging.PixelType)ptProp.GetInt32(), string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the importer's document-metadata JSON onto document info, user, instrument,
        /// channel, scan and time metadata through ToMetadataHelper2. Nothing is set when the root
        /// has no "metadata" property. Parsing and the Get calls throw on malformed text or wrong
        /// types.
        /// </summary>
        private static void SetDocumentMetadata(ILSMImporter importer, ImageDocument imageDocument)
        {
            string documentMetadataJson = importer.GetDocumentMetadataJson();

            using JsonDocument doc = JsonDocument.Parse(documentMetadataJson);

            InformationMetadata informationMetadata = imageDocument.Metadata.Information;
            InformationImageMetadata imageMetadata = imageDocument.Metadata.Information.Image;

            // Root fields (not inside metadata)
            if (doc.RootElement.TryGetProperty("metadata", out var metadata))
            {
                if (metadata.TryGetProperty("image_name", out var imageName))
                {
                    informationMetadata.Document.Title = imageName.GetString();
                }

                if (metadata.TryGetProperty("description", out var description))
                {
                    informationMetadata.Document.Description = description.GetString();
                }

                if (metadata.TryGetProperty("notes", out var notes))
                {
                    informationMetadata.Document.Comment = notes.GetString();
                }

                if (metadata.TryGetProperty("created_by_user", out var user))
                {
                    // The whole user string goes into LastName.
                    informationMetadata.User.LastName = user.GetString();
                }

                // Create microscope info
                ToMetadataHelper2 modifier = new ToMetadataHelper2(imageDocument.Metadata);

                if (metadata.TryGetProperty("device", out var device))
                {
                    // The device string is passed for microscope id "Microscope:1", the same id
                    // that SetMicroscopeRef references below.
                    modifier.SetInstrumentMicroscope("Microscope:1", null, device.GetString());
                }

                // Per-channel metadata
                if (metadata.TryGetProperty("channels", out var channels) &&
                    channels.ValueKind == JsonValueKind.Object)
                {
                    // Channel keys get the same integer and range check as in the display
                    // settings.
                    int channelCount = imageDocument.SubBlocks.Bounds.SizeC;
                    foreach (var prop in channels.EnumerateObject())
                    {
                        string channelKey = prop.Name;
                        if (!TryGetChannelIndex(channelKey, channelCount, out int channelIndex))
                        {
                            continue;
                        }

                        var ch = prop.Value;
                        bool pinholeSizeAiry = false;

                        if (ch.TryGetProperty("airy_units", out var airyUnits))
                        {
                            // Airy-unit and diameter pinhole sizes are each set when their own key
                            // exists, so both can be set for one channel.
                            modifier.SetPinholeSizeAiry(channelIndex, airyUnits.GetDouble());
                            pinholeSizeAiry = true;
                        }
                        if (ch.TryGetProperty("SetPinholeSizeDiameter", out var pinhole))
                        {
                            modifier.SetPinholeSizeDiameter(channelIndex, pinhole.GetDouble());
                        }

                        // Wavelengths are passed through as read, with no unit conversion here.
                        if (ch.TryGetProperty("dye_excitation_wavelength", out var excWl))
                        {
                            modifier.SetDyeExcitationWavelength(channelIndex, excWl.GetDouble());
                        }

                        if (ch.TryGetProperty("dye_emission_wavelength", out var emWl))
                        {
                            modifier.SetDyeEmissionWavelength(channelIndex, emWl.GetDouble());
                        }
                        // Instrument objective
                        if (ch.TryGetProperty("objective_numerical_aperture", out var na) &&
                            ch.TryGetProperty("objective_magnification", out var mag) &&
                            ch.TryGetProperty("refractive_index", out var ri))
                        {
                            // All three objective values are required. Every channel that has them
                            // targets the same id "Objective:1".
                            modifier.SetInstrumentObjective("Objective:1", null,
                                na.GetDouble(), mag.GetDouble(), ri.GetDouble(), null);
                        }

                        // Acquisition mode
                        if (ch.TryGetProperty("acquisition_mode", out var acqMode))
                        {
                            // Only the two listed mode names are applied, and any other string is
                            // ignored.
                            string modeStr = acqMode.GetString();
                            switch (modeStr)
                            {
                                case "LaserScanningConfocalMicroscopy":
                                    modifier.SetAcquisitionMode(channelIndex, DimensionChannelMetadata.AcquisitionModes.LaserScanningConfocalMicroscopy);
                                    break;
                                case "WideField":
                                    modifier.SetAcquisitionMode(channelIndex, DimensionChannelMetadata.AcquisitionModes.WideField);
                                    break;
                            }
                        }
                        if (ch.TryGetProperty("contrast_method", out var contrastMethod))
                        {
                            modifier.SetContrastMethod(channelIndex, contrastMethod.GetString());
                        }
                        // illumination_type also goes through SetContrastMethod and runs after
                        // contrast_method, so when both keys exist it is applied last.
                        if (ch.TryGetProperty("illumination_type", out var illuminationType))
                        {
                            modifier.SetContrastMethod(channelIndex, illuminationType.GetString());
                        }
                    }
                }

                // Both references are set whenever the metadata object exists, even with no device
                // or objective data.
                modifier.SetMicroscopeRef("Microscope:1");
                modifier.SetObjectiveSettings("Objective:1");

                // Runs after the channel loop and passes the objective name with NaN for each
                // numeric value.
                if (metadata.TryGetProperty("instrument_objective", out var instrumentObjective))
                {
                    modifier.SetInstrumentObjective("Objective:1", instrumentObjective.GetString(),
                        double.NaN, double.NaN, double.NaN, null);
                }

                // Scan info (same for all channels)
                const double nan = double.NaN;
                // Scan values that are missing stay NaN and are passed as NaN to every channel.
                double pixelPeriod = nan;
                double zoomX = nan;
                double zoomY = nan;
                double rotation = nan;
                if (metadata.TryGetProperty("zoom_x", out var zoomXValue))
                {
                    zoomX = zoomXValue.GetDouble();
                }
                if (metadata.TryGetProperty("zoom_y", out var zoomYValue))
                {
                    zoomY = zoomYValue.GetDouble();
                }
                if (metadata.TryGetProperty("rotation", out var rotationValue))
                {
                    rotation = rotationValue.GetDouble();
                }
                if (metadata.TryGetProperty("pixel_period", out var pixelPeriodValue))
                {
                    pixelPeriod = pixelPeriodValue.GetDouble();
                }
                modifier.SetLaserScanInfoInAllChannels(pixelPeriod, zoomX, zoomY, rotation, string.Empty);

                // Tracks
                if (metadata.TryGetProperty("track_maps", out var trackMaps) &&
                    trackMaps.ValueKind == JsonValueKind.Object)
                {
                    foreach (var prop in trackMaps.EnumerateObject())
                    {
                        string trackKey = prop.Name;
                        // int.Parse throws FormatException on a non-numeric track key. Non-numeric
                        // channel keys, by contrast, are skipped.
                        int trackIndex = int.Parse(trackKey);
                        var channelList = prop.Value;
                        if (channelList.ValueKind == JsonValueKind.Array)
                        {
                            var channelIndices = new List<int>();
                            foreach (var channel in channelList.EnumerateArray())
                            {
                                // Non-integer entries are dropped, and a track whose list ends up
                                // empty is not added.
                                if (channel.TryGetInt32(out var channelIdx))
                                {
                                    channelIndices.Add(channelIdx);
                                }
                            }
                            if (channelIndices.Count > 0)
                            {
                                modifier.AddTrack(trackIndex, channelIndices);
                            }
                        }
                    }
                }

                // Time offsets
                if (metadata.TryGetProperty("time_offsets", out var timeOffsets) &&
                    timeOffsets.ValueKind == JsonValueKind.Array)
                {
                    // Non-numeric offsets are dropped. The remaining values keep their order and
                    // are set only if at least one remains.
                    var times = new List<double>();
                    foreach (var timeOffset in timeOffsets.EnumerateArray())
                    {
                        if (timeOffset.TryGetDouble(out var timeVal))
                        {
                            times.Add(timeVal);
                        }
                    }
                    if (times.Count > 0)
                    {
                        modifier.SetCoordinateTime(null, times);
                    }
                }
            }
        }
        private static bool TryGetChannelIndex(string channelKey, int channelCount, out int channelIndex)
        {
            return int.TryParse(channelKey, NumberStyles.Integer, CultureInfo.InvariantCulture, out channelIndex)
                && channelIndex >= 0 && channelIndex < channelCount;
        }

        /// <summary>
        /// Queries the importer only when the bounds have a valid Z or T start, and passes null for
        /// whichever start is invalid.
        /// </summary>
        private static void SetSubBlockMetaInfo(ILSMImporter importer, ImageSubBlock subBlock, SubsetBounds bounds)
        {
            bool validZ = bounds.ValidZ;
            bool validT = bounds.ValidT;
            if (validZ || validT)
            {
                LSMSubBlockMetadataInfo lsmSubBlockMetadataInfo = importer.GetSubBlockMetadataInfo(validZ ? (int?)bounds.StartZ : null, validT ? (int?)bounds.StartT : null);

                if (validZ && lsmSubBlockMetadataInfo.FocusPosition.HasValue)
                {
                    // Example: a focus position of 2.5e-6 is stored as 2.5.
                    subBlock.Metadata.FocusPosition = lsmSubBlockMetadataInfo.FocusPosition.Value * 1e6;     // m->µm
                }

                if (validT && lsmSubBlockMetadataInfo.AcquisitionTime.HasValue)
                {
                    // "The timestamps stored in LSM files seem to have no constant offset or different offsets to all other image file formats.
                    // Also the resolution is different." (ZEN API documentation)
                    DateTime timeOrigin = new DateTime(0L);
                    // The seconds are added to DateTime tick zero, so 90.5 s gives 905,000,000
                    // ticks. AddSeconds throws ArgumentOutOfRangeException if the result leaves
                    // the DateTime range.
                    timeOrigin = timeOrigin.AddSeconds(lsmSubBlockMetadataInfo.AcquisitionTime.Value);
                    subBlock.Metadata.AcquisitionTime = timeOrigin;
                }
            }
        }

        /// <summary>
        /// Tries to parse an HTML hex color string (e.g. "#RRGGBB") into RGB components.
        /// </summary>
        /// <param name="color">The HTML hex color string to parse, expected to start with '#' and contain 6 hex digits.</param>
        /// <param name="red">The parsed red component (0–255) if parsing succeeds.</param>
        /// <param name="green">The parsed green component (0–255) if parsing succeeds.</param>
        /// <param name="blue">The parsed blue component (0–255) if parsing succeeds.</param>
        /// <returns><see langword="true"/> if the string was successfully parsed; otherwise, <see langword="false"/>.</returns>
        internal static bool TryParseHexRgb(string color, out byte red, out byte green, out byte blue)
        {
            // The outputs are zeroed first, so a rejected string leaves 0 in each.
            red = green = blue = 0;
            // Exactly 7 characters starting with '#' are required, so shorthand such as "#F80" is
            // rejected.
            if (string.IsNullOrWhiteSpace(color) || color.Length != 7 || color[0] != '#')
            {
                return false;
            }

            // The character pairs at positions 1, 3 and 5 hold red, green and blue. For example,
            // "#FF8000" gives 255, 128, 0.
            string rHex = color.Substring(1, 2);
            string gHex = color.Substring(3, 2);
            string bHex = color.Substring(5, 2);

            bool rOk = byte.TryParse(rHex, NumberStyles.HexNumber, null, out red);
            bool gOk = byte.TryParse(gHex, NumberStyles.HexNumber, null, out green);
            bool bOk = byte.TryParse(bHex, NumberStyles.HexNumber, null, out blue);

            // All three components must parse. Components that did parse are still written to
            // their outputs even when the result is false.
            return rOk && gOk && bOk;
        }

        /// <summary>
        /// Save the lsm file.
        /// </summary>
        /// <param name="storageItem">storage item</param>
        /// <param name="options">image saving options</param>
        protected override void SaveCore(IStorageItem storageItem, ImageSavingOptions options)
        {
            throw new NotImplementedException("SaveCore");
        }

        /// <summary>
        /// Initializes SubBlock data.
        /// </summary>
        /// <param name="subBlock">SubBlock</param>
        /// <param name="codecParameters">codec parameters</param>
        /// <param name="decoderData">decoder specific data</param>
        protected override unsafe void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
        {
            // Receives the InitializeSubBlockInfo given to the subblock by OpenCore, which carries
            // the importer and, for tiles, the M index.
            LsmImageCodec.InitializeSubBlockInfo lsmSubBlockInfo = codecParameters as LsmImageCodec.InitializeSubBlockInfo;

            long storedSizeInternalInBytes = subBlock.GetStoredSizeInBytes();
            // The buffer size comes from the subblock's stored size. The checked cast throws
            // OverflowException above int.MaxValue bytes.
            GlobalUnmanagedMemory imageMemory = new GlobalUnmanagedMemory(checked((int)storedSizeInternalInBytes));

            // The memory stays locked while the importer writes into it and the pixels are copied
            // out.
            using (new DataLock(imageMemory))
            {
                // The request carries the buffer pointer and size. The fields set below select
                // which plane or tile the importer reads.
                LSMReadImageInfo readImageInfo = new LSMReadImageInfo(imageMemory.GetPtr(), storedSizeInternalInBytes);

                readImageInfo.Width = subBlock.Bounds.GetSize(ImageDimension.X);
                readImageInfo.Height = subBlock.Bounds.GetSize(ImageDimension.Y);

                // M is set only for tile subblocks. Planes from non-tiled files leave it at the
                // request's default.
                if (lsmSubBlockInfo.IsMValid)
                {
                    readImageInfo.M = lsmSubBlockInfo.M;
                }
                // Only the starts of valid dimensions are sent. X/Y starts are never sent, so the
                // scene offsets added at open time do not affect what is read.
                if (subBlock.Bounds.ValidT)
                {
                    readImageInfo.T = subBlock.Bounds.GetStart(ImageDimension.T);
                }
                if (subBlock.Bounds.ValidZ)
                {
                    readImageInfo.Z = subBlock.Bounds.GetStart(ImageDimension.Z);
                }
                if (subBlock.Bounds.ValidC)
                {
                    readImageInfo.C = subBlock.Bounds.GetStart(ImageDimension.C);
                }
                if (subBlock.Bounds.ValidR)
                {
                    readImageInfo.R = subBlock.Bounds.GetStart(ImageDimension.R);
                }
                if (subBlock.Bounds.ValidI)
                {
                    readImageInfo.I = subBlock.Bounds.GetStart(ImageDimension.I);
                }
                if (subBlock.Bounds.ValidH)
                {
                    readImageInfo.H = subBlock.Bounds.GetStart(ImageDimension.H);
                }
                if (subBlock.Bounds.ValidS)
                {
                    readImageInfo.S = subBlock.Bounds.GetStart(ImageDimension.S);
                }

                // Rows are written with the subblock's own stride.
                readImageInfo.LinePitch = subBlock.Stride;
                readImageInfo.PixelType = ZenlelioNative.ZenPixelTypeToNativePixelType(subBlock.PixelType);

                // Fills the buffer. The pixels are then copied from the pointer and size stored in
                // readImageInfo.
                lsmSubBlockInfo.Importer.ReadImage(readImageInfo);

                using (Stream stream = new UnmanagedMemoryStream((byte*)readImageInfo.PtrBuffer, readImageInfo.SizeBuffer))
                {
                    subBlock.ReadPixelsFromStream(stream);
                }
            }

            // Freed after the lock is released, once the pixels have been copied into the
            // subblock.
            imageMemory.Dispose();
        }

        /// <summary>
        /// Initializes SubBlock meta data.
        /// </summary>
        /// <param name="subBlock">SubBlock</param>
        /// <param name="codecParameters">codec parameters</param>
        protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
        {
        }
    }
}
