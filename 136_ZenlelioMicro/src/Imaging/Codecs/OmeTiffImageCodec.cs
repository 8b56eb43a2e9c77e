/*
 * Opens OME-TIFF and plain TIFF files as read-only image documents through a native LibTiff
 * reader. OpenCore reads the TIFF ImageDescription as OME-XML when there is one; otherwise it
 * rebuilds pixel information from TIFF tags. It then splits the document bounds into sub-blocks,
 * each bound to one TIFF directory computed from its Z, C and T start and the dimension order.
 * Pixels are loaded later, one sub-block at a time, in InitializeSubBlockDataCore: it seeks the
 * shared reader under a lock, reads into unmanaged memory, swaps RGB to BGR or turns 32-bit
 * integers into floats, and hands the buffer to the sub-block. With OME-XML, document, instrument,
 * channel, dimension and display metadata are copied from the parser after the sub-blocks exist,
 * and saving always throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using Zenlelio.IM.CzSwLibrary.TiffTag;
using Zenlelio.IM.CzSwLibrary.Xml;
using Zenlelio.IM.ImageFormat;
using Zenlelio.Micro.BIA.Logging;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Imaging.Utilities;
using Zenlelio.Micro.Imaging.Utilities.Extensions;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Native.Interfaces;
using Zenlelio.Micro.Native.Tag;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

#pragma warning restore SA1000 // Allow position of new-operator before constructor.

namespace Zenlelio.Micro.Imaging.Codecs;

/// <summary>
/// Import image files in the format OME-TIFF.
/// </summary>
internal class OmeTiffImageCodec : ImageCodec
{
    /// <summary>
    /// Serializes Seek and ReadImage on the single shared reader. ReadImage reads whatever
    /// directory the preceding Seek selected, so without the lock one sub-block could seek between
    /// another's seek and read and receive the wrong plane.
    /// </summary>
    private readonly object libTiffLocker = new ();

    /// <summary>
    /// Native reader that stays open for the document's lifetime. It is assigned only at the end of
    /// OpenCore, used by InitializeSubBlockDataCore, and disposed and cleared in DisposeCore.
    /// </summary>
    private ILibTiffRead libTiffReader;

    /// <summary>
    /// Null when the file has no usable ImageDescription (plain TIFF). OpenCore calls the metadata
    /// setters only when it is non-null, and AddSubBlock's position lookups are guarded the same
    /// way.
    /// </summary>
    private OmeMetadataParser omeMetadataParser;

    /// <summary>
    /// Finalizes an instance of the <see cref="OmeTiffImageCodec"/> class.
    /// </summary>
    ~OmeTiffImageCodec()
    {
        // Passing false means DisposeCore leaves the native reader untouched on the finalizer
        // path.
        this.Dispose(false);
    }

    /// <summary>
    /// Registers the "ome.tif" and "ome.tiff" extensions for image documents with this codec. The
    /// usage flags mark the type as import-only, which matches SaveCore always throwing.
    /// </summary>
    internal static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
    {
        FileTypeInfo imageFileTypeInfo = new FileTypeInfo(
            "ome.tif;ome.tiff",
            "OME-TIFF Files",
            typeof(ImageDocument),
            FileTypeGroups.Images,
            FileTypeUsage.OwnWrite | FileTypeUsage.OnlyImport,
            typeof(OmeTiffImageCodec));
        fileTypeInfoPoolService.AddInfo(imageFileTypeInfo);
    }

    protected override void DisposeCore(bool disposing)
    {
        // Only the managed-dispose path releases the reader. Nulling it makes a second
        // Dispose(true) do nothing.
        if (disposing && this.libTiffReader != null)
        {
            this.libTiffReader.Dispose();
            this.libTiffReader = null;
        }
    }

    protected override unsafe void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
    {
        // codecParameters carries the InitializeSubBlockInfo created in AddSubBlock, and its
        // directory number selects the TIFF page to read.
        InitializeSubBlockInfo ifo = codecParameters as InitializeSubBlockInfo;

        LibTiffReadImageInfo imageInfo = new LibTiffReadImageInfo();
        // The width, height and stride come from the sub-block itself, so the buffer has exactly
        // the layout ReadPixelsFromStream expects.
        imageInfo.Width = subBlock.Bounds.GetSize(ImageDimension.X);
        imageInfo.Height = subBlock.Bounds.GetSize(ImageDimension.Y);
        imageInfo.LineStride = subBlock.Stride;
        imageInfo.PixelType = ZenlelioNativeUtilities.ZenPixelTypeToNativePixelType(subBlock.PixelType);
        // The buffer size is rows times stride. For example, a 512×512 Bgr24 block with a stride
        // of 1536 bytes needs 786432 bytes, and any row padding included in the stride is
        // allocated too.
        imageInfo.SizeBuffer = imageInfo.Height * imageInfo.LineStride;

        // Allocate memory.
        GlobalUnmanagedMemory unmanMem = new GlobalUnmanagedMemory(imageInfo.SizeBuffer);

        // GetPtr is only called inside this DataLock scope, and the pointer is used only while the
        // lock is held.
        using (new DataLock(unmanMem))
        {
            imageInfo.PtrBuffer = unmanMem.GetPtr();

            // Read the actual image data from tiff-file into memory.
            bool readingOk = false;
            // Only NotImplementedException and ArgumentException are caught. In those cases
            // readingOk stays false, no conversion or copy runs, and the sub-block receives no
            // pixels; any other exception from Seek or ReadImage propagates to the caller.
            try
            {
                lock (this.libTiffLocker)
                {
                    // Seek and ReadImage must stay together inside the lock, because ReadImage has
                    // no directory argument of its own.
                    this.libTiffReader.Seek(ifo.TiffDirectoryNumber);

                    this.libTiffReader.ReadImage(imageInfo);

                    // Set only after ReadImage returns, so the conversions below never run on a
                    // partially filled buffer.
                    readingOk = true;
                }
            }
            catch (NotImplementedException)
            {
                // Format is not supported.
            }
            catch (ArgumentException)
            {
                // The buffer is to small.
            }

            if (readingOk)
            {
                // For three-component types the buffer is treated as RGB and swapped in place to
                // the BGR order of the Bgr pixel types. The native pixel type is converted back to
                // the document type for this check.
                if (PixelHelper.GetIsColor(imageInfo.PixelType.ZenlelioNativePixelTypeToZenPixelType()))
                {
                    ConvertRgbToBgr(imageInfo.PtrBuffer, imageInfo.PixelType.ZenlelioNativePixelTypeToZenPixelType(), imageInfo.LineStride, imageInfo.Width, imageInfo.Height);
                }

                // The IsGray32 tag is set by AddSubBlock for OME int32 data. The buffer then holds
                // 32-bit signed integers, which are rewritten as 32-bit floats in place before the
                // copy.
                if (subBlock.Metadata.Tags.Contains("IsGray32"))
                {
                    ConvertGray32ToFloat32(imageInfo.PtrBuffer, imageInfo.PixelType.ZenlelioNativePixelTypeToZenPixelType(), imageInfo.LineStride, imageInfo.Width, imageInfo.Height);
                }

                // Wraps the unmanaged buffer as a stream of exactly SizeBuffer bytes so the
                // sub-block can read the converted pixels from it.
                using (Stream stream = new UnmanagedMemoryStream((byte*)unmanMem.GetPtr(), (long)imageInfo.SizeBuffer))
                {
                    subBlock.ReadPixelsFromStream(stream);
                }
            }
        }

        // Released only after the DataLock scope has ended.
        unmanMem.Dispose();
    }

    /// <summary>
    /// Sub-block metadata (stage and focus positions, acquisition time, the IsGray32 tag) is filled
    /// by AddSubBlock while opening, so this hook adds nothing.
    /// </summary>
    protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
    {
    }

    /// <summary>
    /// Builds the document structure without reading any pixels. Pixel data is pulled per sub-block
    /// later through the reader stored at the very end; if an earlier step throws, the field keeps
    /// its previous value.
    /// </summary>
    protected override void OpenCore(IStorageItem storageItem, ImageOpeningOptions options)
    {
        // The storage item must resolve to a local file name, which the native reader opens.
        ILibTiffRead reader = CreateLibTiffReader(storageItem.GetLocalFileNameOrThrowNotSupported(this));
        // A null parser selects the plain-TIFF path: pixel information comes from TIFF tags, and
        // the OME metadata steps below are skipped.
        this.omeMetadataParser = CreateMetadataHelper(reader);

        OmePixelsEx omePixels = GetPixels(reader, this.omeMetadataParser);
        // Null here means the OME-XML parser produced no Pixels element; the plain-TIFF path
        // always returns an object or throws.
        if (omePixels == null)
        {
            throw new ApplicationException("OME-XML Pixels Metadata entry missing. Can't open the file.");
        }

        // Make document's bounds.
        SubsetBounds documentBounds = GetBoundsFromOmePixels(omePixels);

        ImageDocument imageDocument = this.GetImageDocument();
        // Runs before any sub-block is created. AddSubBlock calls .Value on the start channel's
        // pixel type, and this check turns an unsupported type into a clear InvalidDataException
        // first.
        CheckPixelTypesForValidity(omePixels, documentBounds);
        // AddSubBlock runs for each subset that IterateAllImages yields from the document bounds,
        // and each subset becomes one sub-block tied to its own TIFF directory.
        BoundsHelper.IterateAllImages(documentBounds, (subsetBounds) => this.AddSubBlock(subsetBounds, omePixels, imageDocument));

        // Bounds are recalculated from the sub-blocks just added, then aligned via
        // AlignBoundsToZero.
        imageDocument.RecalculateBounds();
        imageDocument.SubBlocks.AlignBoundsToZero(true);

        InformationImageMetadata imageInformationData = imageDocument.Metadata.Information.Image;

        // Both channel collections are sized to SizeC first, because SetPixelMetadata and
        // SetDisplaySettings index Channels[c] for every channel index.
        imageDocument.Metadata.DisplaySetting.Channels.SetSize(documentBounds.SizeC);
        imageInformationData.Dimensions.Channels.SetSize(documentBounds.SizeC);

        // Sequence is important, because SetDisplaySettings() writes data into the image document and subBlock metadata.
        if (this.omeMetadataParser != null)
        {
            this.SetDocumentMetadata(imageDocument, omePixels);
            this.SetDisplaySettings(imageDocument, omePixels);
        }

        // Scaling runs on both paths; on the plain-TIFF path the pixels object comes from
        // ReadPixtype.
        SetScaling(imageDocument, omePixels);

        // Stored only after every setup step succeeded, so InitializeSubBlockDataCore always works
        // on a fully opened file.
        this.libTiffReader = reader;
        this.OnOpened(options);
    }

    protected override void SaveCore(IStorageItem storageItem, ImageSavingOptions options)
    {
        // The thrown exception carries an "ImageCodec" entry in its Data dictionary naming the
        // format, for callers that inspect it.
        NotImplementedException ioexception = new NotImplementedException("Save-operation is not implemented for OmeTiffImageCodec.");
        ioexception.Data.Add("ImageCodec", "OME-TIFF");
        throw ioexception;
    }

    private static PixelType BitsPerSample2OmePixelType(int bitsPerSample)
    {
        // Maps TIFF BitsPerSample to an OME pixel type: 16 gives uint16 and 32 gives uint32, while
        // 8 and every other value give int8.
        switch (bitsPerSample)
        {
            case 8: return PixelType.int8;
            case 16: return PixelType.uint16;
            case 32: return PixelType.uint32;
            default: return PixelType.int8;
        }
    }

    /// <summary>
    /// Calculates the directory number in the Tiff-File.
    /// </summary>
    /// <returns>TiffDirectoryNumber</returns>    /// <exception cref="System.ApplicationException">Illegal DimensionOrder</exception>
    private static int BoundsToTiffDirNo(OmePixelsEx pixels, SubsetBounds b)
    {
        // Axes that the bounds do not cover count as index 0, so a single-plane file maps to
        // directory 0.
        int z = b.ValidZ ? b.StartZ : 0;
        int c = b.ValidC ? b.StartC : 0;
        int t = b.ValidT ? b.StartT : 0;

        // The channel stride uses RealSizeC when the RGB info is valid, otherwise SizeC; sxy holds
        // the T size.
        int sz = pixels.SizeZ;
        int sxy = pixels.SizeT;
        int sc = pixels.IsRgbInfoValid ? pixels.RealSizeC.Value : pixels.SizeC;

        // After X and Y, each order lists the axes from fastest to slowest, and the first listed
        // axis steps the directory by 1. For example, XYZCT with sz=5 and sc=3 at t=1, c=2, z=4
        // gives 1·5·3 + 2·5 + 4 = 29. Any other order throws ApplicationException.
        switch (pixels.DimensionOrder)
        {
            case PixelsDimensionOrder.XYZCT:
                return (t * sz * sc) + (c * sz) + z;

            case PixelsDimensionOrder.XYZTC:
                return (c * sz * sxy) + (t * sz) + z;

            case PixelsDimensionOrder.XYCTZ:
                return (z * sc * sxy) + (t * sc) + c;

            case PixelsDimensionOrder.XYCZT:
                return (t * sz * sc) + (z * sc) + c;

            case PixelsDimensionOrder.XYTCZ:
                return (z * sc * sxy) + (c * sxy) + t;

            case PixelsDimensionOrder.XYTZC:
                return (c * sxy * sz) + (z * sxy) + t;

            default:
                throw new ApplicationException("Illegal DimensionOrder");
        }
    }

    /// <summary>
    ///  Check that  all channels have valid pixeltypes. This has to be after PixelsEx, because the RealSizeC has to be known.
    /// </summary>
    private static void CheckPixelTypesForValidity(OmePixelsEx pixels, SubsetBounds documentBounds)
    {
        // Walks every channel of the document bounds. A single channel without a mapped pixel type
        // aborts opening, with the OME Type formatted into the resource message.
        for (int i = documentBounds.StartC; i < documentBounds.StartC + documentBounds.SizeC; i++)
        {
            if (!pixels.GetPixelType(i).HasValue)
            {
                string message = ResourceStrings.ImageCodec_UnsupportedPixelType;
                message = string.Format(message, pixels.Type);
                throw new InvalidDataException(message);
            }
        }
    }

    /// <summary>
    /// Rewrites each 32-bit signed integer sample in place as a float of the same value. Both
    /// pointers walk the same 4-byte slot, so each integer is read before being overwritten; for
    /// example, 1000 becomes 1000.0f, and magnitudes above 2^24 are rounded to the nearest
    /// representable float. Each row starts at y·stride, so bytes after the last pixel of a row are
    /// left alone.
    /// </summary>
    private static unsafe void ConvertGray32ToFloat32(IntPtr ptr, Zenlelio.Micro.Imaging.PixelType pixelType, int stride, int width, int height)
    {
        for (int y = 0; y < height; y++)
        {
            float* fPtr = (float*)(ptr + (y * stride));
            int* ulPtr = (int*)(ptr + (y * stride));
            for (int x = 0; x < width; x++)
            {
                *fPtr = *ulPtr;
                fPtr++;
                ulPtr++;
            }
        }
    }

    private static unsafe void ConvertRgbToBgr(IntPtr ptr, Zenlelio.Micro.Imaging.PixelType pixelType, int stride, int width, int height)
    {
        // Swaps the first and third component of every pixel in place for 8-bit, 16-bit and float
        // three-component types. For example, bytes 10,20,30 become 30,20,10.
        switch (pixelType)
        {
            case Zenlelio.Micro.Imaging.PixelType.Bgr24:
                for (int y = 0; y < height; y++)
                {
                    byte* bPtr = (byte*)(ptr + (y * stride));
                    for (int x = 0; x < width; x++)
                    {
                        byte col = *bPtr;
                        *bPtr = bPtr[2];
                        bPtr[2] = col;

                        // Advances by three components per pixel; each row restarts at y·stride,
                        // so padding after width·3 components is never touched.
                        bPtr += 3;
                    }
                }

                break;

            case Zenlelio.Micro.Imaging.PixelType.Bgr48:
                for (int y = 0; y < height; y++)
                {
                    ushort* sPtr = (ushort*)(ptr + (y * stride));
                    for (int x = 0; x < width; x++)
                    {
                        ushort col = *sPtr;
                        *sPtr = sPtr[2];
                        sPtr[2] = col;

                        sPtr += 3;
                    }
                }

                break;

            case Zenlelio.Micro.Imaging.PixelType.Bgr96Float:
                for (int y = 0; y < height; y++)
                {
                    float* fPtr = (float*)(ptr + (y * stride));
                    for (int x = 0; x < width; x++)
                    {
                        float col = *fPtr;
                        *fPtr = fPtr[2];
                        fPtr[2] = col;

                        fPtr += 3;
                    }
                }

                break;

            default:
                // Any other pixel type throws here, and InitializeSubBlockDataCore does not catch
                // this exception.
                throw new ArgumentException("Unsupported pixeltype.");
        }
    }

    private static ILibTiffRead CreateLibTiffReader(string fileName)
    {
        // Resolves the native LibTiff factory through the application service provider. A missing
        // service or factory throws ApplicationException instead of returning null.
        IClassFactoryService cfs = ApplicationServiceProvider.Instance.TryGetService<IClassFactoryService>();
        if (cfs == null)
        {
            throw new ApplicationException("Did not get ClassFactoryService.");
        }

        IOpenLibTiff olt = cfs.CreateLibTiff();
        if (olt == null)
        {
            throw new ApplicationException("Did not get IOpenLibTiff.");
        }

        return olt.TiffOpenRead(fileName);
    }

    private static OmeMetadataParser CreateMetadataHelper(ILibTiffRead reader)
    {
        // OME-XML is taken from the raw ImageDescription bytes. A missing field or one of at most
        // one byte yields null, which selects the plain-TIFF path in OpenCore.
        byte[] imagedescr = reader?.GetFieldAsByte(TiffInfoTags.ImageDescription);
        if (imagedescr != null && imagedescr.Length > 1)
        {
            OmeMetadataParser omeMetadataParser = OmeMetadataParserFabric.Create(imagedescr);
            return omeMetadataParser;
        }

        return null;
    }

    /// <summary>
    /// Find the largest pixel type containing in pixelTypes (if none found use Gray8).
    /// </summary>
    private static Zenlelio.Micro.Imaging.PixelType FindLargestPixelType(IEnumerable<Zenlelio.Micro.Imaging.PixelType> pixelTypes)
    {
        // The order of this list defines "largest": the first entry found in pixelTypes wins. For
        // example, {Gray16, Bgr24, Gray8} returns Bgr24.
        var largeToSmallSizes = new List<Zenlelio.Micro.Imaging.PixelType>
        {
            Zenlelio.Micro.Imaging.PixelType.Bgr96Float,
            Zenlelio.Micro.Imaging.PixelType.Bgr48,
            Zenlelio.Micro.Imaging.PixelType.Bgr24,
            Zenlelio.Micro.Imaging.PixelType.Gray32Float,
            Zenlelio.Micro.Imaging.PixelType.Gray16,
            Zenlelio.Micro.Imaging.PixelType.Gray8,
        };

        foreach (var pt in largeToSmallSizes)
        {
            if (pixelTypes.Contains(pt))
            {
                return pt;
            }
        }

        // Reached for an empty input or one holding only unlisted types.
        return Zenlelio.Micro.Imaging.PixelType.Gray8;
    }

    /// <summary>
    /// Create bounds from pixelsEx to make image documents bounds.
    /// </summary>
    /// <param name="omePixels">OME pixels data</param>
    /// <returns>calculated Size</returns>
    private static SubsetBounds GetBoundsFromOmePixels(OmePixelsEx omePixels)
    {
        // A zero width or height aborts opening. On the plain-TIFF path this happens when the
        // ImageWidth or ImageLength tag is missing, because ReadPixtype stores 0.
        if (omePixels.SizeX == 0 || omePixels.SizeY == 0)
        {
            throw new ApplicationException("SizeX or SizeY not specified.");
        }

        SubsetBounds documentBounds = new SubsetBounds(omePixels.SizeX, omePixels.SizeY);

        // Z and T are copied only when positive, so a zero leaves the value from the SubsetBounds
        // constructor.
        if (omePixels.SizeZ > 0)
        {
            documentBounds.SizeZ = omePixels.SizeZ;
        }

        if (omePixels.SizeT > 0)
        {
            documentBounds.SizeT = omePixels.SizeT;
        }

        // C is taken only from RealSizeC, and only when it has a value.
        if (omePixels.RealSizeC.HasValue)
        {
            documentBounds.SizeC = omePixels.RealSizeC.Value;
        }

        return documentBounds;
    }

    /// <summary>
    /// Get pixels-Object, if missing create new pixels-object by reading tiff-file. (Needed for reading pure tiff-files written by other tools)
    /// </summary>
    private static OmePixelsEx GetPixels(ILibTiffRead reader, OmeMetadataParser metadataParser)
    {
        OmePixelsEx omePixels;

        if (metadataParser != null)
        {
            // With OME-XML, the parsed Pixels element is used. A null result is returned unchanged
            // and makes OpenCore throw.
            omePixels = metadataParser.GetPixelsEx();
            if (omePixels is not null && !omePixels.IsRgbInfoValid)
            {
                // When the per-channel RGB flags are not valid, a copy is built with SizeC flags
                // that are all false, so every channel is treated as non-RGB.
                omePixels = new OmePixelsEx(omePixels, Enumerable.Repeat(false, omePixels.SizeC));
            }
        }
        else
        {
            // Can't get OME-Metadata (the Pixels Element) - reconstruct from tiff-file
            omePixels = ReadPixtype(reader);
        }

        return omePixels;
    }

    /// <summary>
    /// Converts Ome pixels to Zenlelio pixels.
    /// </summary>
    /// <param name="pixels">ome pixel type</param>
    /// <param name="isRgb">treat pixel type as rgb?</param>
    /// <returns>pixel type as Zenlelio.Micro.Imaging.PixelType.</returns>
    /// <exception cref="ApplicationException">pixeltype not implemented.</exception>
    private static Zenlelio.Micro.Imaging.PixelType GetPixelType(Pixels pixels, bool isRgb)
    {
        // Maps only unsigned 8-bit and 16-bit OME types, choosing the gray or three-component
        // variant from isRgb; every other type throws ApplicationException.
        switch (pixels.Type)
        {
            case PixelType.uint8:
                if (!isRgb)
                {
                    return Zenlelio.Micro.Imaging.PixelType.Gray8;
                }
                else
                {
                    return Zenlelio.Micro.Imaging.PixelType.Bgr24;
                }

            case PixelType.uint16:
                if (!isRgb)
                {
                    return Zenlelio.Micro.Imaging.PixelType.Gray16;
                }
                else
                {
                    return Zenlelio.Micro.Imaging.PixelType.Bgr48;
                }

            default:
                throw new ApplicationException("Pixeltype not implemented.");
        }
    }

    /// <summary>
    /// Check, if correction is within allowed string values.
    /// </summary>
    private static bool IsValidCorrection(string str)
    {
        // Ordinal, case-sensitive match against a fixed list of objective correction names. Null
        // or any other spelling returns false, so "planapo" is rejected.
        if (string.CompareOrdinal(str, "UV") == 0 ||
            string.CompareOrdinal(str, "PlanApo") == 0 ||
            string.CompareOrdinal(str, "PlanFluor") == 0 ||
            string.CompareOrdinal(str, "SuperFluor") == 0 ||
            string.CompareOrdinal(str, "VioletCorrected") == 0 ||
            string.CompareOrdinal(str, "Achro") == 0 ||
            string.CompareOrdinal(str, "Achromat") == 0 ||
            string.CompareOrdinal(str, "Fluor") == 0 ||
            string.CompareOrdinal(str, "Fl") == 0 ||
            string.CompareOrdinal(str, "Fluar") == 0 ||
            string.CompareOrdinal(str, "Neofluar") == 0 ||
            string.CompareOrdinal(str, "Fluotar") == 0 ||
            string.CompareOrdinal(str, "Apo") == 0 ||
            string.CompareOrdinal(str, "PlanNeofluar") == 0 ||
            string.CompareOrdinal(str, "Other") == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Check if detector-Type is within allowed string values.
    /// </summary>
    private static bool IsValidDetectorType(string str)
    {
        // Null or empty returns false up front; otherwise the same exact ordinal list check
        // applies as in the other validators.
        if (!string.IsNullOrEmpty(str))
        {
            if (string.CompareOrdinal(str, "CCD") == 0 ||
                string.CompareOrdinal(str, "IntensifiedCCD") == 0 ||
                string.CompareOrdinal(str, "AnalogVideo") == 0 ||
                string.CompareOrdinal(str, "PMT") == 0 ||
                string.CompareOrdinal(str, "Photodiode") == 0 ||
                string.CompareOrdinal(str, "Spectroscopy") == 0 ||
                string.CompareOrdinal(str, "LifetimeImaging") == 0 ||
                string.CompareOrdinal(str, "CorrelationSpectroscopy") == 0 ||
                string.CompareOrdinal(str, "FTIR") == 0 ||
                string.CompareOrdinal(str, "EMCCD") == 0 ||
                string.CompareOrdinal(str, "APD") == 0 ||
                string.CompareOrdinal(str, "CMOS") == 0 ||
                string.CompareOrdinal(str, "EBCCD") == 0 ||
                string.CompareOrdinal(str, "Other") == 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check, if immersion is within allowed string values.
    /// </summary>
    private static bool IsValidImmersion(string str)
    {
        // Same exact-match rule: returns true only for the seven listed immersion names.
        if (string.CompareOrdinal(str, "Oil") == 0 ||
            string.CompareOrdinal(str, "Water") == 0 ||
            string.CompareOrdinal(str, "WaterDipping") == 0 ||
            string.CompareOrdinal(str, "Air") == 0 ||
            string.CompareOrdinal(str, "Multi") == 0 ||
            string.CompareOrdinal(str, "Glycerol") == 0 ||
            string.CompareOrdinal(str, "Other") == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Check, if medium is within allowed string values.
    /// </summary>
    private static bool IsValidMedium(string str)
    {
        // Same exact-match rule over five medium names; SetInstrumentMetadata uses it for
        // ObjectiveSettings.Medium.
        if (string.CompareOrdinal(str, "Air") == 0 ||
            string.CompareOrdinal(str, "Oil") == 0 ||
            string.CompareOrdinal(str, "Water") == 0 ||
            string.CompareOrdinal(str, "Glycerol") == 0 ||
            string.CompareOrdinal(str, "Other") == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reconstructs the pixels parameter from the tiff-file, for reading standard
    /// tiff files written by other tools.
    /// </summary>
    /// <param name="reader">LibTiff Reader</param>
    /// <returns>Pixeles -object</returns>
    private static OmePixelsEx ReadPixtype(ILibTiffRead reader)
    {
        // Standard TIFF tag number of PlanarConfiguration.
        const int planarConfigurationTag = 284;

        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        Pixels pixels = new Pixels();

        // A missing width or length tag becomes 0, which GetBoundsFromOmePixels rejects. The
        // physical sizes receive the same pixel counts.
        pixels.PhysicalSizeX = pixels.SizeX = reader.GetFieldAsInt(TiffInfoTags.ImageWidth) ?? 0;
        pixels.PhysicalSizeY = pixels.SizeY = reader.GetFieldAsInt(TiffInfoTags.ImageLength) ?? 0;
        int samplesPerPix = reader.GetFieldAsInt(TiffInfoTags.SamplesPerPixel) ?? 0;
        // Without a BitsPerSample tag, Type keeps the default of the new Pixels object.
        var pixel = reader.GetFieldAsInt(TiffInfoTags.BitsPerSample);
        int? planarConfiguration = reader.GetFieldAsInt(planarConfigurationTag);
        if (pixel != null)
        {
            pixels.Type = BitsPerSample2OmePixelType(pixel.Value);
        }

        // Only planar files take SizeC from SamplesPerPixel. Interleaved files keep the default
        // SizeC, leaving all samples inside each pixel.
        if (planarConfiguration != null && planarConfiguration.Value == 2) // Samples stored in separate planes.
        {
            pixels.SizeC = samplesPerPix;
        }

        return new OmePixelsEx(pixels);
    }

    private static void SetScaling(ImageDocument imageDocument, OmePixelsEx pixels)
    {
        // X and Y dimensions.
        if (!float.IsNaN(pixels.PhysicalSizeX) && !float.IsNaN(pixels.PhysicalSizeY))
        {
            // Unit factors apply only when neither X nor Y is given in pixels; otherwise both
            // factors stay 1 and the raw values are stored.
            double factorX = 1.0;
            double factorY = 1.0;
            if (
                pixels.PhysicalSizeXUnit != UnitsLength.pixel &&
                pixels.PhysicalSizeYUnit != UnitsLength.pixel)
            {
                factorX = DistanceUnitItem.GetUnitFactor(pixels.PhysicalSizeXUnit.ToString());
                factorY = DistanceUnitItem.GetUnitFactor(pixels.PhysicalSizeYUnit.ToString());
            }

            // Rounding to 10 decimals trims the extra digits that appear when the float sizes are
            // widened to double, before the unit factor is applied.
            double valueX = Math.Round(pixels.PhysicalSizeX, 10);
            double valueY = Math.Round(pixels.PhysicalSizeY, 10);
            imageDocument.Metadata.Scaling[ImageDimension.X] = new DistanceUnitItem(valueX * factorX);
            imageDocument.Metadata.Scaling[ImageDimension.Y] = new DistanceUnitItem(valueY * factorY);
            imageDocument.Metadata.Scaling[ImageDimension.X].DefaultUnitFormat = "µm";
            imageDocument.Metadata.Scaling[ImageDimension.Y].DefaultUnitFormat = "µm";
        }

        // Z dimension.
        if (!float.IsNaN(pixels.PhysicalSizeZ))
        {
            // Z has its own pixel-unit check, independent of X and Y, and is set only when its
            // size is not NaN.
            double factor = 1.0;
            if (pixels.PhysicalSizeZUnit != UnitsLength.pixel)
            {
                factor = DistanceUnitItem.GetUnitFactor(pixels.PhysicalSizeZUnit.ToString());
            }

            double value = Math.Round(pixels.PhysicalSizeZ, 10);
            imageDocument.Metadata.Scaling[ImageDimension.Z] = new DistanceUnitItem(value * factor);
            imageDocument.Metadata.Scaling[ImageDimension.Z].DefaultUnitFormat = "µm";
        }
    }

    private void AddSubBlock(SubsetBounds bounds, OmePixelsEx pixels, ImageDocument imageDocument)
    {
        // The TIFF directory number is fixed at creation and travels in InitializeSubBlockInfo to
        // InitializeSubBlockDataCore. The pixel type comes from the sub-block's start channel,
        // which CheckPixelTypesForValidity has already confirmed.
        ImageSubBlock subBlock = new ImageSubBlock(this, new InitializeSubBlockInfo(BoundsToTiffDirNo(pixels, bounds)));
        subBlock.Initialize(pixels.GetPixelType(bounds.StartC).Value, bounds);

        // Rejects sub-blocks larger than int.MaxValue bytes before they are added to the document.
        if (subBlock.TotalMemorySize > int.MaxValue)
        {
            throw new NotSupportedException(ResourceStrings.ImageCodec_TiffTileTooBig);
        }

        if (this.omeMetadataParser != null)
        {
            // Stage, focus and time values are looked up per plane by the sub-block's T, Z and C
            // start indices.
            subBlock.Metadata.StageXPosition = this.omeMetadataParser.GetPositionX(subBlock.Bounds.StartT, subBlock.Bounds.StartZ, subBlock.Bounds.StartC);
            subBlock.Metadata.StageYPosition = this.omeMetadataParser.GetPositionY(subBlock.Bounds.StartT, subBlock.Bounds.StartZ, subBlock.Bounds.StartC);
            subBlock.Metadata.FocusPosition = this.omeMetadataParser.GetFocusPosition(subBlock.Bounds.StartT, subBlock.Bounds.StartZ, subBlock.Bounds.StartC);
            subBlock.Metadata.AcquisitionTime = this.omeMetadataParser.GetAcquiredDate(subBlock.Bounds.StartT, subBlock.Bounds.StartZ, subBlock.Bounds.StartC);
        }

        // Marks signed 32-bit OME data so InitializeSubBlockDataCore converts the integers it
        // reads to float.
        if (pixels.Type == PixelType.int32)
        {
            subBlock.Metadata.Tags["IsGray32"] = "True";
        }

        // Added after all metadata is set, so the document never holds a half-initialized
        // sub-block.
        imageDocument.SubBlocks.Add(subBlock);
    }

    private void SetChannelMetadata(ImageDocument imageDocument)
    {
        var channels = imageDocument.Metadata.Information.Image.Dimensions.Channels;

        foreach (DimensionChannelMetadata ch in channels)
        {
            // Channel ids are expected as "Channel:" plus an index. For example, "Channel:2" gives
            // "2", which is matched against the TheC plane attribute and parsed as the channel
            // index.
            string channelId = ch.Id.Substring("Channel:".Length);

            var planes = this.omeMetadataParser.GetPlanes();
            // Reads the exposure time, in seconds, of the first plane whose TheC matches; no such
            // plane or attribute yields "0". A value that is not an invariant-culture number makes
            // decimal.Parse throw FormatException.
            string expTime = planes.FirstOrDefault(p => p.Attribute("TheC")?.Value == channelId)?.Attribute("ExposureTime")?.Value ?? "0";
            decimal expTinSeconds = decimal.Parse(expTime, NumberStyles.Float, CultureInfo.InvariantCulture);
            decimal expTinNano = expTinSeconds * 1000000000;
            // Seconds become nanoseconds; for example, "0.025" gives 25000000. Zero or a negative
            // value clears ExposureTimeString to null.
            ch.ExposureTimeString = expTinNano > 0 ? expTinNano.ToString(CultureInfo.InvariantCulture) : null;

            OmeChannel omech = this.omeMetadataParser.GetChannel(int.Parse(channelId));
            // Overwrites the channel name from the OME channel; SetDisplaySettings may later set a
            // different display name from Fluor.
            ch.Name = omech.Name;
        }
    }

    private void SetDimensionsMetadata(ImageDocument imageDocument)
    {
        // Fills T and Z positions, then per-channel exposure and names, then plate scenes, all
        // from the parsed OME-XML, and assumes the channel list was sized in OpenCore.
        this.SetTPositions(imageDocument);
        this.SetZPositions(imageDocument);

        this.SetChannelMetadata(imageDocument);

        this.SetScenes(imageDocument);
    }

    private void SetDisplaySettings(ImageDocument imageDocument, OmePixelsEx pixels)
    {
        for (int c = 0; c < imageDocument.Bounds.SizeC; c++)
        {
            OmeChannel omech = this.omeMetadataParser.GetChannel(c);
            if (omech != null)
            {
                // GetIsRgb may return null. Null sets neither color mode; false gives Color mode,
                // plus the OME color if one exists; true gives None. For example, a gray channel
                // with a color attribute ends up in Color mode with that color.
                bool? isRgb = pixels.GetIsRgb(c);
                if (!isRgb.GetValueOrDefault(true))
                {
                    imageDocument.Metadata.DisplaySetting.Channels[c].ColorMode = ChannelColorModes.Color;

                    Color? chColor = omech.GetChannelColor();
                    if (chColor.HasValue)
                    {
                        imageDocument.Metadata.DisplaySetting.Channels[c].Color = chColor.Value;
                    }
                }

                if (isRgb.GetValueOrDefault(false))
                {
                    imageDocument.Metadata.DisplaySetting.Channels[c].ColorMode = ChannelColorModes.None;
                }

                // The OME channel name becomes the display name only when it is non-empty.
                if (!string.IsNullOrEmpty(omech.Name))
                {
                    imageDocument.Metadata.DisplaySetting.Channels[c].Name = omech.Name;
                }
            }
        }

        // A second pass gives every channel with a Fluor value (filled by SetPixelMetadata) that
        // value as both dye name and display name, overriding the channel name above. The count
        // check skips channels beyond the metadata list.
        if (imageDocument.Metadata.Information.HasImage &&
            imageDocument.Metadata.Information.Image.HasDimensions &&
            imageDocument.Metadata.Information.Image.Dimensions.HasChannels)
        {
            for (int c = 0; c < imageDocument.Bounds.SizeC; c++)
            {
                if (c < imageDocument.Metadata.Information.Image.Dimensions.Channels.Count)
                {
                    DimensionChannelMetadata ch = imageDocument.Metadata.Information.Image.Dimensions.Channels[c];
                    if (!string.IsNullOrEmpty(ch.Fluor))
                    {
                        imageDocument.Metadata.DisplaySetting.Channels[c].DyeName = ch.Fluor;
                        imageDocument.Metadata.DisplaySetting.Channels[c].Name = ch.Fluor;
                    }
                }
            }
        }
    }

    private void SetDocumentMetadata(ImageDocument imageDocument, OmePixelsEx pixels)
    {
        string description = this.omeMetadataParser.GetDescription();

        if (description != null)
        {
            // A null description leaves any existing document description unchanged.
            imageDocument.Metadata.Information.Document.Description = description;
        }

        // The image acquisition date also becomes the start time of the T dimension.
        DateTime? acquDate = this.omeMetadataParser.ImageAcquiredDate;
        if (acquDate.HasValue)
        {
            imageDocument.Metadata.Information.Image.AcquisitionDateAndTime = acquDate.Value;
            imageDocument.Metadata.Information.Image.Dimensions.T.StartTime = acquDate.Value;
        }

        // The order matters: SetPixelMetadata fills the channel fields that later steps read,
        // SetInstrumentMetadata sets microscope, objective and detectors, and
        // SetDimensionsMetadata adds positions, exposure, names and scenes.
        this.SetPixelMetadata(imageDocument, pixels);
        this.SetInstrumentMetadata(imageDocument);

        this.SetDimensionsMetadata(imageDocument);
    }

    private void SetInstrumentMetadata(ImageDocument imageDocument)
    {
        // Microscope
        string instrId = this.omeMetadataParser.GetInstrumentRef();
        // Microscope fields are looked up by the image's instrument reference. Nothing is written
        // unless at least one field is non-empty.
        if (string.IsNullOrEmpty(instrId) == false)
        {
            // zenlelio MicroscopeModel
            string modelStr = this.omeMetadataParser.GetFromInstrumentsMicroscope(instrId, "Model");

            // zenlelio MicroscopeManufacturer
            string manufacturerStr = this.omeMetadataParser.GetFromInstrumentsMicroscope(instrId, "Manufacturer");

            // zenlelio MicroscopeLotNumber
            string lotNrStr = this.omeMetadataParser.GetFromInstrumentsMicroscope(instrId, "LotNumber");

            // zenlelio MicroscopeSerial_No
            string serialNrStr = this.omeMetadataParser.GetFromInstrumentsMicroscope(instrId, "SerialNumber");

            // zenlelio MicroscopeType
            string typeStr = this.omeMetadataParser.GetFromInstrumentsMicroscope(instrId, "Type");

            if (string.IsNullOrEmpty(modelStr) == false ||
                string.IsNullOrEmpty(manufacturerStr) == false ||
                string.IsNullOrEmpty(lotNrStr) == false ||
                string.IsNullOrEmpty(serialNrStr) == false ||
                string.IsNullOrEmpty(typeStr) == false)
            {
                // A single microscope entry with the fixed id "Microscope:0" is opened and
                // referenced from the image.
                var microscope = imageDocument.Metadata.Information.Instrument.Microscopes.Open("Microscope:0");

                if (string.IsNullOrEmpty(modelStr) == false)
                {
                    microscope.Manufacturer.Model = modelStr;
                }

                if (string.IsNullOrEmpty(manufacturerStr) == false)
                {
                    microscope.Manufacturer.Manufacturer = manufacturerStr;
                }

                if (string.IsNullOrEmpty(lotNrStr) == false)
                {
                    microscope.Manufacturer.LotNumber = lotNrStr;
                }

                if (string.IsNullOrEmpty(serialNrStr) == false)
                {
                    microscope.Manufacturer.SerialNumber = serialNrStr;
                }

                if (string.IsNullOrEmpty(typeStr) == false)
                {
                    // Type is stored only if it is one of five exact, case-sensitive names; other
                    // values are dropped, and the other microscope fields are still kept.
                    if (string.CompareOrdinal(typeStr, "Upright") == 0 ||
                        string.CompareOrdinal(typeStr, "Inverted") == 0 ||
                        string.CompareOrdinal(typeStr, "Dissection") == 0 ||
                        string.CompareOrdinal(typeStr, "Electrophysiology") == 0 ||
                        string.CompareOrdinal(typeStr, "Other") == 0)
                    {
                        microscope.Type = typeStr;
                    }
                }

                imageDocument.Metadata.Information.Image.MicroscopeRef.Id = "Microscope:0";
            }
        }

        // Objective
        string mediumStr = this.omeMetadataParser.GetObjectiveSettingsAttribute("Medium"); // zenlelio ObjectiveSettingsMedium
        // Objective settings attributes are read whether or not an instrument reference exists.
        if (string.IsNullOrEmpty(mediumStr) == false && IsValidMedium(mediumStr))
        {
            imageDocument.Metadata.Information.Image.ObjectiveSettings.Medium = mediumStr;
        }

        string refractiveIndexStr = this.omeMetadataParser.GetObjectiveSettingsAttribute("RefractiveIndex"); // zenlelio ObjectiveSettingsRefractiveIndex
        // Parsing uses AllowDecimalPoint only. "1.518" is accepted, while a sign, an exponent,
        // whitespace or a thousands separator makes TryParse fail and the value is skipped.
        if (string.IsNullOrEmpty(refractiveIndexStr) == false &&
            double.TryParse(refractiveIndexStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double refractiveIndex) &&
            !double.IsNaN(refractiveIndex) && !double.IsInfinity(refractiveIndex))
        {
            imageDocument.Metadata.Information.Image.ObjectiveSettings.RefractiveIndex = refractiveIndex;
        }

        string corrCollarStr = this.omeMetadataParser.GetObjectiveSettingsAttribute("CorrectionCollar"); // zenlelio ObjectiveSettingsCorrectionCollar
        if (string.IsNullOrEmpty(corrCollarStr) == false &&
            double.TryParse(corrCollarStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double corrCollar) &&
            !double.IsNaN(corrCollar) && !double.IsInfinity(corrCollar))
        {
            imageDocument.Metadata.Information.Image.ObjectiveSettings.CorrectionCollar = corrCollar;
        }

        string objSettingsIdStr = this.omeMetadataParser.GetObjectiveSettingsAttribute("ID"); // zenlelio ObjectiveSettingsId
        // Objective details are looked up by the instrument id and the ObjectiveSettings ID.
        if (!string.IsNullOrEmpty(objSettingsIdStr))
        {
            string objSettingsModelStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "Model"); // zenlelio ObjectiveModel
            string objSettingsManStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "Manufacturer"); // zenlelio ObjectiveManufacturer
            string objSettingsLotStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "LotNumber"); // zenlelio ObjectiveLotNumber
            string objSettingsSerStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "SerialNumber"); // zenlelio ObjectiveSerialNumber
            string objCorrStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "Correction"); // zenlelio ObjectiveCorrection
            string objImmStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "Immersion"); // zenlelio ObjectiveImmersion
            string objNomMagStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "NominalMagnification"); // zenlelio ObjectiveNominalMagnification
            string objWorkdistStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "WorkingDistance"); // zenlelio ObjectiveWorkingDistance
            string objLensNAStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "LensNA"); // zenlelio ObjectiveLensNA
            string objMagStr = this.omeMetadataParser.GetFromInstrumentsObjective(instrId, objSettingsIdStr, "CalibratedMagnification"); // zenlelio ObjectiveCalibratedMagnification
            if (!string.IsNullOrEmpty(objSettingsModelStr) ||
                !string.IsNullOrEmpty(objSettingsManStr) ||
                !string.IsNullOrEmpty(objSettingsLotStr) ||
                !string.IsNullOrEmpty(objSettingsSerStr) ||
                !string.IsNullOrEmpty(objCorrStr) ||
                !string.IsNullOrEmpty(objImmStr) ||
                !string.IsNullOrEmpty(objNomMagStr) ||
                !string.IsNullOrEmpty(objWorkdistStr) ||
                !string.IsNullOrEmpty(objLensNAStr) ||
                !string.IsNullOrEmpty(objMagStr))
            {
                // If any objective detail is non-empty, one objective with the fixed id
                // "Objective:0" is opened, and the objective settings reference it.
                var objective = imageDocument.Metadata.Information.Instrument.Objectives.Open("Objective:0");

                if (!string.IsNullOrEmpty(objSettingsModelStr))
                {
                    objective.Manufacturer.Model = objSettingsModelStr;
                }

                if (!string.IsNullOrEmpty(objSettingsManStr))
                {
                    objective.Manufacturer.Manufacturer = objSettingsManStr;
                }

                if (!string.IsNullOrEmpty(objSettingsLotStr))
                {
                    objective.Manufacturer.LotNumber = objSettingsLotStr;
                }

                if (!string.IsNullOrEmpty(objSettingsSerStr))
                {
                    objective.Manufacturer.SerialNumber = objSettingsSerStr;
                }

                if (!string.IsNullOrEmpty(objCorrStr))
                {
                    // Correction and immersion keep only exact matches from the validator lists.
                    if (IsValidCorrection(objCorrStr))
                    {
                        objective.Correction = objCorrStr;
                    }
                }

                if (!string.IsNullOrEmpty(objImmStr))
                {
                    if (IsValidImmersion(objImmStr))
                    {
                        objective.Immersion = objImmStr;
                    }
                }

                if (!string.IsNullOrEmpty(objNomMagStr))
                {
                    // Same parsing rule as the objective settings, and the magnification must also
                    // not be negative.
                    if (double.TryParse(objNomMagStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double nomMag) &&
                        !double.IsNaN(nomMag) && !double.IsInfinity(nomMag) && nomMag >= 0)
                    {
                        objective.NominalMagnification = nomMag;
                    }
                }

                if (!string.IsNullOrEmpty(objWorkdistStr))
                {
                    if (double.TryParse(objWorkdistStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double workDistance) &&
                        !double.IsNaN(workDistance) && !double.IsInfinity(workDistance))
                    {
                        objective.WorkingDistance = workDistance;
                    }
                }

                if (!string.IsNullOrEmpty(objLensNAStr))
                {
                    if (double.TryParse(objLensNAStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double lensNA) &&
                        !double.IsNaN(lensNA) && !double.IsInfinity(lensNA))
                    {
                        objective.LensNA = lensNA;
                    }
                }

                if (!string.IsNullOrEmpty(objMagStr))
                {
                    if (double.TryParse(objMagStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double lensNA) &&
                        !double.IsNaN(lensNA) && !double.IsInfinity(lensNA))
                    {
                        objective.CalibratedMagnification = lensNA;
                    }
                }

                imageDocument.Metadata.Information.Image.ObjectiveSettings.ObjectiveRef.Id = "Objective:0";
            }
        }

        // Detector
        var detList = this.omeMetadataParser.EnumerateInstrumentDetectorIds(instrId);
        // Each detector id of the instrument may produce a detector entry keyed by that id. A type
        // is stored only when it is one of the valid detector names.
        foreach (var detId in detList)
        {
            string detModelStr = this.omeMetadataParser.GetFromInstrumentsDetector(instrId, detId, "Model"); // zenlelio DetectorModel
            string detManuStr = this.omeMetadataParser.GetFromInstrumentsDetector(instrId, detId, "Manufacturer"); // zenlelio DetectorManufacturer
            string detLotStr = this.omeMetadataParser.GetFromInstrumentsDetector(instrId, detId, "LotNumber"); // zenlelio DetectorLotNumber
            string detSerStr = this.omeMetadataParser.GetFromInstrumentsDetector(instrId, detId, "SerialNumber"); // zenlelio DetectorSerialNumber
            string typeStr = this.omeMetadataParser.GetFromInstrumentsDetector(instrId, detId, "Type");

            if (!string.IsNullOrEmpty(detModelStr) ||
                !string.IsNullOrEmpty(detManuStr) ||
                !string.IsNullOrEmpty(detLotStr) ||
                !string.IsNullOrEmpty(detSerStr) ||
                !IsValidDetectorType(typeStr))
            {
                var detector = imageDocument.Metadata.Information.Instrument.Detectors.Open(detId);

                if (!string.IsNullOrEmpty(detModelStr))
                {
                    detector.Manufacturer.Model = detModelStr;
                }

                if (!string.IsNullOrEmpty(detManuStr))
                {
                    detector.Manufacturer.Manufacturer = detManuStr;
                }

                if (!string.IsNullOrEmpty(detLotStr))
                {
                    detector.Manufacturer.LotNumber = detLotStr;
                }

                if (!string.IsNullOrEmpty(detSerStr))
                {
                    detector.Manufacturer.SerialNumber = detSerStr;
                }

                if (IsValidDetectorType(typeStr))
                {
                    detector.Type = typeStr;
                }
            }
        }
    }

    private void SetPixelMetadata(ImageDocument imageDocument, OmePixelsEx pixels)
    {
        // Collects pixel types only for channels where one is known, so the overall type below
        // reflects those channels alone.
        List<Zenlelio.Micro.Imaging.PixelType> channelPixelTypes = new List<Zenlelio.Micro.Imaging.PixelType>(imageDocument.Bounds.SizeC);

        for (int i = 0; i < imageDocument.Bounds.SizeC; i++)
        {
            // Channels[i] relies on the list having been sized to SizeC in OpenCore.
            DimensionChannelMetadata ch = imageDocument.Metadata.Information.Image.Dimensions.Channels[i];

            Zenlelio.Micro.Imaging.PixelType? pixelType = pixels.GetPixelType(i);
            if (pixelType.HasValue)
            {
                ch.PixelType = pixelType.Value;
                ch.ComponentBitCount = PixelHelper.GetComponentBitCount(pixelType.Value);
                channelPixelTypes.Add(pixelType.Value);
            }

            // OME channel details are copied field by field, and each one only when present, so
            // absent values keep their document defaults.
            OmeChannel omech = this.omeMetadataParser.GetChannel(i);
            if (omech != null)
            {
                if (omech.ExcitationWavelength != null)
                {
                    ch.ExcitationWavelength = omech.ExcitationWavelength.Value;
                }

                if (omech.EmissionWavelength != null)
                {
                    ch.EmissionWavelength = omech.EmissionWavelength.Value;
                }

                if (!string.IsNullOrEmpty(omech.Fluor))
                {
                    ch.Fluor = omech.Fluor;
                }

                if (omech.PinholeSize != null)
                {
                    ch.PinholeSize = omech.PinholeSize.Value;
                }

                Color? color = omech.GetChannelColor();
                if (color.HasValue)
                {
                    ch.Color = color.Value;
                }

                if (omech.AcquisitionMode != null)
                {
                    // AcquisitionMode is mapped by name between the OME enum and the document
                    // enum. Enum.Parse throws ArgumentException if the name does not exist in the
                    // document enum.
                    string acqMode = Enum.GetName(typeof(OmeChannelAcquisitionMode), (OmeChannelAcquisitionMode)omech.AcquisitionMode);
                    ch.AcquisitionMode = (DimensionChannelMetadata.AcquisitionModes)Enum.Parse(typeof(DimensionChannelMetadata.AcquisitionModes), acqMode);
                }

                if (omech.ContrastMethod != null)
                {
                    ch.ContrastMethod = Enum.GetName(typeof(OmeChannelContrastMethod), omech.ContrastMethod);
                }

                if (omech.IlluminationType != null)
                {
                    ch.IlluminationType = Enum.GetName(typeof(OmeChannelIlluminationType), omech.IlluminationType);
                }

                if (omech.AcquisitionMode != null)
                {
                    // Multi-photon replaces the mode mapped above: laser scanning when a pinhole
                    // size exists, wide field without one. The contrast method becomes
                    // multi-photon fluorescence, replacing the value set just before.
                    if (omech.AcquisitionMode == OmeChannelAcquisitionMode.MultiPhotonMicroscopy)
                    {
                        ch.AcquisitionMode = omech.PinholeSize != null ? DimensionChannelMetadata.AcquisitionModes.LaserScanningMicroscopy : DimensionChannelMetadata.AcquisitionModes.WideFieldMicroscopy;
                        ch.ContrastMethod = "MultiPhotonFluorescence";
                    }
                }

                if (omech.DetectorSettings is not null)
                {
                    // Each detector setting is copied only when its Specified flag is set, and the
                    // detector reference uses the OME settings ID.
                    var dsm = new ChannelDetectorSettingsMetadata();

                    if (!string.IsNullOrEmpty(omech.DetectorSettings.ID))
                    {
                        var or = new ObjectReference { Id = omech.DetectorSettings.ID };
                        dsm.DetectorRef = or;
                    }

                    if (omech.DetectorSettings.OffsetSpecified)
                    {
                        dsm.Offset = omech.DetectorSettings.Offset;
                    }

                    if (omech.DetectorSettings.VoltageSpecified)
                    {
                        dsm.Voltage = omech.DetectorSettings.Voltage;
                    }

                    if (omech.DetectorSettings.ReadOutRateSpecified)
                    {
                        dsm.ReadOutRate = omech.DetectorSettings.ReadOutRate;
                    }

                    if (omech.DetectorSettings.GainSpecified)
                    {
                        dsm.Gain = omech.DetectorSettings.Gain;
                    }

                    if (omech.DetectorSettings.BinningSpecified)
                    {
                        // Binning enum values become display strings; unlisted values leave
                        // BinningString unset.
                        switch (omech.DetectorSettings.Binning)
                        {
                            case OMEDetectorSettingsBinning.Item1x1:
                                dsm.BinningString = "1x1";
                                break;
                            case OMEDetectorSettingsBinning.Item2x2:
                                dsm.BinningString = "2x2";
                                break;
                            case OMEDetectorSettingsBinning.Item4x4:
                                dsm.BinningString = "4x4";
                                break;
                            case OMEDetectorSettingsBinning.Item8x8:
                                dsm.BinningString = "8x8";
                                break;
                            case OMEDetectorSettingsBinning.Other:
                                dsm.BinningString = "Other";
                                break;
                        }
                    }

                    ch.DetectorSettings = dsm;
                }
            }
        }

        // Set overall image data information.
        if (channelPixelTypes.Count > 0)
        {
            // The overall image pixel type is the largest channel type in FindLargestPixelType's
            // order; for example, Gray16 and Bgr24 channels give Bgr24. The bit count follows from
            // that type, and nothing is written when no channel type was known.
            imageDocument.Metadata.Information.Image.PixelType = FindLargestPixelType(channelPixelTypes);
            imageDocument.Metadata.Information.Image.ComponentBitCount = PixelHelper.GetComponentBitCount(imageDocument.Metadata.Information.Image.PixelType);
        }
    }

    private void SetScenes(ImageDocument imageDocument)
    {
        // A missing plate, or a plate without wells, adds no scenes.
        var plate = this.omeMetadataParser.GetPlate();
        if (plate?.Well != null)
        {
            foreach (var well in plate.Well)
            {
                if (well.WellSample != null)
                {
                    foreach (var wellSample in well.WellSample)
                    {
                        // Every well sample of every well becomes one scene, named after its well
                        // ID and centered at the sample's stage position; wells without samples
                        // add nothing.
                        DimensionSceneMetadata scene = new DimensionSceneMetadata();
                        scene.Index = wellSample.Index;
                        scene.ArrayName = well.ID;
                        scene.Shape = new SampleHolderShapeMetadata();
                        scene.Shape.Name = well.ID;
                        scene.Shape.CenterPosition = new System.Windows.Point((double)wellSample.PositionX, (double)wellSample.PositionY);
                        imageDocument.Metadata.Information.Image.Dimensions.S.Scenes.Add(scene);
                    }
                }
            }
        }
    }

    private void SetTPositions(ImageDocument imageDocument)
    {
        // Existing T positions are cleared, then replaced by the list from GetTheTDifference.
        List<double> tPositions = this.omeMetadataParser.GetTheTDifference();
        imageDocument.Metadata.Information.Image.Dimensions.T.Positions.Clear();
        imageDocument.Metadata.Information.Image.Dimensions.T.Positions.List.SetValues(tPositions);
    }

    private void SetZPositions(ImageDocument imageDocument)
    {
        // Z-Metadata is not part of Zenlelio OME-Tiff metadata. But StartPosition must be set, because Zen delivers double.NaN.
        imageDocument.Metadata.Information.Image.Dimensions.Z.StartPosition = double.NaN;

        // Z positions are cleared and replaced the same way, from GetTheZDifferences.
        List<double> zPositions = this.omeMetadataParser.GetTheZDifferences();
        imageDocument.Metadata.Information.Image.Dimensions.Z.Positions.Clear();
        imageDocument.Metadata.Information.Image.Dimensions.Z.Positions.List.SetValues(zPositions);
    }

    #region helper classes

    /// <summary>
    /// Data container for InitializeSubBlockData.
    /// </summary>
    private class InitializeSubBlockInfo
    {
        /// <summary>
        /// Set once by AddSubBlock and read back in InitializeSubBlockDataCore through
        /// codecParameters.
        /// </summary>
        private readonly int tiffDirectoryNo;

        public InitializeSubBlockInfo(int tiffDirNo)
        {
            this.tiffDirectoryNo = tiffDirNo;
        }

        /// <summary>
        /// Gets the directory number in the TIFF file.
        /// </summary>
        public int TiffDirectoryNumber => this.tiffDirectoryNo;
    }

    #endregion
}
