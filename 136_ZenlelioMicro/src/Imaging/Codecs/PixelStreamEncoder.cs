/*
 * Encodes an ImageSubBlock into a stream for a given ZisRawCompression, producing the formats
 * PixelStreamDecoder reads. Zstd0 and Zstd1 share one routine that gets a zstd compressor from the
 * class factory service on every call and compresses the subblock memory, leaving reserved bytes
 * at the start. Zstd1 fills those three bytes with a header and asks for high/low byte unpacking
 * for Gray16 and Bgr48. JPEG and JPEG XR build a BitmapSource and save it through WPF encoders
 * into a MemoryStream, on a scheduler when one is given. Each successful path returns a stream
 * positioned at 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Native.Interfaces;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// provides functionality to encode a subblock to a stream
    /// </summary>
    internal static class PixelStreamEncoder
    {
        #region Public methods

        /// <summary>
        /// the fixed compression level used for zstd encoding.
        /// </summary>
        private const int FixedZStdCompressionLevel = 1;

        /// <summary>
        /// Queries the service and creates a new zstd factory on every read. GetEncodedStreamZstd1
        /// and the common routine each read it, so one Zstd1 encode can create the factory twice.
        /// False when no service is registered.
        /// </summary>
        private static bool PreventUnmanagedHeapAllocationsForZstd
        {
            get { return ApplicationServiceProvider.Instance.TryGetService<IClassFactoryService>()?.CreateZstdFactory().IsContextCacheEnabled ?? false; }
        }

        /// <summary>
        /// Only JPEG XR has a precondition here: the subblock must be convertible to a
        /// BitmapSource. Every other value returns true without checks.
        /// </summary>
        public static bool CanEncodeSubBlock(ImageSubBlock subBlock, ZisRawCompression compression)
        {
            switch (compression)
            {
                case ZisRawCompression.JpegXrFile:
                    return subBlock.CanGetAsBitmapSource();
                default:
                    return true;
            }
        }
        /// <summary>
        /// Any value other than Zstd0, Zstd1, JpegXrFile and JpgFile reaches the WIC path, which
        /// throws NotImplementedException.
        /// </summary>
        public static Stream GetEncodedStream(ImageSubBlock subBlock, ZisRawCompression compression, int quality, BackgroundDispatcherTaskScheduler? scheduler)
        {
            switch (compression)
            {
                case ZisRawCompression.Zstd0:
                    return GetEncodedStreamZstd0(subBlock);
                case ZisRawCompression.Zstd1:
                    return GetEncodedStreamZstd1(subBlock);
                default:
                    return GetEncodedStreamWic(subBlock, compression, quality, scheduler);
            }

        }

        #endregion Public methods
        /// <summary>
        /// Encode the image into the ZisRaw file format. The encoding is done with WIC (Windows Image Component libs).
        /// </summary>
        /// <param name="subBlock">The image.</param>
        /// <param name="compression">The compression.</param>
        /// <param name="quality">The quality.</param>
        /// <param name="scheduler">The optional scheduler.</param>
        /// <returns>The new stream.</returns>
        private static Stream GetEncodedStreamWic(ImageSubBlock subBlock, ZisRawCompression compression, int quality, BackgroundDispatcherTaskScheduler? scheduler)
        {
            // The delegates write into this stream, and it is returned to the caller once they
            // finish.
            var stream = new MemoryStream();
            Func<BitmapSource?> bitmapBuilder;
            Action taskAction;

            switch (compression)
            {
                case ZisRawCompression.JpegXrFile:
                {
                    // The builder is obtained on the calling thread but invoked inside the
                    // delegate, which may run on the scheduler's thread.
                    bitmapBuilder = subBlock.GetAsBitmapSourceBuilder();
                    taskAction = () => {
                                            // make sure quality is in range and scale 0.01 ~ 1.0
                                            var encoder = new WmpBitmapEncoder();
                                            // Quality is clamped to 1..100 and mapped to
                                            // 0.01..1.0, and only 100 turns on lossless. Examples:
                                            // 85 gives 0.85 lossy; 0 becomes 1, giving 0.01; 150
                                            // becomes 100, giving 1.0 lossless.
                                            quality = Math.Max(1, quality);
                                            quality = Math.Min(100, quality);
                                            encoder.ImageQualityLevel = quality / 100.0f;
                                            encoder.Lossless = quality > 99;

                                            encoder.Frames.Add(BitmapFrame.Create(bitmapBuilder()));
                                            encoder.Save(stream);

                                            // Rewinds so the caller reads from the first encoded
                                            // byte.
                                            stream.Seek(0, SeekOrigin.Begin);
                                       };
                    break;
                }
                case ZisRawCompression.JpgFile:
                {
                    // jpg does not support grayscale 16 bit and gray-/rgb-alpha
                    bitmapBuilder = subBlock.GetBitmapSourceBuilder(subBlock.Bounds, null, subBlock.Scale, false, false);

                    taskAction = () => {
                                            // a quality of 100 keeps the encoder's default
                                            var encoder = new JpegBitmapEncoder();
                                            // Unlike the JPEG XR branch, quality is not clamped
                                            // before the byte cast.
                                            if (quality != 100)
                                            {
                                                encoder.QualityLevel = (byte)quality;
                                            }

                                            // use target image
                                           encoder.Frames.Add(BitmapFrame.Create(bitmapBuilder()));
                                            encoder.Save(stream);
                                            stream.Seek(0, SeekOrigin.Begin);
                                       };
                    break;
                }
                default:
                {
                    throw new NotImplementedException($"{compression} not yet implemented");
                }
            }
            // use backgorund codec where available
            if (scheduler is not null)
            {
                // Blocks until encoding finishes, so the returned stream is complete. With no
                // scheduler the delegate runs inline; there is no fallback to a default scheduler.
                scheduler.Start(taskAction).Wait();
            }
            else
            {
                taskAction();
            }

            return stream;
        }

        /// <summary>
        /// Encode the image with zstd without a header.
        /// </summary>
        private static Stream GetEncodedStreamZstd0(ImageSubBlock subBlock)
        {
            var requestedcompressionParameters = new Dictionary<string, object>();
            // Zstd0 passes only the fixed level, reserves no header bytes and never adds
            // PreventUnmanagedHeapUsage. The common routine still picks its branch from the same
            // property.
            requestedcompressionParameters.Add("CompressionLevelExplicit", PixelStreamEncoder.FixedZStdCompressionLevel);
            return GetEncodedStreamZstdCommon(subBlock, requestedcompressionParameters, 0);
        }


        /// <summary>
        /// Encode the image with zstd preceded by a three byte header.
        /// </summary>
        private static Stream GetEncodedStreamZstd1(ImageSubBlock subBlock)
        {
            var requestedcompressionParameters = new Dictionary<string, object>();
            requestedcompressionParameters.Add("CompressionLevelExplicit", PixelStreamEncoder.FixedZStdCompressionLevel);
            // Unpacking is requested only for Gray16 and Bgr48; the decoder reverses it when the
            // header's repack bit is set.
            bool doHiLoBytePacking = subBlock.PixelType == PixelType.Gray16 || subBlock.PixelType == PixelType.Bgr48;
            if (doHiLoBytePacking)
            {
                requestedcompressionParameters.Add("PreprocessingMode", "HighLowByteUnpacking");
            }
            if (PixelStreamEncoder.PreventUnmanagedHeapAllocationsForZstd)
            {
                requestedcompressionParameters.Add("PreventUnmanagedHeapUsage", true);
            }
            // Header bytes 03 01 followed by 01 or 00 match the form TryParserZstd1Header accepts,
            // with the last byte's low bit as the repack flag. The delegate runs after
            // compression, on the three bytes reserved at the start of the output.
            return GetEncodedStreamZstdCommon(subBlock, requestedcompressionParameters, 3, delegate(byte[] data) { data[0] = 0x3; data[1] = 0x1; if (doHiLoBytePacking) { data[2] = 0x1; } else { data[2] = 0x0;}});
        }

        private static Stream GetEncodedStreamZstdCommon(ImageSubBlock subBlock, Dictionary<string, object> compressorOptions, int reserveBytesAtStart, Action<byte[]>? modifyData = null)
        {
            IClassFactoryService? classCreationService = ApplicationServiceProvider.Instance.TryGetService<IClassFactoryService>();
            IZstdFactory? factoryInterface = classCreationService?.CreateZstdFactory();
            IZstdCompressBasic? compressor = factoryInterface?.GetCompressBasic();
             // The memory operation below takes int sizes, so stored data above Int32.MaxValue
             // bytes is rejected before any memory is touched.
             long dataOriginalSizeInBytes = subBlock.GetStoredSizeInBytes();
            if (dataOriginalSizeInBytes > Int32.MaxValue)
            {
                throw new ArgumentException("The subblock is too large for compression");
            }

            int dataOriginalSizeInBytesAsInt = (int)dataOriginalSizeInBytes;
            // By default the compressor returns an array holding just the output. The heap-free
            // branch returns a buffer plus a used length, and its stream is limited to that
            // length.
            if (PixelStreamEncoder.PreventUnmanagedHeapAllocationsForZstd == false)
            {
                byte[]? compressedData = null;
                // DoMemoryOperation hands the callback the subblock's buffer for reading. The
                // callback returns nothing, so the result is captured in a local.
                subBlock.DoMemoryOperation((parameter, buffer, bufferSize) =>
                    {
                        compressedData = compressor!.Compress(buffer, (UIntPtr)bufferSize, reserveBytesAtStart, compressorOptions);
                    },
                    null, 0, dataOriginalSizeInBytesAsInt,
                    dataOriginalSizeInBytesAsInt, MemoryAccessFlags.Read);
                if (modifyData is not null)
                {
                    modifyData(compressedData!);
                }
                Stream compressedStream = new MemoryStream(compressedData!);

                return compressedStream;
            }
            else
            {
                (int size, byte[] data) zResult = default;
                subBlock.DoMemoryOperation( (parameter, buffer, bufferSize) =>
                {
                        zResult = compressor!.CompressToBufferWithOutNativeHeapAlloc(buffer, (UIntPtr)bufferSize, reserveBytesAtStart, compressorOptions);
                    },
                    null, 0, dataOriginalSizeInBytesAsInt,
                    dataOriginalSizeInBytesAsInt, MemoryAccessFlags.Read);
                if (modifyData is not null)
                {
                    // this may overwrite the reserved bytes
                    modifyData(zResult.data);
                }
                // Only the first size bytes of the returned buffer become the stream; the rest of
                // the array is not exposed.
                Stream compressedStream = new MemoryStream(zResult.data, 0, zResult.size);
                return compressedStream;
            }

        }

    }
}
