/*
 * Decodes a compressed subblock stream into an ImageSubBlock's pixels, choosing a path from the
 * ZisRawCompression value. DecodeStream sends Zstd0 and Zstd1 to methods that read the whole
 * stream into an array and decompress it. They use a zstd decompressor obtained once through a
 * lazily built holder, then copy the result into the subblock as packed rows. JPEG and JPEG XR go
 * through WPF bitmap decoders, run either on a background scheduler or inline, and the frozen
 * frame is copied afterwards. The Zstd1 path first parses a one- or three-byte header that may ask
 * for a high/low byte repacking step after decompression. Most decode failures are logged and
 * leave the subblock as it was; a NotSupportedException on the WIC path falls back to reading the
 * stream as raw pixels.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Imaging.Annotations;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Native.Interfaces;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// provides functionality to decode a stream and write the ouput to a subblock
    /// </summary>
    internal static class PixelStreamDecoder
    {
        #region Logging

        /// <summary>
        /// Shared by every decode path; the zstd paths and most WIC failures report here instead of
        /// throwing.
        /// </summary>
        private static readonly Microsoft.Extensions.Logging.ILogger Log = new Logger(typeof(PixelStreamDecoder));

        #endregion Logging

        #region Static fields

        /// <summary>
        /// there is some sort of GC-bug which results in a massive performance decrease with frequent pressure changes;
        // same as in BioFormatsJpegExrCodec
        //
        // the private field is used in every call of the decode-functions a GC-bug decreases the performace massivly if the pressure is changed
        // WORKAROUND for performance bug!
        /// </summary>
        private static FieldInfo bitmapImageFrequentGcWorkaroundField = null;
        /// <summary>
        /// Built on the first Value access, so the class factory service is queried once and both
        /// zstd objects come from the same factory call. Later calls reuse the same holder, even if
        /// its members are null.
        /// </summary>
        private static readonly Lazy<ObjectsFromClassFactory> ObjectsFromClassFactoryInstance = new(() => {return CreateObjectsFromClassFactorObjecty();});


        /// <summary>
        /// Read-only pair of the zstd decompressor and support functions. Either may be null when
        /// no service or factory was found, and the getters pass that null on.
        /// </summary>
        private class ObjectsFromClassFactory
        {
            public ObjectsFromClassFactory(IZstdDecompressBasic zstdDecompress, IZstdSupportFunctions zstdSupportFuncs)
            {
                this.zstdDecompress = zstdDecompress;
                this.supportFunctions = zstdSupportFuncs;
            }

            private IZstdDecompressBasic? zstdDecompress;
            private IZstdSupportFunctions? supportFunctions;
            public IZstdDecompressBasic? IZstdDecompress { get => this.zstdDecompress; }
            public IZstdSupportFunctions? SupportFunctions { get => this.supportFunctions; }
        }

    /// <summary>
    /// Looks up, by reflection, the private static _totalMemory field of the internal
    /// MS.Internal.MemoryPressure type in the assembly that holds BitmapImage. If the type or field
    /// is absent, the field stays null and the JPEG XR delegate skips its write through the
    /// null-conditional call.
    /// </summary>
    static PixelStreamDecoder()
    {
        Type t = typeof(BitmapImage).Assembly.GetType("MS.Internal.MemoryPressure");
        bitmapImageFrequentGcWorkaroundField = null;
        if (t != null)
        {
            bitmapImageFrequentGcWorkaroundField = t.GetField("_totalMemory", BindingFlags.NonPublic | BindingFlags.Static);
        }
    }
    #endregion Static fields

    #region Static methods

    /// <summary>
    /// Names the four compressions DecodeStream handles; for any other value DecodeStream reaches
    /// the WIC path, which returns without touching the subblock.
    /// </summary>
    public static bool CanDecode(ZisRawCompression compression)
        {
            switch (compression)
            {
                case ZisRawCompression.JpgFile:
                case ZisRawCompression.JpegXrFile:
                case ZisRawCompression.Zstd0:
                case ZisRawCompression.Zstd1:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// maybe null or not - this function must be robust against this!
        /// </summary>
        private static IZstdDecompressBasic? GetZstdDecompressor()
        {
            // Value is never null because the factory method always returns a holder, so a null
            // result here comes from the holder's own property.
            return PixelStreamDecoder.ObjectsFromClassFactoryInstance.Value?.IZstdDecompress;
        }
        /// <summary>
        /// maybe null or not - this function must be robust against this!
        /// </summary>
        private static IZstdSupportFunctions? GetZstdSupportFunctions()
        {
            return PixelStreamDecoder.ObjectsFromClassFactoryInstance.Value?.SupportFunctions;
        }

        /// <summary>
        /// The current use of the object creator for Zstd is markedly slow.
        /// The resolution of this is to create and store the factory functions in a Lazy member
        /// as well as having the decompressor and supporting functions created in a coherent step.
        /// </summary>
        /// <returns>the objects needed as instances</returns>
        private static ObjectsFromClassFactory CreateObjectsFromClassFactorObjecty()
        {
            // TryGetService yields null when no IClassFactoryService is registered; the
            // null-conditional chain then builds a holder with two nulls instead of throwing.
            IClassFactoryService? classCreationService = ApplicationServiceProvider.Instance.TryGetService<IClassFactoryService>();
            IZstdFactory? factoryInterface = classCreationService?.CreateZstdFactory();
            return new ObjectsFromClassFactory(factoryInterface?.GetDecompressBasic(), factoryInterface?.SupportFunctions);
        }

        /// <summary>
        /// The scheduler matters only for the WIC formats; both zstd paths run synchronously on the
        /// caller's thread.
        /// </summary>
        public static void DecodeStream(Stream stream, ImageSubBlock subBlock, ZisRawCompression compression, BackgroundDispatcherTaskScheduler? scheduler)
        {
            switch (compression)
            {
                case ZisRawCompression.Zstd0:
                {
                    DecodeStreamZstd0(stream, subBlock);
                    break;
                }
                case ZisRawCompression.Zstd1:
                {
                    DecodeStreamZstd1(stream, subBlock);
                    break;
                }
                default:
                    DecodeStreamWicCodec(stream, subBlock, compression, scheduler);
                    break;
            }
        }
        #endregion Static methods

        /// <summary>
        /// Builds a decode delegate per format, runs it, then copies the decoded frame into the
        /// subblock. frame is captured by the delegate and assigned inside it, so it is read only
        /// after the delegate has finished, either through Wait or a direct call.
        /// </summary>
        private static void DecodeStreamWicCodec(Stream stream, ImageSubBlock subBlock, ZisRawCompression compression, BackgroundDispatcherTaskScheduler? scheduler)
        {
            try
            {
                BitmapFrame? frame = null;
                Action taskAction;
                switch (compression)
                {
                    case ZisRawCompression.JpegXrFile:
                    {
                        // Saved so the single retry can rewind the stream to where the first
                        // decoder started reading.
                        long streamPos = stream.Position;
                        taskAction = delegate
                                     {
                                         WmpBitmapDecoder? decoder = null;
                                         // Before constructing the decoder, the reflected static
                                         // field (if found) is overwritten with a fixed value on
                                         // each JPEG XR decode.
                                         try
                                         {
                                             // workaround for .net 4.5 GC-BUG
                                             bitmapImageFrequentGcWorkaroundField?.SetValue(null, unchecked((long)0xc000000000000000));
                                             // BitmapCacheOption.OnLoad makes the decoder read all
                                             // pixel data during construction rather than on later
                                             // access to the frame.
                                             decoder = new WmpBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
                                         }
                                         catch (Exception ex)
                                         {
                                             // A throwing first attempt is treated like an empty
                                             // result, so the retry below runs in both cases.
                                             decoder = null;
                                             Log.Error(ex.ToString());
                                         }
                                         // Exactly one retry from the saved position. An exception
                                         // or zero frames on the second attempt propagates out of
                                         // the delegate to the outer handlers.
                                         if (decoder == null || decoder.Frames.Count == 0)
                                         {
                                             string info = $"DecodeStream num frames = 0! downloading: {decoder?.IsDownloading}, subBock {subBlock.Bounds}";
                                             Log.ErrorFormat(info);
                                             stream.Position = streamPos;

                                             decoder = new WmpBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
                                             if (decoder.Frames.Count == 0)
                                             {
                                                 throw new Exception($"DecodeStream num frames = 0! downloading: {decoder.IsDownloading}, subBock {subBlock.Bounds}");
                                             }
                                         }
                                         frame = decoder.Frames[0];
                                         // Freezing lets the frame be read on the calling thread
                                         // even when it was created on the scheduler's thread.
                                         frame.Freeze();
                                     };
                    }
                        break;
                    case ZisRawCompression.JpgFile:
                    {
                        taskAction = delegate
                                     {
                                         // Unlike JPEG XR there is no retry; a failing or empty
                                         // decode throws straight out of the delegate.
                                         var decoder = new JpegBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                                         frame = decoder.Frames[0];
                                         frame.Freeze();
                                     };
                    }
                        break;
                    default:
                        // Any other compression has no WIC decoder here; returning leaves the
                        // subblock untouched.
                        return;
                }

                // A thread with no Dispatcher of its own gets the default background scheduler. A
                // thread that has one, and was given no scheduler, runs the delegate inline.
                if (scheduler == null && Dispatcher.FromThread(Thread.CurrentThread) == null)
                {
                    scheduler = BackgroundDispatcherTaskScheduler.Default;
                }

                // dispatch to background if applicable
                if (scheduler != null)
                {
                    // Blocks until decoding is done. Exceptions raised inside the delegate arrive
                    // through Wait, which is why the AggregateException handler below looks inside
                    // them.
                    scheduler.Start(taskAction).Wait();
                }
                else
                {
                    // When the delegate is called inline, exceptions are not wrapped and reach the
                    // FileFormatException or NotSupportedException handlers directly.
                    taskAction();
                }
                subBlock.CopyPixelsFromBitmapSource(frame);
            }
            catch (FileFormatException ex)
            {
                Log.ErrorFormat("DecodeStream: {0}", ex);
            }
            catch (NotSupportedException ex)
            {
                HandleDecodeStreamNotSupportedException(ex, subBlock, stream);
            }
            catch (AggregateException ex)
            {
                // Only the first NotSupportedException among the inner exceptions triggers the
                // raw-pixel fallback; any other aggregate is rethrown to the caller.
                NotSupportedException? ex1 = (NotSupportedException?) ex.InnerExceptions.FirstOrDefault(e => e is NotSupportedException);
                if (ex1 != null)
                {
                    HandleDecodeStreamNotSupportedException(ex1, subBlock, stream);
                }
                else
                {
                    throw;
                }
            }
        }

        private static void HandleDecodeStreamNotSupportedException(NotSupportedException ex, ImageSubBlock subBlock, Stream stream)
        {
            Log.ErrorFormat("DecodeStream: {0}", ex);
            // Fallback treats the stream contents as uncompressed pixel data, passing the full
            // stream length as the amount to read.
            subBlock.ReadPixelsFromStream(stream, stream.Length, false);
        }
        private static void DecodeStreamZstd0(Stream stream, ImageSubBlock subBlock)
        {
            // Zstd0 has no header, so the whole stream is one zstd payload, read into an array
            // sized from stream.Length.
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);
            IZstdDecompressBasic? decompressor = GetZstdDecompressor();
            byte[]? decompressedData = null;
            try
            {
                // A decompression failure is logged and the method returns, leaving the subblock
                // pixels unchanged.
                decompressedData = decompressor!.Decompress(bytes);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Error in DecodeStreamZstd0: {0}", ex);
                return;
            }
            // Copies the buffer as tightly packed rows whose stride is SizeX times bytes per
            // pixel. For example, a block 512 pixels wide whose pixel type has 2 bytes per pixel
            // gives a stride of 1024. The source rectangle spans the full PixelBounds size from
            // origin 0,0.
            subBlock.CopyPixelsFromArray(null, Int32Rect.Empty, decompressedData, subBlock.PixelBounds.SizeX *  PixelHelper.GetBytesPerPixel(subBlock.PixelType), 0, subBlock.PixelType, new Int32Rect(0, 0, subBlock.PixelBounds.SizeX, subBlock.PixelBounds.SizeY), Int32Rect.Empty, BoundsOrigin.Absolute);
        }
        private static unsafe void DecodeStreamZstd1(Stream stream, ImageSubBlock subBlock)
        {
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);
            bool hiLoBytePacking;
            // The header gives the number of leading bytes to skip and whether repacking is
            // needed. An unrecognized header is logged and nothing is copied.
            if (false == TryParserZstd1Header(bytes, out int headerSize, out hiLoBytePacking))
            {
                Log.ErrorFormat("Error in DecodeStreamZstd1: Invalid header encountered");
                return;
            }
            IZstdDecompressBasic? decompressor = GetZstdDecompressor();
            byte[]? decompressedData = null;
            try
            {
                // Decompression begins after the header, at offset headerSize (1 or 3).
                decompressedData = decompressor!.Decompress(bytes, headerSize);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Error in DecodeStreamZstd1: {0}", ex);
                return;
            }
            // Set when the low bit of the header's third byte is on, matching what
            // PixelStreamEncoder writes for Gray16 and Bgr48.
            if (hiLoBytePacking)
            {
                // we need to energize the compressedFrameData
                byte[] outData = new byte[decompressedData.Length];
                // fixed pins both arrays for the native call, which writes the repacked bytes into
                // a separate array of equal length rather than in place.
                fixed (byte* inBytes = &decompressedData[0], outBytes = &outData[0])
                {
                    GetZstdSupportFunctions()!.HighLowBytePack(new IntPtr((void*)inBytes), (UIntPtr)decompressedData.Length, new IntPtr((void*)outBytes));
                }

                decompressedData = outData;
            }
            // Same packed-row copy as in DecodeStreamZstd0, now applied to the possibly repacked
            // buffer.
            subBlock.CopyPixelsFromArray(null, Int32Rect.Empty, decompressedData, subBlock.PixelBounds.SizeX *  PixelHelper.GetBytesPerPixel(subBlock.PixelType), 0, subBlock.PixelType, new Int32Rect(0, 0, subBlock.PixelBounds.SizeX, subBlock.PixelBounds.SizeY), Int32Rect.Empty, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Recognizes two header forms. A first byte of 0x01 means a 1-byte header with no
        /// repacking. A first byte of 0x03 needs at least three bytes and a second byte of 0x01,
        /// and the third byte's low bit becomes the repack flag. Examples: 03 01 01 gives size 3
        /// and flag true; 03 01 00 gives size 3 and flag false; 03 02 xx, a too-short array or an
        /// empty array returns false.
        /// </summary>
        private static bool TryParserZstd1Header(byte[] data, out int sizeOfHeader, out bool hiLoByteUnpackPreprocessing)
        {
            // Outputs are set first, so every false return leaves size -1 and the flag false.
            hiLoByteUnpackPreprocessing = false;
            sizeOfHeader = -1;
            if (data.Length < 1)
            {
                return false;
            }
            if (data[0] == 0x01)
            {
                // header type 1
                sizeOfHeader = 1;
                return true;
            }
            else if (data[0] == 0x03)
            {
                // header type 3
                if (data.Length < 3)
                {
                    return false;
                }
                if (data[1] == 0x01)
                {
                    hiLoByteUnpackPreprocessing = (data[2] & 0x1) == 0x1;
                    sizeOfHeader = 3;
                    return true;
                }

            }
            return false;
        }
    }
}
