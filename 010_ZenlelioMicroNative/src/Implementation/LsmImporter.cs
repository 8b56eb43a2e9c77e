/*
 * Wraps one native LSM importer handle and forwards each query to NativeInterop.Instance, passing
 * the raw handle from DangerousGetHandle. The object owns the handle it is given and releases it
 * in Dispose. Most methods return the native result directly. GetThumbnail wraps the returned
 * pixels in a WPF BitmapSource. Tile information is produced lazily by an iterator that asks the
 * native side index by index.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;
using static Zenlelio.Micro.Native.Implementation.Interop.NativeInterop;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <summary>
    ///     Implements the <see cref="ILSMImporter"/> interface.
    /// </summary>
    internal class LsmImporter : ILSMImporter
    {
        /// <summary>
        ///     Internal handle used to provide access to the LSM-importer functionality in the unmanaged DLLs.
        /// </summary>
        private readonly SafeHandleLsmImporter lsmImporter;

        /// <summary>
        /// The handle passed in becomes owned by this object and is released when Dispose is
        /// called.
        /// </summary>
        public LsmImporter(SafeHandleLsmImporter lsmImporter)
        {
            this.lsmImporter = lsmImporter;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            lsmImporter.Dispose();
        }

        /// <inheritdoc />
        public ExtentAndDimensionBounds GetBounds()
        {
            return Instance.LsmImporterGetBounds(lsmImporter.DangerousGetHandle());
        }

        /// <inheritdoc />
        public PixelType GetPixelType(int channelNo)
        {
            // The native call returns pixel type and valid bits together; only the pixel type is
            // kept here, and GetValidBitsPerPixel repeats the same call to read the other half.
            var ptAndValidBits = Instance.LsmImporterGetPixelTypeAndValidBitsPerPixel(lsmImporter.DangerousGetHandle(), channelNo);
            return ptAndValidBits.PixelType;
        }

        /// <inheritdoc />
        public IList<LSMSceneInfo> GetSceneInfo()
        {
            return Instance.LsmImportGetSceneInformation(lsmImporter.DangerousGetHandle());
        }

        /// <inheritdoc />
        public BitmapSource GetThumbnail(string fileName)
        {
            LsmImportThumbnailBitmapInfo thumbInfo = Instance.LsmImportGetThumbnail(lsmImporter.DangerousGetHandle(), fileName);
            // The thumbnail is read as Bgr24 at 96 DPI with no palette, using the width, height,
            // stride and pixel data that the native call reported.
            BitmapSource bitmapSource =
                BitmapSource.Create(thumbInfo.Width, thumbInfo.Height, 96,
                    96, System.Windows.Media.PixelFormats.Bgr24, null, thumbInfo.Bitmap, thumbInfo.Stride);
            return bitmapSource;
        }

        /// <inheritdoc />
        public IEnumerable<LSMTileInfo> GetTileInfo()
        {
            // Only multi-tile images get an enumerator; for any other image the result is null
            // rather than an empty sequence, so callers must check for null.
            if (IsTiledImage())
            {
                // The generator is lazy: no tile is fetched from native code until the caller
                // starts enumerating.
                return GetTileInfo_Generator();
            }

            return null;
        }

        /// <inheritdoc />
        public int GetValidBitsPerPixel(int channelNo)
        {
            var ptAndValidBits = Instance.LsmImporterGetPixelTypeAndValidBitsPerPixel(lsmImporter.DangerousGetHandle(), channelNo);
            return ptAndValidBits.ValidBitsPerPixel;
        }

        /// <inheritdoc />
        public bool IsTiledImage()
        {
            // The whole basic-information block is fetched from native code, but only its
            // IsMultiTile flag is used.
            return Instance.LsmImporterGetBasicInformation(lsmImporter.DangerousGetHandle()).IsMultiTile;
        }

        /// <inheritdoc />
        public LSMScalingInfo GetScaling()
        {
            return Instance.LsmImportGetScalingInfo(lsmImporter.DangerousGetHandle());
        }

        /// <inheritdoc />
        public LSMSubBlockMetadataInfo GetSubBlockMetadataInfo(int? z, int? t)
        {
            // Null z or t values are passed through unchanged to the native call.
            return Instance.LsmImportGetSubBlockMetadataInfo(lsmImporter.DangerousGetHandle(), z, t);
        }

        /// <inheritdoc />
        public void ReadImage(LSMReadImageInfo info)
        {
            Instance.LsmImportReadImage(lsmImporter.DangerousGetHandle(), in info);
        }

        /// <inheritdoc />
        public string GetDisplaySettingsJson()
        {
            return Instance.LSMImportGetDisplaySettingsJson(lsmImporter.DangerousGetHandle());
        }

        /// <inheritdoc />
        public string GetDocumentMetadataJson()
        {
            return Instance.LSMImportGetDocumentMetadataJson(lsmImporter.DangerousGetHandle());
        }

        /// <summary>
        ///     Enumerates tiles.
        /// </summary>
        /// <returns>A collection of <see cref="LSMTileInfo"/> objects.</returns>
        private IEnumerable<LSMTileInfo> GetTileInfo_Generator()
        {
            // The index starts at 0 and rises until TryGetTileInfo returns false; for example,
            // with three tiles the native call succeeds for 0, 1 and 2, fails for 3, and the
            // enumeration ends. Each step makes one native call.
            for (int i = 0;
                Instance.LsmImportTryGetTileInfo(lsmImporter.DangerousGetHandle(), i, out LSMTileInfo tileInfo);
                ++i)
            {
                yield return tileInfo;
            }
        }
    }
}
