/*
 * Wraps one native library behind a lazily created singleton. The constructor loads the library,
 * turns each exported entry point into a delegate and reads the zstd compression limits. Each
 * public method then checks that loading succeeded, converts its arguments into the packed interop
 * structs, pins strings, arrays or spans for the length of the call, and invokes the native
 * function. A nonzero return code, together with the error block the native side fills, becomes an
 * InteropException. Memory the native side allocates is freed through ZenlelioNative_FreeMemory in
 * finally blocks, and memory allocated here with CoTaskMem is freed here. Callbacks come back
 * through two static trampolines that resolve GCHandles passed as opaque user parameters.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation.Interop
{
    partial class NativeInterop
    {
        /// <summary>
        /// ExecutionAndPublication means the constructor runs at most once, even when several
        /// threads read Instance at the same time. Every caller shares that one instance, its
        /// library handle and its delegates, and nothing here ever unloads the library again.
        /// </summary>
        private static readonly Lazy<NativeInterop> NativeInteropInstance = new(() => new NativeInterop(), LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Static so the loader's diagnostic text outlives a failed constructor.
        /// ThrowIfNotInitialized appends it to its message, or "&lt;not available&gt;" when it is
        /// null.
        /// </summary>
        private static string dllLoadErrorMsg = null;

        /// <summary>
        /// Managed result of LsmImporterGetBasicInformation. Each flag is true when the native byte
        /// in LsmImportBasicInformationInterop is nonzero.
        /// </summary>
        public struct LsmImportBasicInformation
        {
            public bool IsMultiTile { get; init; }
            public bool IsMultiPositionImage { get; init; }
        }

        /// <summary>
        /// Managed result of LsmImporterGetPixelTypeAndValidBitsPerPixel for one channel. The
        /// native int is cast to PixelType as is, with no range check.
        /// </summary>
        public struct LsmImportPixelTypeAndValidBitsPerPixel
        {
            public PixelType PixelType { get; init; }
            public int ValidBitsPerPixel { get; init; }
        }

        /// <summary>
        /// Caller-side settings for CreateAndInitializeUrbWriter. Each value is copied field by
        /// field into UrbCreateOptionsInterop. Filename is pinned as UTF-16 only for the duration
        /// of the create call.
        /// </summary>
        public class UrbWriterCreationOptions
        {
            public bool OverwriteExisting { get; set; }
            public bool ShareWrite { get; set; }
            public bool ShareRead { get; set; }
            public bool IncreaseWriterThreadPriority { get; set; }
            public int WriteOutSize { get; set; }
            public int RingBufferSize { get; set; }
            public int SectorSize { get; set; }
            public string Filename { get; set; }
        }

        /// <summary>
        /// Plain fields rather than properties, because UrbWriterGetFileSizes passes the address of
        /// each field of a local copy straight to the native call.
        /// </summary>
        public struct UrbWriterFileSizes
        {
            public ulong FileSize;
            public ulong FileSizeOnDisk;
        }

        /// <summary>
        /// Managed copy of MovieWriterGetDataCallbackInfoInterop that the movie-writer trampoline
        /// builds for each frame request. BitmapSourceObject is the object the caller put into
        /// MovieWriterAddFrameInfo, recovered from its GCHandle. Nothing is copied back to the
        /// native struct after the callback returns.
        /// </summary>
        public class MovieWriterGetDataCallbackInfo
        {
            /// <summary>
            /// Byte-sized so the trampoline can cast the interop bmtype byte directly. A byte
            /// outside 0 to 3 still casts, to an unnamed enum value.
            /// </summary>
            public enum BitmapType : byte
            {
                Invalid = 0,
                Rgb24 = 1,
                Rgbx32 = 2,
                Gray8 = 3,
            }

            public object BitmapSourceObject { get; set; }
            public IntPtr PBuffer { get; set; }
            public uint BufferSize { get; set; }
            public uint MediaSampleWidth { get; set; }
            public uint MediaSampleHeight { get; set; }
            public BitmapType Bmtype { get; set; }
            public uint Width { get; set; }
            public uint Height { get; set; }
            public int Pitch { get; set; }
        }

        /// <summary>
        /// Input to MovieWriterAddFrame. BitmapSourceObject and GetDataCallback are each wrapped in
        /// a GCHandle for the length of the native call, and both come back to the GetData
        /// trampoline as those handles.
        /// </summary>
        public class MovieWriterAddFrameInfo
        {
            public object BitmapSourceObject { get; init; }
            public Action<MovieWriterGetDataCallbackInfo> GetDataCallback { get; init; }
            public ulong Timestamp { get; init; }
            public MovieResizeMode ResizeMode { get; init; }
        }

        /// <summary>
        /// Zero when loading failed, or when the constructor's try block threw. Every public method
        /// tests this through ThrowIfNotInitialized before using any delegate.
        /// </summary>
        private readonly IntPtr dllHandle;

        // As all delegates are declared in this class we have to make sure that the garbage collector does not
        // collect the instance in-between - our instance is static so it will never go away.

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void WicJpgXrEncoderEncodeDeliverDataDelegate(
            IntPtr userData1,
            IntPtr userData2,
            IntPtr data,
            int size);

        /// <summary>
        /// Holds the trampoline delegate whose function pointer is handed to native code. Keeping
        /// it in a field of the static singleton keeps the delegate reachable, and with it the
        /// pointer.
        /// </summary>
        private readonly WicJpgXrEncoderEncodeDeliverDataDelegate delegateWicJpgXrEncoderEncodeDeliverDataDelegate;

        /// <summary>
        /// Native code calls this once per frame. The trampoline behind it returns 0 on success and
        /// 1 when the user callback is missing or throws.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int MovieWriterGetDataDelegate(
            IntPtr callbackInfo,
            IntPtr userParameter);

        private readonly MovieWriterGetDataDelegate delegateMovieWriterGetDataDelegate;

        /// <summary>
        /// Set once by RetrieveZstdCompressionConstants during construction and exposed through the
        /// ZstdMaxCLevel, ZstdMinCLevel and ZstdDefaultCLevel properties. All three stay 0 if the
        /// library did not load or the constructor's try block threw before that call.
        /// </summary>
        private int zstdMaximumCompressionLevel;
        private int zstdMinimumCompressionLevel;
        private int zstdDefaultCompressionLevel;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void ZenlelioNativeFreeMemoryDelegate(IntPtr ptr);

        /// <summary>
        /// Resolved with the optional GetProcAddress, so it is null when the export is absent.
        /// Every native buffer handed back by LibTiffGetLastErrorMessage, the scene, thumbnail and
        /// JSON getters, and MovieWriterGetInfo is released through it.
        /// </summary>
        private readonly ZenlelioNativeFreeMemoryDelegate zenlelioNativeFreeMemory;

        /// <summary>
        /// Like most entry points here, this returns an int code, where 0 means success, and writes
        /// its details into the ZenlelioNativeErrorInformation block that the wrapper then passes
        /// to ThrowIfError.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int ZstdGetCompressionConstantsDelegate(
            ZstdCompressionConstantsInterop* zstdCompressionConstantsInterop,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly ZstdGetCompressionConstantsDelegate zstdGetCompressionConstants;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int CreateZstdCompressorDelegate(
            ZstdCompressorCreationOptionsInterop* zstdCompressorCreationOptionsInterop,
            IntPtr* handleCompressor,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly CreateZstdCompressorDelegate createZstdCompressor;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int DestroyZstdCompressorDelegate(
            IntPtr handleCompressor,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly DestroyZstdCompressorDelegate destroyZstdCompressor;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int ZstdCompressorCompressDelegate(
            IntPtr handleCompressor,
            IntPtr srcData,
            ulong size_src_data,
            IntPtr compressed_data,
            ulong compressed_data_size,
            IntPtr optionsString,
            ulong* compressed_data_size_out,
            ZenlelioNativeErrorInformation* error_information);

        private readonly ZstdCompressorCompressDelegate zstdCompressorCompress;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int ZstdCompressorCalculateMaxCompressedSizeDelegate(
            IntPtr handleCompressor,
            ulong sourceSize,
            ulong* maxCompressedSize,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly ZstdCompressorCalculateMaxCompressedSizeDelegate zstdCompressorCalculateMaxCompressedSize;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int ZstdSupportHighLowBytePackDelegate(
            IntPtr source,
            nuint size,
            IntPtr destination,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly ZstdSupportHighLowBytePackDelegate zstdSupportHighLowBytePack;

        /// <summary>
        /// Pack 4 with two ints gives an 8-byte layout, X at offset 0 and Y at offset 4, matching
        /// what the native CracksToPolygon expects for its start point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct PointInt32Interop
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// The polygon output buffer is passed as an IntPtr to pinned System.Drawing.Point
        /// elements, which are also two 32-bit ints each. polygonPointsCount tells the native side
        /// how many elements it may write, polygonPointsUsed reports how many it wrote, and result
        /// is a nonzero or zero flag.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int CracksToPolygonDelegate(
            IntPtr cracks,
            uint cracksCount,
            PointInt32Interop* start,
            double bmPixelWidthScale,
            double bmPixelHeightScale,
            double offsetX,
            double offsetY,
            IntPtr polygonPoints,
            uint polygonPointsCount,
            uint* polygonPointsUsed,
            int* result,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly CracksToPolygonDelegate cracksToPolygon;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int CreateZstdDecompressorDelegate(
            ZstdDecompressorCreationOptionsInterop* zstdDecompressorCreationOptionsInterop,
            IntPtr* handleDecompressor,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly CreateZstdDecompressorDelegate createZstdDecompressor;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int DestroyZstdDecompressorDelegate(IntPtr handleDecompressor,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly DestroyZstdDecompressorDelegate destroyZstdDecompressor;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int ZstdDecompressorDecompressDelegate(
            IntPtr handleDecompressor,
            IntPtr compressedData,
            nuint compressedDataSize,
            IntPtr decompressedData,
            nuint decompressedDataSize,
            nuint* decompressedDataActualSizeOut,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly ZstdDecompressorDecompressDelegate zstdDecompressorDecompress;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int ZstdDecompressorDetermineDecompressedSizeDelegate(
            IntPtr handleDecompressor,
            IntPtr compressedData,
            nuint compressedDataSize,
            ulong* decompressedDataSizeOut,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly ZstdDecompressorDetermineDecompressedSizeDelegate zstdDecompressorDetermineDecompressedSize;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int CreateWicJpgXrEncoderDelegate(
            IntPtr* handleWicJpgXrCompressor,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly CreateWicJpgXrEncoderDelegate createWicJpgXrEncoder;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int DestroyWicJpgXrEncoderDelegate(
            IntPtr handleDecompressor,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly DestroyWicJpgXrEncoderDelegate destroyWicJpgXrEncoder;

        /// <summary>
        /// lossless is marshaled as a 4-byte Win32 BOOL because of the MarshalAs attribute.
        /// deliverDataCallback receives functionPointerWicJpgXrEncodeDeliverData, and the two user
        /// parameters are returned unchanged to that callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int WicJpgXrEncoderEncodeDelegate(
            IntPtr handleWicJpgXrCompressor,
            int pixelType,
            IntPtr data,
            int width,
            int height,
            int stride,
            [MarshalAs(UnmanagedType.Bool)] bool lossless,
            float quality,
            IntPtr deliverDataCallback,
            IntPtr userParameter1,
            IntPtr userParameter2,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly WicJpgXrEncoderEncodeDelegate wicJpgXrEncoderEncode;

        /// <summary>
        /// size is in/out: on entry it holds the buffer capacity, and after the call it holds the
        /// value GenerateKeyForEve uses to resize the array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int MiscGenerateKeyForEveDelegate(IntPtr data, int* size);

        private readonly MiscGenerateKeyForEveDelegate miscGenerateKeyForEve;

        /// <summary>
        /// Takes no error block. The return code alone is mapped to a message inside SafeMemCpy.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int MiscSafeMemCpyDelegate(IntPtr source, IntPtr destination, IntPtr size);

        private readonly MiscSafeMemCpyDelegate miscSafeMemCpy;

        // ReSharper disable IdentifierTypo - cSpell:ignore oftware
        public const int ZenlelioNativeErrorCodeOK = 0;
        /// <summary>
        /// General codes from the native layer. 0 is success, and
        /// ZenlelioNativeErrorCodeIndexOutOfRange (4) and ZenlelioNativeErrorCodeUnknownClass (5)
        /// are turned into false or null results by the movie-writer enumeration methods rather
        /// than thrown.
        /// </summary>
        public const int ZenlelioNativeErrorCodeInvalidArgument = 1;
        public const int ZenlelioNativeErrorCodeInvalidHandle = 2;
        public const int ZenlelioNativeErrorCodeOutOfMemory = 3;
        public const int ZenlelioNativeErrorCodeIndexOutOfRange = 4;
        public const int ZenlelioNativeErrorCodeUnknownClass = 5;
        public const int ZenlelioNativeErrorCodeUnspecifiedError = 10;
        // ReSharper restore IdentifierTypo

        public const int ZenlelioNativeErrorCodeOutputBufferHasInsufficientSize = 300;

        /// <summary>
        /// Zstd-specific codes reach callers as the ErrorCode of an InteropException, since the
        /// zstd wrappers pass every nonzero code to ThrowIfError.
        /// </summary>
        public const int ZenlelioNativeErrorCodeZstdContentSizeUnknown = 400;
        public const int ZenlelioNativeErrorCodeZstdInvalidData = 401;
        public const int ZenlelioNativeErrorCodeZstdDestinationBufferSizeTooSmall = 402;
        public const int ZenlelioNativeErrorCodeZstdUnspecified = 403;

        /// <summary>
        /// Codes in the 500 range belong to the Urb writer calls, and they surface through
        /// ThrowIfError like every other nonzero code.
        /// </summary>
        public const int ZenlelioNativeErrorCodeUrbMemoryAllocationError = 500;
        public const int ZenlelioNativeErrorCodeUrbInternalError = 501;
        public const int ZenlelioNativeErrorCodeUrbInvalidArgument = 502;
        public const int ZenlelioNativeErrorCodeUrbOverwriteInvalidOffset = 504;
        public const int ZenlelioNativeErrorCodeUrbAppendInvalidOffset = 505;
        public const int ZenlelioNativeErrorCodeUrbUnexpectedCall = 506;
        public const int ZenlelioNativeErrorCodeUrbResourceAllocationFailure = 507;
        public const int ZenlelioNativeErrorCodeUrbFileCreationFailure = 508;
        public const int ZenlelioNativeErrorCodeUrbFileIoFailure = 509;
        public const int ZenlelioNativeErrorCodeUrbException = 510;

        /// <summary>
        /// Only SafeMemCpy inspects these three, and it maps each to a fixed English message.
        /// </summary>
        public const int ZenlelioNativeErrorCodeSafeMemCpyAccessViolationWriting = 550;
        public const int ZenlelioNativeErrorCodeSafeMemCpyAccessViolationReading = 551;
        public const int ZenlelioNativeErrorCodeSafeMemCpyAccessViolationUnspecified = 552;
        
        /// <summary>
        /// ProbeMemory turns these three into a false result; any other nonzero code throws.
        /// </summary>
        public const int ZenlelioNativeErrorCodeProbeMemoryErrorReading = 555;
        public const int ZenlelioNativeErrorCodeProbeMemoryErrorWriting = 556;
        public const int ZenlelioNativeErrorCodeProbeMemoryErrorUnspecified = 557;

        /// <summary>
        /// modeOfOperation is 1 to probe for read and write access and 0 otherwise, as ProbeMemory
        /// encodes it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int MiscProbeMemoryDelegate(IntPtr address, IntPtr size, byte modeOfOperation);

        private readonly MiscProbeMemoryDelegate miscProbeMemory;

        /// <summary>
        /// data, stride and the image dimensions describe the whole bitonal bitmap, and rectX,
        /// rectY, rectWidth and rectHeight the area to set. value is marshaled as a 4-byte BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int ImagingFunctionsFillBitonalDelegate(
            IntPtr data,
            int stride,
            int width,
            int height,
            int rectX,
            int rectY,
            int rectWidth,
            int rectHeight,
            [MarshalAs(UnmanagedType.Bool)] bool value,
            ZenlelioNativeErrorInformation* error_information);

        private readonly ImagingFunctionsFillBitonalDelegate imagingFillBitonal;

        /// <summary>
        /// Returns a native-allocated ANSI string through errorMessage, which the wrapper must
        /// release with ZenlelioNative_FreeMemory.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiff_GetLastErrorMessage(
            IntPtr* errorMessage,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiff_GetLastErrorMessage libTiffGetLastErrorMessage;

        /// <summary>
        /// Both pointers are UTF-8 strings that CreateLibTiffWriter allocates with CoTaskMem and
        /// frees right after the create call, so the native side sees them only during that call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct CreateLibTiffWriterOptionsInterop
        {
            public IntPtr FileName;
            public IntPtr Mode;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int CreateLibTiffWriterHandleDelegate(
            CreateLibTiffWriterOptionsInterop* options,
            IntPtr* writerObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly CreateLibTiffWriterHandleDelegate createLibTiffWriterHandle;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int DestroyLibTiffWriterHandleDelegate(
            IntPtr writerObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly DestroyLibTiffWriterHandleDelegate destroyLibTiffWriterHandle;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_WriteEncodedStripDelegate(
            IntPtr writerObjectHandle,
            int stripNo,
            IntPtr buffer,
            int bufferSize,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_WriteEncodedStripDelegate libTiffWriteEncodedStrip;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_WriteRawStripDelegate(
            IntPtr writerObjectHandle,
            int stripNo,
            IntPtr buffer,
            int bufferSize,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_WriteRawStripDelegate libTiffWriteRawStrip;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_WriteEncodedTileDelegate(
            IntPtr writerObjectHandle,
            int tileNo,
            IntPtr buffer,
            int bufferSize,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_WriteEncodedTileDelegate libTiffWriteEncodedTile;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_WriteRawTileDelegate(
            IntPtr writerObjectHandle,
            int tileNo,
            IntPtr buffer,
            int bufferSize,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_WriteRawTileDelegate libTiffWriteRawTile;

        /// <summary>
        /// Not an overlapping union on the managed side: each member has its own offset. With Pack
        /// 4 on a 64-bit process the layout is dataType at 0, int32Value at 4, the string pointer
        /// at 8, doubleValue at 16 and floatValue at 24, for 28 bytes in total. On 32-bit the
        /// pointer is 4 bytes, so doubleValue moves to 12. Only the member selected by dataType is
        /// meaningful.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TiffTagDataVariantInterop
        {
            public TiffTagDataType dataType; // indicate which union interpretation/member is to be used:

            public int int32Value;
            public IntPtr zeroTerminatedAnsiString; // to be de-allocated by caller with Marshal.FreeCoTaskMem()
            public double doubleValue;
            public float floatValue;
        }

        /// <summary>
        /// Byte-sized to match the one-byte tag in TiffTagDataVariantInterop. Invalid (0) is what a
        /// default variant holds before the native side or ObjectToTagDataVariantInterop fills it.
        /// </summary>
        private enum TiffTagDataType : byte
        {
            Invalid = 0,
            Int32,
            ZeroTerminatedAnsiString,
            Double,
            Float,
        }

        /// <summary>
        /// data_variant points to an array of count_data_variant variants, which
        /// LibTiffWriterSetField limits to 1 to 3 entries.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_SetFieldDelegate(
            IntPtr writerObjectHandle,
            int tag,
            TiffTagDataVariantInterop* data_variant,
            uint count_data_variant,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_SetFieldDelegate libTiffSetField;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_WriteDirectoryDelegate(
            IntPtr writerObjectHandle,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_WriteDirectoryDelegate libTiffWriteDirectory;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_CloseDelegate(
            IntPtr writerObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_CloseDelegate libTiffClose;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_DefaultStripSizeDelegate(
            IntPtr writerObjectHandle,
            int request,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_DefaultStripSizeDelegate libTiffDefaultStripSize;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_FlushDelegate(
            IntPtr writerObjectHandle,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_FlushDelegate libTiffFlush;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_ComputeStripDelegate(
            IntPtr writerObjectHandle,
            int row,
            short sample,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_ComputeStripDelegate libTiffComputeStrip;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_ComputeTileDelegate(
            IntPtr writerObjectHandle,
            int x,
            int y,
            int z,
            short s,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_ComputeTileDelegate libTiffComputeTile;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_CheckpointDirectoryDelegate(
            IntPtr writerObjectHandle,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_CheckpointDirectoryDelegate libTiffWriteCheckpointDirectory;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffWriter_RewriteDirectoryDelegate(
            IntPtr writerObjectHandle,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffWriter_RewriteDirectoryDelegate libTiffWriteRewriteDirectory;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct CreateLibTiffReaderOptionsInterop
        {
            public IntPtr FileName;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int CreateLibTiffReaderHandleDelegate(
            CreateLibTiffReaderOptionsInterop* options,
            IntPtr* readerObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly CreateLibTiffReaderHandleDelegate createLibTiffReaderHandle;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int DestroyLibTiffReaderHandleDelegate(
            IntPtr readerObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly DestroyLibTiffReaderHandleDelegate destroyLibTiffReaderHandle;

        /// <summary>
        /// Fills one variant and sets result nonzero when the tag exists. For string values the
        /// native side allocates zeroTerminatedAnsiString, which the wrapper frees with
        /// Marshal.FreeCoTaskMem.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffReaderTryGetFieldDelegate(
            IntPtr readerObjectHandle,
            int tag,
            TiffTagDataVariantInterop* data_variant,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffReaderTryGetFieldDelegate libTiffReaderTryGetField;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffReaderCloseDelegate(
            IntPtr readerObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffReaderCloseDelegate libTiffReaderClose;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffReaderGetIsTiledDelegate(
            IntPtr readerObjectHandle,
            int* is_tiled,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffReaderGetIsTiledDelegate libTiffReaderGetIsTiled;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffReaderComputeStripDelegate(
            IntPtr readerObjectHandle,
            int row,
            short sample,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffReaderComputeStripDelegate libTiffReaderComputeStrip;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffReaderComputeTileDelegate(
            IntPtr readerObjectHandle,
            int x,
            int y,
            int z,
            short s,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffReaderComputeTileDelegate libTiffReaderComputeTile;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffReaderGetPixelTypeDelegate(
            IntPtr readerObjectHandle,
            int* pixelType,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffReaderGetPixelTypeDelegate libTiffReaderGetPixelType;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffReaderSeekDelegate(
            IntPtr readerObjectHandle,
            int dirNo,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffReaderSeekDelegate libTiffReaderSeek;

        /// <summary>
        /// Mirror of LibTiffReadImageInfo with int fields only. size_buffer is therefore 32-bit
        /// here, unlike the long SizeBuffer used for LSM reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LibTiffReadImageInfoInterop
        {
            public IntPtr ptr_buffer;
            public int size_buffer;
            public int width; /* [in] */
            public int height; /* [in] */
            public int line_stride; /* [in] */
            public int pixel_type;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LibTiffReaderReadImageDelegate(
            IntPtr readerObjectHandle,
            LibTiffReadImageInfoInterop* readImageInfo,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LibTiffReaderReadImageDelegate libTiffReaderReadImage;

        /// <summary>
        /// Passed by pointer and not marshaled, so each bool takes one byte. With Pack 4, the four
        /// flags sit at offsets 0 to 3 and write_out_size starts at offset 4. The filename pointer
        /// is the UTF-16 string pinned in CreateAndInitializeUrbWriter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct UrbCreateOptionsInterop
        {
            // ReSharper disable InconsistentNaming
            public bool overwrite_existing;
            public bool share_write;
            public bool share_read;
            public bool increase_writer_thread_priority;
            public int write_out_size;
            public int ring_buffer_size;
            public int sector_size;
            // ReSharper restore InconsistentNaming
            public IntPtr filename;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int CreateAndInitializeUrbWriterHandleDelegate(
            UrbCreateOptionsInterop* options,
            IntPtr* urbWriterObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly CreateAndInitializeUrbWriterHandleDelegate createAndInitializeUrbWriterHandle;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int DestroyUrbWriterHandleDelegate(
            IntPtr urbWriterObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly DestroyUrbWriterHandleDelegate destroyUrbWriterHandle;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int UrbWriterGetFileSizesDelegate(
            IntPtr urbWriterObjectHandle,
            ulong* file_size,
            ulong* file_size_on_disk,
            ZenlelioNativeErrorInformation* error_information);

        private readonly UrbWriterGetFileSizesDelegate urbWriterGetFileSizes;

        /// <summary>
        /// Sets result nonzero when the data was accepted. UrbWriterTryAppendNoWait reports that
        /// flag as its bool return.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int UrbWriterTryAppendNoWaitDelegate(
            IntPtr urbWriterObjectHandle,
            ulong offset,
            void* data,
            uint size,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly UrbWriterTryAppendNoWaitDelegate urbWriterTryAppendNoWait;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int UrbWriterAppendSyncDelegate(
            IntPtr urbWriterObjectHandle,
            ulong offset,
            void* data,
            uint size,
            ZenlelioNativeErrorInformation* error_information);

        private readonly UrbWriterAppendSyncDelegate urbWriterAppendSync;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int UrbWriterOverwriteSyncDelegate(
            IntPtr urbWriterObjectHandle,
            ulong offset,
            void* data,
            uint size,
            ZenlelioNativeErrorInformation* error_information);

        private readonly UrbWriterOverwriteSyncDelegate urbWriterOverwriteSync;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int UrbWriterFlushDelegate(
            IntPtr urbWriterObjectHandle,
            int do_os_flush,
            ZenlelioNativeErrorInformation* error_information);

        private readonly UrbWriterFlushDelegate urbWriterFlush;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int UrbWriterCloseDelegate(
            IntPtr urbWriterObjectHandle,
            ZenlelioNativeErrorInformation* error_information);

        private readonly UrbWriterCloseDelegate urbWriterClose;

        /// <summary>
        /// The wrapper passes an int, which converts implicitly to System.Index for this parameter.
        /// The native code 4 (IndexOutOfRange) marks the end of the enumeration.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int MovieWriterEnumeratorGetClassInfoDelegate(
            Index index,
            MovieWriterClassInfoInterop* classInfo,
            ZenlelioNativeErrorInformation* error_information);

        /// <summary>
        /// Filled by the native enumerator and handed to
        /// ConvertToMovieWriterClassInfoAndFreeMemory. clsid holds the 16 bytes of the writer class
        /// id. fixed_formats points to number_of_fixed_formats entries, and free_video_info is
        /// stored inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private unsafe struct MovieWriterClassInfoInterop
        {
            public fixed byte clsid[16];

            /// <summary>Pointer to string containing e.g. "Video", "Audio"</summary>
            public IntPtr writer_type;

            /// <summary>Pointer to string containing e.g. "wmv", "avi"</summary>
            public IntPtr display_name;

            public IntPtr suggested_extension;

            /// <summary>If zero, user might freely chose the video preferences. If nonzero, user must chose one of the fixed formats</summary>
            public ushort number_of_fixed_formats;

            public MovieWriterVideoInfoInterop* fixed_formats;

            public MovieWriterFreeVideoInfoInterop free_video_info;
        }

        /// <summary>
        /// Byte values 1 to 3 line up with the cases that ByteToMovieAspectRatio maps onto the
        /// public MovieAspectRatio.
        /// </summary>
        private enum MovieWriterPixelAspectRatio : byte
        {
            /// <summary> Pixel aspect ratio of 4 : 3 </summary>
            FourByThree = 1,
            /// <summary> Pixel aspect ratio of 16 : 9  </summary>
            SixteenByNine = 2,
            /// <summary> Pixel aspect ratio of 1 : 1  </summary>
            SquarePixels = 3,
        }

        /// <summary>
        /// The trailing aspect_ratio byte is padded to a 16-byte struct under Pack 4, which is the
        /// element stride the native fixed_formats array must use.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MovieWriterVideoInfoInterop
        {
            public int width;
            public int height;
            public int frame_duration;
            public byte aspect_ratio;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MovieWriterFreeVideoInfoInterop
        {
            public int min_width;
            public int max_width;
            public int min_height;
            public int max_height;
            public int min_frame_duration;
            public int max_frame_duration;
        }
        
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MovieWriterInfoInterop
        {
            public IntPtr suggested_extension;
        }

        /// <summary>
        /// On a 64-bit process with Pack 4: width at 0, height at 4, frame_duration at 8, the
        /// filename pointer at 12, overwrite_existing_file at 20 and quality at 24. filename points
        /// to a UTF-16 string pinned only during MovieWriter_Initialize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MovieWriterInitOptionsInterop
        {
            public int width;
            public int height;

            public int frame_duration;

            public IntPtr filename;

            public byte overwrite_existing_file;

            /// <summary>-1 if no quality setting or 0 - 100, 100 = best quality</summary>
            public int quality;
        }

        /// <summary>
        /// guid points to sizeOfGuid bytes; CreateMovieWriterObject passes the 16-byte
        /// Guid.ToByteArray layout. The native code 5 (UnknownClass) is turned into a null result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int MovieWriterEnumeratorCreateInstanceDelegate(
            IntPtr guid,
            int sizeOfGuid,
            IntPtr* movieWriterObject,
            ZenlelioNativeErrorInformation* error_information);

        private readonly MovieWriterEnumeratorGetClassInfoDelegate movieWriterEnumeratorGetClassInfo;
        private readonly MovieWriterEnumeratorCreateInstanceDelegate movieWriterEnumeratorCreateInstance;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int DestroyMovieWriterHandleDelegate(
            IntPtr movieWriterObject,
            ZenlelioNativeErrorInformation* error_information);

        private readonly DestroyMovieWriterHandleDelegate destroyMovieWriterHandle;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int MovieWriterInitializeDelegate(
            IntPtr movieWriterObject,
            MovieWriterInitOptionsInterop* options,
            ZenlelioNativeErrorInformation* error_information);

        private readonly MovieWriterInitializeDelegate movieWriterInitialize;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int MovieWriterGetInfoDelegate(
            IntPtr movieWriterObject,
            MovieWriterInfoInterop* info,
            ZenlelioNativeErrorInformation* error_information);

        private readonly MovieWriterGetInfoDelegate movieWriterGetInfo;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int MovieWriterCloseDelegate(IntPtr movieWriterObject,
            ZenlelioNativeErrorInformation* error_information);

        private readonly MovieWriterCloseDelegate movieWriterClose;

        /// <summary>
        /// The only two values MovieWriterAddFrame accepts in its result out-parameter. Anything
        /// else throws InvalidOperationException.
        /// </summary>
        private const int MovieWriterAddFrameReturnValueOK = 0;
        private const int MovieWriterAddFrameReturnValueOutOfMemory = 1;

        /// <summary>
        /// Read in place by the GetData trampoline. On 64-bit with Pack 4 the offsets are
        /// bitmap_source_object 0, pBuffer 8, buffersize 16, mediaSampleWidth 20, mediaSampleHeight
        /// 24, bmtype 28, width 32 (padded from 29), height 36 and pitch 40.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MovieWriterGetDataCallbackInfoInterop
        {
            public IntPtr bitmap_source_object;
            public IntPtr pBuffer;
            public uint buffersize;
            public uint mediaSampleWidth;
            public uint mediaSampleHeight;
            public byte bmtype;
            public uint width;
            public uint height;
            public int pitch;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MovieWriterAddFrameInfoInterop
        {
            public IntPtr getDataCallbackPointer; // Delegate MovieWriterGetDataDelegate
            public IntPtr getDataCallbackUserparameter; // as IntPtr GCHandle
            public IntPtr bitmap_source_object;
            public ulong time_stamp;
            public byte resize_mode; // See declarationon the C++ side
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int MovieWriterAddFrameDelegate(
            IntPtr movieWriterObject,
            MovieWriterAddFrameInfoInterop* addFrameInfo,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly MovieWriterAddFrameDelegate movieWriterAddFrame;

        /// <summary>
        /// Raw function pointers for the two trampolines, taken once in the constructor and reused
        /// on every encode and AddFrame call instead of being re-created per call.
        /// </summary>
        private readonly IntPtr functionPointerWicJpgXrEncodeDeliverData;
        private readonly IntPtr functionPointerMovieWriterGetData;

        private static class TrustedFunctionPointers
        {
            public static WicJpgXrEncoderEncodeDeliverDataDelegate delegateWicJpgXrEncoderEncodeDeliverDataDelegate;

            public static MovieWriterGetDataDelegate delegateMovieWriterGetDataDelegate;
        }

        /// <summary>
        /// FileName is a UTF-16 pointer pinned by LsmImporterOpenFile. delay_full_load is 1 when
        /// the caller asked for loading on demand.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportOpenInfoInterop
        {
            public IntPtr FileName;
            public byte delay_full_load;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportLoadStateInfoInterop
        {
            public byte is_not_loaded;
            public byte is_fully_loaded;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportDimensionBoundsInterop
        {
            public int image_width;
            public int image_height;
            public DimensionBoundsInterop bounds;
        }

        /// <summary>
        /// Fixed arrays of 9 starts and 9 sizes, next to a dimensions_valid word. The conversion to
        /// the managed bounds type is DimensionBoundsFromLsmImportDimensionBoundsInterop's job.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private unsafe struct DimensionBoundsInterop
        {
            public uint dimensions_valid;

            public fixed int start[9];

            public fixed int size[9];
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportBasicInformationInterop
        {
            public byte is_multi_tile;
            public byte is_multi_position_image;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportPixelTypeAndValidBitsPerPixelInterop
        {
            public int pixel_type;
            public int valid_bits_per_pixel;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportTileInfoInterop
        {
            public int start_x;
            public int start_y;
            public int width;
            public int height;
            public int lsm_m_index;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportSceneInfoInterop
        {
            public int start_x;
            public int start_y;
            public double stage_position_x;
            public double stage_position_y;
        }

        /// <summary>
        /// The fields marked in are inputs. PtrBuffer and SizeBuffer describe the caller's
        /// destination, with SizeBuffer 64-bit. All fields are copied one to one from
        /// LSMReadImageInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportReadImageInfoInterop
        {
            public IntPtr PtrBuffer;
            public long SizeBuffer;

            public int Width; /* [in] */
            public int Height; /* [in] */
            public int LinePitch; /* [in] */

            public int PixelType;

            public int T; /* [in] */
            public int Z; /* [in] */
            public int C; /* [in] */
            public int S; /* [in] */
            public int R; /* [in] */
            public int I; /* [in] */
            public int H;
            public int M;
        }

        /// <summary>
        /// The native side allocates PtrBuffer. LsmImportGetThumbnail copies stride * height bytes
        /// out of it and then frees it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportThumbnailInfoInterop
        {
            public IntPtr PtrBuffer;
            public int width;
            public int height;
            public int stride;
        }

        public struct LsmImportThumbnailBitmapInfo
        {
            public byte[] Bitmap;
            public int Width;
            public int Height;
            public int Stride;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportScalingInfoInterop
        {
            public double scale_x;
            public double scale_y;
            public double scale_z;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct LsmImportSubBlockInfoInterop
        {
            public double focus_position;
            public double time_stamp;
        }

        // ReSharper disable InconsistentNaming
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LsmImportCreateInstanceDelegate(
            IntPtr* lsmImportObject,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly LsmImportCreateInstanceDelegate lsmImportCreateInstance;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LsmImportDestroyInstanceDelegate(
            IntPtr lsmImportObject,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly LsmImportDestroyInstanceDelegate lsmImportDestroyInstance;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LsmImportOpenDelegate(
            IntPtr lsmImportObject,
            LsmImportOpenInfoInterop* openInfo,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly LsmImportOpenDelegate lsmImportOpen;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LsmImportGetPixelTypeAndValidBitsPerPixel(
            IntPtr lsmImportObject,
            int channelNo,
            LsmImportPixelTypeAndValidBitsPerPixelInterop* pixelTypeAndValidBitsPerPixel,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly LsmImportGetPixelTypeAndValidBitsPerPixel lsmImportGetPixelTypeAndValidBitsPerPixel;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LsmImportGetInformationDelegate(
            IntPtr lsmImportObject,
            LsmImportBasicInformationInterop* basicInformation,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly LsmImportGetInformationDelegate lsmImportGetInformation;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LsmImportGetDimensionsBoundsDelegate(
            IntPtr lsmImportObject,
            LsmImportDimensionBoundsInterop* dimensionsBounds,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly LsmImportGetDimensionsBoundsDelegate lsmImportGetDimensionsBounds;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LSMImport_GetTileInfoDelegate(
            IntPtr lsmImportObject,
            int tile_no,
            LsmImportTileInfoInterop* output,
            int* result,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LSMImport_GetTileInfoDelegate lsmImportGetTileInfo;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LSMImport_GetSceneInfoDelegate(
            IntPtr lsmImportObject,
            LsmImportSceneInfoInterop** output,
            int* count,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LSMImport_GetSceneInfoDelegate lsmImportGetSceneInfo;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LSMImport_ReadImageDelegate(
            IntPtr lsmImportObject,
            LsmImportReadImageInfoInterop* readImageInfo,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LSMImport_ReadImageDelegate lsmImportReadImage;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LSMImport_GetThumbnailDelegate(
            IntPtr lsmImportObject,
            IntPtr filename,
            LsmImportThumbnailInfoInterop* thumbnailInfo,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LSMImport_GetThumbnailDelegate lsmImportGetThumbnail;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LSMImport_GetScalingInfoDelegate(
            IntPtr lsmImportObject,
            LsmImportScalingInfoInterop* scalingInfo,
            ZenlelioNativeErrorInformation* errorInformationInterop);

        private readonly LSMImport_GetScalingInfoDelegate lsmImportGetScalingInfo;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LSMImport_GetSubBlockMetadataInfoDelegate(
            IntPtr lsmImportObject,
            int z,
            int t,
            LsmImportSubBlockInfoInterop* sub_block_info,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LSMImport_GetSubBlockMetadataInfoDelegate lsmImportGetSubBlockMetadataInfo;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LSMImport_GetDisplaySettingsJsonDelegate(
            IntPtr lsmImportObject,
            IntPtr* utf8Json,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LSMImport_GetDisplaySettingsJsonDelegate lsmImportGetDisplaySettingsJson;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int LSMImport_GetDocumentMetadataJsonDelegate(
            IntPtr lsmImportObject,
            IntPtr* utf8Json,
            ZenlelioNativeErrorInformation* error_information);

        private readonly LSMImport_GetDocumentMetadataJsonDelegate lsmImportGetDocumentMetadataJson;

        /// <summary>
        /// dllNames is a pinned UTF-16 string, terminateIfTampered a 4-byte BOOL, and result a
        /// one-byte C# bool written by the native side.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int TamperPreventionTamperCheckDelegate(
            char* dllNames,
            [MarshalAs(UnmanagedType.Bool)] bool terminateIfTampered,
            bool* result);

        private readonly TamperPreventionTamperCheckDelegate tamperPreventionTamperCheck;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private unsafe delegate int TamperPreventionTriggerFireAndForgetTamperCheckDelegate(char* dllNames);

        private readonly TamperPreventionTriggerFireAndForgetTamperCheckDelegate
            tamperPreventiontriggerFireAndForgetTamperCheck;

        // ReSharper restore InconsistentNaming

        private const int ImgDoc2ErrorInformationMessageMaxLength = 200;

        /// <summary>
        /// Passed by pointer, so the bool is one byte. With Pack 4, Message fills offsets 0 to 199,
        /// dword_parameter_valid sits at 200 and dword_parameter at 204. Callers start from
        /// default, which zero-fills the message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private unsafe struct ZenlelioNativeErrorInformation
        {
            public fixed byte Message[ImgDoc2ErrorInformationMessageMaxLength];

            public bool dword_parameter_valid;
            public uint dword_parameter;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct ZstdCompressionConstantsInterop
        {
            // ReSharper disable InconsistentNaming
            public int minimum_compression_level;
            public int maximum_compression_level;
            public int default_compression_level;

            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Runs once through the Lazy above. It never throws for a missing library or a missing
        /// required export; it leaves dllHandle at zero instead, which every public method checks
        /// first.
        /// </summary>
        private NativeInterop()
        {
            string dllName = GetDllName();
            this.dllHandle = NativeLibraryUtils.TryLoadDll(dllName, out dllLoadErrorMsg);
            // On load failure every delegate field stays null and dllLoadErrorMsg holds the
            // loader's text for later exception messages.
            if (this.dllHandle == IntPtr.Zero)
            {
                return;
            }

            // Entries resolved with GetProcAddressThrowIfNotFound are required. Those resolved
            // with GetProcAddress (free memory, high/low byte pack, LibTiff last error message,
            // writer compute tile, rewrite directory, reader compute tile and reader read image)
            // stay null when the export is absent, and calling their wrapper then throws
            // NullReferenceException.
            try
            {
                this.zenlelioNativeFreeMemory = this.GetProcAddress<ZenlelioNativeFreeMemoryDelegate>("ZenlelioNative_FreeMemory");
                this.zstdGetCompressionConstants = this.GetProcAddressThrowIfNotFound<ZstdGetCompressionConstantsDelegate>("ZstdGetCompressionConstants");
                this.createZstdCompressor = this.GetProcAddressThrowIfNotFound<CreateZstdCompressorDelegate>("CreateZstdCompressor");
                this.destroyZstdCompressor = this.GetProcAddressThrowIfNotFound<DestroyZstdCompressorDelegate>("DestroyZstdCompressor");
                this.zstdCompressorCompress = this.GetProcAddressThrowIfNotFound<ZstdCompressorCompressDelegate>("ZstdCompressor_Compress");
                this.zstdCompressorCalculateMaxCompressedSize = this.GetProcAddressThrowIfNotFound<ZstdCompressorCalculateMaxCompressedSizeDelegate>("ZstdCompressor_CalculateMaxCompressedSize");
                this.zstdSupportHighLowBytePack = this.GetProcAddress<ZstdSupportHighLowBytePackDelegate>("ZstdSupport_HighLowBytePack");
                this.createZstdDecompressor = this.GetProcAddressThrowIfNotFound<CreateZstdDecompressorDelegate>("CreateZstdDecompressor");
                this.destroyZstdDecompressor = this.GetProcAddressThrowIfNotFound<DestroyZstdDecompressorDelegate>("DestroyZstdDecompressor");
                this.zstdDecompressorDecompress = this.GetProcAddressThrowIfNotFound<ZstdDecompressorDecompressDelegate>("ZstdDecompressor_Decompress");
                this.zstdDecompressorDetermineDecompressedSize = this.GetProcAddressThrowIfNotFound<ZstdDecompressorDetermineDecompressedSizeDelegate>("ZstdDecompressor_DetermineDecompressedSize");
                this.cracksToPolygon = this.GetProcAddressThrowIfNotFound<CracksToPolygonDelegate>("CracksToPolygon");
                this.createWicJpgXrEncoder = this.GetProcAddressThrowIfNotFound<CreateWicJpgXrEncoderDelegate>("CreateWicJpgXrEncoder");
                this.destroyWicJpgXrEncoder = this.GetProcAddressThrowIfNotFound<DestroyWicJpgXrEncoderDelegate>("DestroyWicJpgXrEncoder");
                this.wicJpgXrEncoderEncode = this.GetProcAddressThrowIfNotFound<WicJpgXrEncoderEncodeDelegate>("WicJpgXrEncoder_Encode");
                this.miscGenerateKeyForEve = this.GetProcAddressThrowIfNotFound<MiscGenerateKeyForEveDelegate>("Misc_GenerateKeyForEve");
                this.miscSafeMemCpy = this.GetProcAddressThrowIfNotFound<MiscSafeMemCpyDelegate>("Misc_SafeMemCpy");
                this.miscProbeMemory = this.GetProcAddressThrowIfNotFound<MiscProbeMemoryDelegate>("Misc_ProbeMemory");
                this.imagingFillBitonal = this.GetProcAddressThrowIfNotFound<ImagingFunctionsFillBitonalDelegate>("Imaging_FillBitonal");
                this.libTiffGetLastErrorMessage = this.GetProcAddress<LibTiff_GetLastErrorMessage>("LibTiff_GetLastErrorMessage");
                this.createLibTiffWriterHandle = this.GetProcAddressThrowIfNotFound<CreateLibTiffWriterHandleDelegate>("CreateLibTiffWriterHandle");
                this.destroyLibTiffWriterHandle = this.GetProcAddressThrowIfNotFound<DestroyLibTiffWriterHandleDelegate>("DestroyLibTiffWriterHandle");
                this.libTiffWriteEncodedStrip = this.GetProcAddressThrowIfNotFound<LibTiffWriter_WriteEncodedStripDelegate>("LibTiffWriter_WriteEncodedStrip");
                this.libTiffWriteRawStrip = this.GetProcAddressThrowIfNotFound<LibTiffWriter_WriteRawStripDelegate>("LibTiffWriter_WriteRawStrip");
                this.libTiffWriteEncodedTile = this.GetProcAddressThrowIfNotFound<LibTiffWriter_WriteEncodedTileDelegate>("LibTiffWriter_WriteEncodedTile");
                this.libTiffWriteRawTile = this.GetProcAddressThrowIfNotFound<LibTiffWriter_WriteRawTileDelegate>("LibTiffWriter_WriteRawTile");
                this.libTiffSetField = this.GetProcAddressThrowIfNotFound<LibTiffWriter_SetFieldDelegate>("LibTiffWriter_SetField");
                this.libTiffWriteDirectory = this.GetProcAddressThrowIfNotFound<LibTiffWriter_WriteDirectoryDelegate>("LibTiffWriter_WriteDirectory");
                this.libTiffClose = this.GetProcAddressThrowIfNotFound<LibTiffWriter_CloseDelegate>("LibTiffWriter_Close");
                this.libTiffDefaultStripSize = this.GetProcAddressThrowIfNotFound<LibTiffWriter_DefaultStripSizeDelegate>("LibTiffWriter_DefaultStripSize");
                this.libTiffFlush = this.GetProcAddressThrowIfNotFound<LibTiffWriter_FlushDelegate>("LibTiffWriter_Flush");
                this.libTiffComputeStrip = this.GetProcAddressThrowIfNotFound<LibTiffWriter_ComputeStripDelegate>("LibTiffWriter_ComputeStrip");
                this.libTiffComputeTile = this.GetProcAddress<LibTiffWriter_ComputeTileDelegate>("LibTiffWriter_ComputeTile");
                this.libTiffWriteCheckpointDirectory = this.GetProcAddressThrowIfNotFound<LibTiffWriter_CheckpointDirectoryDelegate>("LibTiffWriter_CheckpointDirectory");
                this.libTiffWriteRewriteDirectory = this.GetProcAddress<LibTiffWriter_RewriteDirectoryDelegate>("LibTiffWriter_RewriteDirectory");
                this.createLibTiffReaderHandle = this.GetProcAddressThrowIfNotFound<CreateLibTiffReaderHandleDelegate>("CreateLibTiffReaderHandle");
                this.destroyLibTiffReaderHandle = this.GetProcAddressThrowIfNotFound<DestroyLibTiffReaderHandleDelegate>("DestroyLibTiffReaderHandle");
                this.libTiffReaderTryGetField = this.GetProcAddressThrowIfNotFound<LibTiffReaderTryGetFieldDelegate>("LibTiffReader_TryGetField");
                this.libTiffReaderClose = this.GetProcAddressThrowIfNotFound<LibTiffReaderCloseDelegate>("LibTiffReader_Close");
                this.libTiffReaderGetIsTiled = this.GetProcAddressThrowIfNotFound<LibTiffReaderGetIsTiledDelegate>("LibTiffReader_GetIsTiled");
                this.libTiffReaderComputeStrip = this.GetProcAddressThrowIfNotFound<LibTiffReaderComputeStripDelegate>("LibTiffReader_ComputeStrip");
                this.libTiffReaderComputeTile = this.GetProcAddress<LibTiffReaderComputeTileDelegate>("LibTiffReader_ComputeTile");
                this.libTiffReaderGetPixelType = this.GetProcAddressThrowIfNotFound<LibTiffReaderGetPixelTypeDelegate>("LibTiffReader_GetPixelType");
                this.libTiffReaderSeek = this.GetProcAddressThrowIfNotFound<LibTiffReaderSeekDelegate>("LibTiffReader_Seek");
                this.libTiffReaderReadImage = this.GetProcAddress<LibTiffReaderReadImageDelegate>("LibTiffReader_ReadImage");
                this.createAndInitializeUrbWriterHandle = this.GetProcAddressThrowIfNotFound<CreateAndInitializeUrbWriterHandleDelegate>("CreateAndInitializeUrbWriterHandle");
                this.destroyUrbWriterHandle = this.GetProcAddressThrowIfNotFound<DestroyUrbWriterHandleDelegate>("DestroyUrbWriterHandle");
                this.urbWriterGetFileSizes = this.GetProcAddressThrowIfNotFound<UrbWriterGetFileSizesDelegate>("UrbWriterGetFileSizes");
                this.urbWriterTryAppendNoWait = this.GetProcAddressThrowIfNotFound<UrbWriterTryAppendNoWaitDelegate>("UrbWriterTryAppendNoWait");
                this.urbWriterAppendSync = this.GetProcAddressThrowIfNotFound<UrbWriterAppendSyncDelegate>("UrbWriterAppendSync");
                this.urbWriterOverwriteSync = this.GetProcAddressThrowIfNotFound<UrbWriterOverwriteSyncDelegate>("UrbWriterOverwriteSync");
                this.urbWriterFlush = this.GetProcAddressThrowIfNotFound<UrbWriterFlushDelegate>("UrbWriterFlush");
                this.urbWriterClose = this.GetProcAddressThrowIfNotFound<UrbWriterCloseDelegate>("UrbWriterClose");
                this.movieWriterEnumeratorGetClassInfo = this.GetProcAddressThrowIfNotFound<MovieWriterEnumeratorGetClassInfoDelegate>("MovieWriterEnumerator_GetClassInfo");
                this.movieWriterEnumeratorCreateInstance = this.GetProcAddressThrowIfNotFound<MovieWriterEnumeratorCreateInstanceDelegate>("MovieWriterEnumerator_CreateInstance");
                this.destroyMovieWriterHandle = this.GetProcAddressThrowIfNotFound<DestroyMovieWriterHandleDelegate>("MovieWriter_DestroyInstance");
                this.movieWriterInitialize = this.GetProcAddressThrowIfNotFound<MovieWriterInitializeDelegate>("MovieWriter_Initialize");
                this.movieWriterGetInfo = this.GetProcAddressThrowIfNotFound<MovieWriterGetInfoDelegate>("MovieWriter_GetInfo");
                this.movieWriterClose = this.GetProcAddressThrowIfNotFound<MovieWriterCloseDelegate>("MovieWriter_Close");
                this.movieWriterAddFrame = this.GetProcAddressThrowIfNotFound<MovieWriterAddFrameDelegate>("MovieWriter_AddFrame");
                this.lsmImportCreateInstance = this.GetProcAddressThrowIfNotFound<LsmImportCreateInstanceDelegate>("LSMImport_CreateInstance");
                this.lsmImportDestroyInstance = this.GetProcAddressThrowIfNotFound<LsmImportDestroyInstanceDelegate>("LSMImport_DestroyInstance");
                this.lsmImportOpen = this.GetProcAddressThrowIfNotFound<LsmImportOpenDelegate>("LSMImport_Open");
                this.lsmImportGetPixelTypeAndValidBitsPerPixel = this.GetProcAddressThrowIfNotFound<LsmImportGetPixelTypeAndValidBitsPerPixel>("LSMImport_GetPixelTypeAndValidBitsPerPixel");
                this.lsmImportGetInformation = this.GetProcAddressThrowIfNotFound<LsmImportGetInformationDelegate>("LSMImport_GetInformation");
                this.lsmImportGetDimensionsBounds = this.GetProcAddressThrowIfNotFound<LsmImportGetDimensionsBoundsDelegate>("LSMImport_GetDimensionBounds");
                this.lsmImportGetTileInfo = this.GetProcAddressThrowIfNotFound<LSMImport_GetTileInfoDelegate>("LSMImport_GetTileInfo");
                this.lsmImportGetSceneInfo = this.GetProcAddressThrowIfNotFound<LSMImport_GetSceneInfoDelegate>("LSMImport_GetSceneInfo");
                this.lsmImportReadImage = this.GetProcAddressThrowIfNotFound<LSMImport_ReadImageDelegate>("LSMImport_ReadImage");
                this.lsmImportGetThumbnail = this.GetProcAddressThrowIfNotFound<LSMImport_GetThumbnailDelegate>("LSMImport_GetThumbnail");
                this.lsmImportGetScalingInfo = this.GetProcAddressThrowIfNotFound<LSMImport_GetScalingInfoDelegate>("LSMImport_GetScalingInfo");
                this.lsmImportGetSubBlockMetadataInfo = this.GetProcAddressThrowIfNotFound<LSMImport_GetSubBlockMetadataInfoDelegate>("LSMImport_GetSubBlockMetadataInfo");
                this.lsmImportGetDisplaySettingsJson = this.GetProcAddressThrowIfNotFound<LSMImport_GetDisplaySettingsJsonDelegate>("LSMImport_GetDisplaySettingInfoAsJson");
                this.lsmImportGetDocumentMetadataJson = this.GetProcAddressThrowIfNotFound<LSMImport_GetDocumentMetadataJsonDelegate>("LSMImport_GetDocumentMetadataAsJson");
                this.tamperPreventionTamperCheck = this.GetProcAddressThrowIfNotFound<TamperPreventionTamperCheckDelegate>("DoInitialize");
                this.tamperPreventiontriggerFireAndForgetTamperCheck = this.GetProcAddressThrowIfNotFound<TamperPreventionTriggerFireAndForgetTamperCheckDelegate>("Cleanup");

                // The trampolines are stored in fields before their function pointers are taken,
                // so the delegates the pointers refer to stay reachable for the life of the
                // singleton.
                this.delegateWicJpgXrEncoderEncodeDeliverDataDelegate = WicJpgXrEncoderEncodeDeliverDataTrampoline;
                this.delegateMovieWriterGetDataDelegate = MovieWriterGetDataCallbackTrampoline;
                this.functionPointerWicJpgXrEncodeDeliverData = Marshal.GetFunctionPointerForDelegate(this.delegateWicJpgXrEncoderEncodeDeliverDataDelegate);
                this.functionPointerMovieWriterGetData = Marshal.GetFunctionPointerForDelegate(this.delegateMovieWriterGetDataDelegate);

                // Comes last because it calls through zstdGetCompressionConstants, which must
                // already be resolved. A nonzero native code here throws through ThrowIfError.
                this.RetrieveZstdCompressionConstants();
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the try block unloads the library and zeroes
                // dllHandle, so the instance behaves like a failed load: ThrowIfNotInitialized
                // rejects every later call even though some delegate fields were already assigned.
                // dllLoadErrorMsg is not updated here.
                NativeLibraryUtils.FreeLibrary(this.dllHandle);
                this.dllHandle = IntPtr.Zero;
                this.delegateWicJpgXrEncoderEncodeDeliverDataDelegate = null;
                this.delegateMovieWriterGetDataDelegate = null;
            }
        }

        /// <summary>
        /// Constructing the instance never fails because the library is absent. That is only
        /// reported when a method is called.
        /// </summary>
        public static NativeInterop Instance => NativeInteropInstance.Value;

        public int ZstdMaxCLevel => this.zstdMaximumCompressionLevel;

        public int ZstdMinCLevel => this.zstdMinimumCompressionLevel;

        public int ZstdDefaultCLevel => this.zstdDefaultCompressionLevel;

        /// <summary>
        /// Rejects zero as well as negatives: both 0 and -5 throw ArgumentOutOfRangeException
        /// carrying the value.
        /// </summary>
        private static void ThrowIfNegativeOrZero(int bufferSize, string argumentName)
        {
            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, bufferSize, "Buffer size must be greater than zero.");
            }
        }

        /// <summary>
        /// The pointer overload only tests for IntPtr.Zero and throws ArgumentNullException. Any
        /// nonzero address passes, so nothing is known about the buffer's size.
        /// </summary>
        private static void ThrowIfNegativeOrZero(IntPtr buffer, string argumentName)
        {
            if (buffer == IntPtr.Zero)
            {
                throw new ArgumentNullException(argumentName, "Buffer must not be null.");
            }
        }

        /// <summary>
        /// For native calls that fill no error block, such as the tamper check and cleanup. The
        /// error block is zero-filled, so the InteropException carries the code but no message
        /// text.
        /// </summary>
        private static void ThrowIfError(int errorCode)
        {
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(errorCode, in errorInformation);
        }

        /// <summary>
        /// Does nothing for code 0. Otherwise Message is read as ANSI up to its first zero byte,
        /// and dword_parameter is attached as AdditionalDwordParameter only when
        /// dword_parameter_valid is set.
        /// </summary>
        private static unsafe void ThrowIfError(int errorCode, in ZenlelioNativeErrorInformation errorInformationInterop)
        {
            if (errorCode != 0)
            {
                fixed (byte* message = errorInformationInterop.Message)
                {
                    string errorMessage = Marshal.PtrToStringAnsi(new IntPtr(message)) ?? "<null>";
                    if (errorInformationInterop.dword_parameter_valid)
                    {
                        throw new InteropException(errorCode, errorMessage) { AdditionalDwordParameter = errorInformationInterop.dword_parameter };
                    }

                    throw new InteropException(errorCode, errorMessage);
                }
            }
        }

        private static string GetDllName()
        {
            return "ZenlelioNative.dll";
        }

        /// <summary>
        /// Returns null instead of throwing when the export is absent, which is what makes the
        /// optional entry points in the constructor possible. A found pointer is wrapped as a
        /// delegate of type T, whose calling convention comes from T's attribute.
        /// </summary>
        private T GetProcAddress<T>(string name) where T : Delegate
        {
            IntPtr functionPointer = NativeLibraryUtils.GetProcAddress(this.dllHandle, name);
            if (functionPointer == IntPtr.Zero)
            {
                return default;
            }

            return (T)Marshal.GetDelegateForFunctionPointer(functionPointer, typeof(T));
        }

        /// <summary>
        /// Gate at the top of every public method. Without it a failed load would surface as a
        /// NullReferenceException on a null delegate instead of this descriptive message.
        /// </summary>
        private void ThrowIfNotInitialized()
        {
            if (this.dllHandle == IntPtr.Zero)
            {
                throw new InvalidOperationException("NativeInterop is not operational, DLL \"" + GetDllName() + "\" could not be loaded. Debug-info: " + (dllLoadErrorMsg ?? "<not available>"));
            }
        }

        /// <summary>
        /// Copies the three levels into fields once, so the level properties need no native call
        /// afterwards.
        /// </summary>
        private unsafe void RetrieveZstdCompressionConstants()
        {
            ZstdCompressionConstantsInterop constants = default;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.zstdGetCompressionConstants(&constants, &errorInformation), in errorInformation);
            this.zstdMaximumCompressionLevel = constants.maximum_compression_level;
            this.zstdMinimumCompressionLevel = constants.minimum_compression_level;
            this.zstdDefaultCompressionLevel = constants.default_compression_level;
        }

        /// <summary>
        /// Passes a zeroed ZstdCompressorCreationOptionsInterop, so every creation option is left
        /// at its zero value. The returned handle must later go to DestroyZstdCompressor.
        /// </summary>
        public unsafe IntPtr CreateZstdCompressor()
        {
            this.ThrowIfNotInitialized();
            ZstdCompressorCreationOptionsInterop options = default;
            ZenlelioNativeErrorInformation errorInformation = default;
            IntPtr handle = IntPtr.Zero;
            ThrowIfError(this.createZstdCompressor(&options, &handle, &errorInformation), in errorInformation);
            return handle;
        }

        public unsafe void DestroyZstdCompressor(IntPtr handleCompressor)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.destroyZstdCompressor(handleCompressor, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// Asks the native side for the worst-case output size for dataSize input bytes. Callers
        /// can use it to size the buffer passed to ZstdCompressorCompress.
        /// </summary>
        public unsafe ulong ZstdCompressorCalculateMaxCompressedSize(IntPtr handleCompressor, ulong dataSize)
        {
            this.ThrowIfNotInitialized();
            ulong maxCompressedSize = 0;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.zstdCompressorCalculateMaxCompressedSize(handleCompressor, dataSize, &maxCompressedSize, &errorInformation), in errorInformation);
            return maxCompressedSize;
        }

        /// <summary>
        /// Thin pass-through: source, size and destination reach the native call unchanged, and
        /// only the return code is checked.
        /// </summary>
        public unsafe void ZstdSupportHighLowBytePack(IntPtr source, nuint size, IntPtr destination)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.zstdSupportHighLowBytePack(source, size, destination, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// Returns the number of bytes written to compressedData. A destination smaller than the
        /// native side needs comes back as an InteropException from ThrowIfError.
        /// </summary>
        public unsafe ulong ZstdCompressorCompress(IntPtr handleCompressor, IntPtr srcData, ulong sizeSrcData, IntPtr compressedData, ulong compressedDataSize, string options)
        {
            this.ThrowIfNotInitialized();
            ulong compressedSize = 0;
            ZenlelioNativeErrorInformation errorInformation = default;
            int returnCode;
            if (string.IsNullOrEmpty(options))
            {
                returnCode = this.zstdCompressorCompress(handleCompressor, srcData, sizeSrcData, compressedData, compressedDataSize, IntPtr.Zero, &compressedSize, &errorInformation);
            }
            else
            {
                // Null or empty options send IntPtr.Zero. Otherwise the string gets a terminating
                // zero and is encoded as UTF-8, so five ASCII characters become a 6-byte pinned
                // buffer that is valid only during the call.
                fixed (byte* optionsUtf8 = Encoding.UTF8.GetBytes(options + "\0"))
                {
                    returnCode = this.zstdCompressorCompress(handleCompressor, srcData, sizeSrcData, compressedData, compressedDataSize, new IntPtr(optionsUtf8), &compressedSize, &errorInformation);
                }
            }

            ThrowIfError(returnCode, in errorInformation);
            return compressedSize;
        }

        public unsafe IntPtr CreateZstdDecompressor()
        {
            this.ThrowIfNotInitialized();
            ZstdDecompressorCreationOptionsInterop options = default;
            ZenlelioNativeErrorInformation errorInformation = default;
            IntPtr handle = IntPtr.Zero;
            ThrowIfError(this.createZstdDecompressor(&options, &handle, &errorInformation), in errorInformation);
            return handle;
        }

        public unsafe void DestroyZstdDecompressor(IntPtr handleDecompressor)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.destroyZstdDecompressor(handleDecompressor, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// Returns the byte count the native side reports in decompressedDataActualSizeOut, which
        /// can be below sizeDecompressedData.
        /// </summary>
        public unsafe nuint ZstdDecompressorDecompress(IntPtr handleDecompressor, IntPtr compressedData, nuint sizeCompressedData, IntPtr decompressedData, nuint sizeDecompressedData)
        {
            this.ThrowIfNotInitialized();
            nuint actualSize = 0;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.zstdDecompressorDecompress(handleDecompressor, compressedData, sizeCompressedData, decompressedData, sizeDecompressedData, &actualSize, &errorInformation), in errorInformation);
            return actualSize;
        }

        /// <summary>
        /// Reads the size recorded in the compressed frame. When the frame records none, the native
        /// code 400 (ZstdContentSizeUnknown) reaches the caller as an InteropException.
        /// </summary>
        public unsafe ulong ZstdDecompressorDetermineDecompressedSize(IntPtr handleDecompressor, IntPtr compressedData, nuint sizeCompressedData)
        {
            this.ThrowIfNotInitialized();
            ulong decompressedSize = 0;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.zstdDecompressorDetermineDecompressedSize(handleDecompressor, compressedData, sizeCompressedData, &decompressedSize, &errorInformation), in errorInformation);
            return decompressedSize;
        }

        /// <summary>
        /// Pins cracks and polygonPoints for the whole call; a null array or empty span pins to a
        /// null pointer. polygonPointsCount, not the span length, is the capacity the native side
        /// is told about. The bool result is the native result flag.
        /// </summary>
        public unsafe bool CracksToPolygon(ushort[] cracks, uint cracksCount, in PointDouble start, double bmPixelWidthScale, double bmPixelHeightScale, double offsetX, double offsetY, Span<Point> polygonPoints, uint polygonPointsCount, ref uint polygonPointsUsed)
        {
            this.ThrowIfNotInitialized();
            fixed (ushort* cracksPointer = cracks)
            fixed (Point* polygonPointsPointer = polygonPoints)
            {
                uint pointsUsed = 0;
                // Convert.ToInt32 rounds to the nearest integer with ties to even, so a start of
                // (2.5, 3.5) becomes (2, 4). Values outside the int range throw OverflowException.
                PointInt32Interop startInterop = new PointInt32Interop { X = Convert.ToInt32(start.X), Y = Convert.ToInt32(start.Y) };
                int result = 0;
                ZenlelioNativeErrorInformation errorInformation = default;
                ThrowIfError(
                    this.cracksToPolygon(new IntPtr(cracksPointer), cracksCount, &startInterop, bmPixelWidthScale, bmPixelHeightScale, offsetX, offsetY, new IntPtr(polygonPointsPointer), polygonPointsCount, &pointsUsed, &result, &errorInformation),
                    in errorInformation);
                // Runs only after ThrowIfError passes, so on an exception the caller's
                // polygonPointsUsed keeps its previous value.
                polygonPointsUsed = pointsUsed;
                return result != 0;
            }
        }

        public unsafe IntPtr CreateWicJpgXrCompressor()
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            IntPtr handle = IntPtr.Zero;
            ThrowIfError(this.createWicJpgXrEncoder(&handle, &errorInformation), in errorInformation);
            return handle;
        }

        public unsafe void DestroyWicJpgXrCompressor(IntPtr handleCompressor)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.destroyWicJpgXrEncoder(handleCompressor, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// The GCHandle keeps actionCompleted alive and travels to native code as userParameter1.
        /// The deliver-data trampoline turns it back into the delegate and forwards each data and
        /// size pair.
        /// </summary>
        public unsafe void WicJpgXrCompressorEncode(IntPtr handleWicJpgXrCompressor, PixelType pixelType, IntPtr data, int width, int height, int stride, bool lossless, float quality, Action<IntPtr, int> actionCompleted)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            GCHandle actionHandle = GCHandle.Alloc(actionCompleted);
            try
            {
                ThrowIfError(
                    this.wicJpgXrEncoderEncode(handleWicJpgXrCompressor, (int)pixelType, data, width, height, stride, lossless, quality, this.functionPointerWicJpgXrEncodeDeliverData, GCHandle.ToIntPtr(actionHandle), IntPtr.Zero, &errorInformation),
                    in errorInformation);
            }
            finally
            {
                // Freed as soon as the native call returns, so the action can only be resolved by
                // deliveries made during the encode call.
                actionHandle.Free();
            }
        }

        /// <summary>
        /// Starts with a 4444-byte buffer and lets the native side report the needed size through
        /// size.
        /// </summary>
        public unsafe byte[] GenerateKeyForEve()
        {
            this.ThrowIfNotInitialized();
            byte[] key = new byte[4444];
            int size = key.Length;
            int returnCode;
            fixed (byte* keyPointer = key)
            {
                returnCode = this.miscGenerateKeyForEve(new IntPtr(keyPointer), &size);
            }

            // On code 300 the array is grown or shrunk to the size the first call reported. For
            // example, if it reports 6000, the second call gets a 6000-byte buffer. A nonzero code
            // from the second call throws an InteropException without message text.
            if (returnCode == ZenlelioNativeErrorCodeOutputBufferHasInsufficientSize)
            {
                Array.Resize(ref key, size);
                fixed (byte* keyPointer = key)
                {
                    returnCode = this.miscGenerateKeyForEve(new IntPtr(keyPointer), &size);
                }

                if (returnCode != 0)
                {
                    throw new InteropException(returnCode, string.Empty);
                }
            }

            // Trims the array to the final size value. A 4444-byte buffer comes back as 1024 bytes
            // if the native call left 1024 in size.
            Array.Resize(ref key, size);
            return key;
        }

        /// <summary>
        /// Both pointers must be nonzero. The native copy reports faults as return codes instead of
        /// crashing, and those codes are turned into InteropException messages below.
        /// </summary>
        public void SafeMemCpy(IntPtr source, IntPtr destination, IntPtr size)
        {
            this.ThrowIfNotInitialized();
            if (source == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (destination == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // IntPtr is signed, so a size above nint.MaxValue reads as negative here and is
            // rejected before the native call.
            if ((nint)size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            int returnCode = this.miscSafeMemCpy(source, destination, size);
            if (returnCode == ZenlelioNativeErrorCodeOK)
            {
                return;
            }

            // Codes 550 to 552 get specific messages, and any other nonzero code gets the generic
            // one. All of them throw with the original code.
            string message = returnCode switch
            {
                ZenlelioNativeErrorCodeSafeMemCpyAccessViolationWriting => "Access violation while writing to destination.",
                ZenlelioNativeErrorCodeSafeMemCpyAccessViolationReading => "Access violation while reading from source.",
                ZenlelioNativeErrorCodeSafeMemCpyAccessViolationUnspecified => "Access violation with unspecified cause.",
                _ => "Unspecified error during safe memory copy.",
            };

            throw new InteropException(returnCode, message);
        }

        /// <summary>
        /// Returns true when the whole range passes the probe and false for the three probe-failure
        /// codes. Only unexpected codes throw, so an inaccessible range is an ordinary false
        /// result.
        /// </summary>
        public bool ProbeMemory(IntPtr address, IntPtr size, bool probeForReadAndWrite)
        {
            this.ThrowIfNotInitialized();
            if ((nint)size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            // probeForReadAndWrite becomes mode byte 1; false becomes 0.
            int returnCode = this.miscProbeMemory(address, size, (byte)(probeForReadAndWrite ? 1 : 0));
            switch (returnCode)
            {
                case ZenlelioNativeErrorCodeOK:
                    return true;
                case ZenlelioNativeErrorCodeProbeMemoryErrorReading:
                case ZenlelioNativeErrorCodeProbeMemoryErrorWriting:
                case ZenlelioNativeErrorCodeProbeMemoryErrorUnspecified:
                    return false;
                default:
                    throw new InteropException(returnCode, "Error during memory probing.");
            }
        }

        /// <summary>
        /// All geometry values go to the native side unchanged, and any range checking happens
        /// there, reported through the error block.
        /// </summary>
        public unsafe void FillBitonal(IntPtr data, int stride, int width, int height, int rectX, int rectY, int rectWidth, int rectHeight, bool value)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.imagingFillBitonal(data, stride, width, height, rectX, rectY, rectWidth, rectHeight, value, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// The native side allocates the message. The finally block frees it with
        /// ZenlelioNative_FreeMemory after the ANSI copy, even if ThrowIfError throws.
        /// </summary>
        public unsafe string LibTiffGetLastErrorMessage()
        {
            this.ThrowIfNotInitialized();
            IntPtr errorMessage = IntPtr.Zero;
            try
            {
                ZenlelioNativeErrorInformation errorInformation = default;
                ThrowIfError(this.libTiffGetLastErrorMessage(&errorMessage, &errorInformation), in errorInformation);
                return Marshal.PtrToStringAnsi(errorMessage) ?? string.Empty;
            }
            finally
            {
                if (errorMessage != IntPtr.Zero)
                {
                    this.zenlelioNativeFreeMemory(errorMessage);
                }
            }
        }

        /// <summary>
        /// Both strings are converted to CoTaskMem UTF-8 copies before the call. The finally block
        /// frees them whether the create call succeeds or throws, so they must not be needed after
        /// the call.
        /// </summary>
        public unsafe IntPtr CreateLibTiffWriter(string fileName, string mode)
        {
            this.ThrowIfNotInitialized();
            ArgumentNullException.ThrowIfNull(fileName);
            ArgumentNullException.ThrowIfNull(mode);
            ZenlelioNativeErrorInformation errorInformation = default;
            CreateLibTiffWriterOptionsInterop options = default;
            options.FileName = MarshalUtf8.StringToCoTaskMemUTF8(fileName);
            options.Mode = MarshalUtf8.StringToCoTaskMemUTF8(mode);
            try
            {
                IntPtr handle = IntPtr.Zero;
                ThrowIfError(this.createLibTiffWriterHandle(&options, &handle, &errorInformation), in errorInformation);
                return handle;
            }
            finally
            {
                // Runs even when ThrowIfError throws, so a failed create does not leave the two
                // CoTaskMem copies behind.
                Marshal.FreeCoTaskMem(options.FileName);
                Marshal.FreeCoTaskMem(options.Mode);
            }
        }

        public unsafe void DestroyLibTiffWriter(IntPtr handleLibTiffWriter)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.destroyLibTiffWriterHandle(handleLibTiffWriter, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// The four strip and tile writers share one pattern: reject a non-positive size or a zero
        /// buffer, call the native writer, and return the native result value after ThrowIfError
        /// has passed.
        /// </summary>
        public unsafe int LibTiffWriterWriteEncodedStrip(IntPtr handleLibTiffWriter, int stripNo, IntPtr buffer, int bufferSize)
        {
            this.ThrowIfNotInitialized();
            ThrowIfNegativeOrZero(bufferSize, nameof(bufferSize));
            ThrowIfNegativeOrZero(buffer, nameof(buffer));
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffWriteEncodedStrip(handleLibTiffWriter, stripNo, buffer, bufferSize, &result, &errorInformation), in errorInformation);
            return result;
        }

        public unsafe int LibTiffWriterWriteRawStrip(IntPtr handleLibTiffWriter, int stripNo, IntPtr buffer, int bufferSize)
        {
            this.ThrowIfNotInitialized();
            ThrowIfNegativeOrZero(bufferSize, nameof(bufferSize));
            ThrowIfNegativeOrZero(buffer, nameof(buffer));
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffWriteRawStrip(handleLibTiffWriter, stripNo, buffer, bufferSize, &result, &errorInformation), in errorInformation);
            return result;
        }

        public unsafe int LibTiffWriterWriteEncodedTile(IntPtr handleLibTiffWriter, int tileNo, IntPtr buffer, int bufferSize)
        {
            this.ThrowIfNotInitialized();
            ThrowIfNegativeOrZero(bufferSize, nameof(bufferSize));
            ThrowIfNegativeOrZero(buffer, nameof(buffer));
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffWriteEncodedTile(handleLibTiffWriter, tileNo, buffer, bufferSize, &result, &errorInformation), in errorInformation);
            return result;
        }

        public unsafe int LibTiffWriterWriteRawTile(IntPtr handleLibTiffWriter, int tileNo, IntPtr buffer, int bufferSize)
        {
            this.ThrowIfNotInitialized();
            ThrowIfNegativeOrZero(bufferSize, nameof(bufferSize));
            ThrowIfNegativeOrZero(buffer, nameof(buffer));
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffWriteRawTile(handleLibTiffWriter, tileNo, buffer, bufferSize, &result, &errorInformation), in errorInformation);
            return result;
        }

        /// <summary>
        /// Accepts one to three values per tag. Each is converted by ObjectToTagDataVariantInterop,
        /// so an unsupported element type throws ArgumentException.
        /// </summary>
        public unsafe int LibTiffWriterSetField(IntPtr handleLibTiffWriter, int tag, params object[] value)
        {
            TiffTagDataVariantInterop[] dataVariants = null;
            int result;
            try
            {
                switch (value.Length)
                {
                    case 1:
                        dataVariants = new[] { ObjectToTagDataVariantInterop(value[0]) };
                        break;
                    case 2:
                        dataVariants = new[] { ObjectToTagDataVariantInterop(value[0]), ObjectToTagDataVariantInterop(value[1]) };
                        break;
                    case 3:
                        dataVariants = new[] { ObjectToTagDataVariantInterop(value[0]), ObjectToTagDataVariantInterop(value[1]), ObjectToTagDataVariantInterop(value[2]) };
                        break;
                }

                // Zero or more than three values leave dataVariants null and end here with
                // InvalidOperationException. Nothing has been allocated yet on that path.
                if (dataVariants == null)
                {
                    throw new InvalidOperationException("Unsupported number of arguments for LibTiffWriterSetField");
                }

                int setFieldResult;
                ZenlelioNativeErrorInformation errorInformation = default;
                fixed (TiffTagDataVariantInterop* dataVariantsPointer = dataVariants)
                {
                    ThrowIfError(this.libTiffSetField(handleLibTiffWriter, tag, dataVariantsPointer, (uint)dataVariants.Length, &setFieldResult, &errorInformation), in errorInformation);
                }

                result = setFieldResult;
            }
            finally
            {
                // Frees every CoTaskMem string the conversion created, both strings and byte
                // arrays, after the native call or after a failure in it. Int and floating
                // variants own no memory.
                if (dataVariants != null)
                {
                    foreach (TiffTagDataVariantInterop dataVariant in dataVariants)
                    {
                        if (dataVariant.dataType == TiffTagDataType.ZeroTerminatedAnsiString)
                        {
                            Marshal.FreeCoTaskMem(dataVariant.zeroTerminatedAnsiString);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the native result value. A negative or zero result is handed back to the caller,
        /// not turned into an exception; only a nonzero return code throws.
        /// </summary>
        public unsafe int LibTiffWriterWriteDirectory(IntPtr handleLibTiffWriter)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffWriteDirectory(handleLibTiffWriter, &result, &errorInformation), in errorInformation);
            return result;
        }

        public unsafe void LibTiffWriterClose(IntPtr handleLibTiffWriter)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffClose(handleLibTiffWriter, &errorInformation), in errorInformation);
        }

        public unsafe int LibTiffWriterDefaultStripSize(IntPtr handleLibTiffWriter, int request)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffDefaultStripSize(handleLibTiffWriter, request, &result, &errorInformation), in errorInformation);
            return result;
        }

        public unsafe int LibTiffWriterFlush(IntPtr handleLibTiffWriter)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffFlush(handleLibTiffWriter, &result, &errorInformation), in errorInformation);
            return result;
        }

        /// <summary>
        /// row and sample are passed straight through, and the returned value is the native strip
        /// index.
        /// </summary>
        public unsafe int LibTiffWriterComputeStrip(IntPtr handleLibTiffWriter, int row, short sample)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffComputeStrip(handleLibTiffWriter, row, sample, &result, &errorInformation), in errorInformation);
            return result;
        }

        /// <summary>
        /// Uses the optional writer compute-tile export. If that export was absent, the delegate is
        /// null and this call throws NullReferenceException.
        /// </summary>
        public unsafe int LibTiffWriterComputeTile(IntPtr handleLibTiffWriter, int x, int y, int z, short sample)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffComputeTile(handleLibTiffWriter, x, y, z, sample, &result, &errorInformation), in errorInformation);
            return result;
        }

        public unsafe int LibTiffWriterCheckpointDirectory(IntPtr handleLibTiffWriter)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffWriteCheckpointDirectory(handleLibTiffWriter, &result, &errorInformation), in errorInformation);
            return result;
        }

        public unsafe int LibTiffWriterRewriteDirectory(IntPtr handleLibTiffWriter)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffWriteRewriteDirectory(handleLibTiffWriter, &result, &errorInformation), in errorInformation);
            return result;
        }

        /// <summary>
        /// Same ownership rule as CreateLibTiffWriter: the UTF-8 file name lives in CoTaskMem only
        /// until the create call returns.
        /// </summary>
        public unsafe IntPtr CreateLibTiffReader(string fileName)
        {
            this.ThrowIfNotInitialized();
            ArgumentNullException.ThrowIfNull(fileName);
            ZenlelioNativeErrorInformation errorInformation = default;
            CreateLibTiffReaderOptionsInterop options = default;
            options.FileName = MarshalUtf8.StringToCoTaskMemUTF8(fileName);
            try
            {
                IntPtr handle = IntPtr.Zero;
                ThrowIfError(this.createLibTiffReaderHandle(&options, &handle, &errorInformation), in errorInformation);
                return handle;
            }
            finally
            {
                Marshal.FreeCoTaskMem(options.FileName);
            }
        }

        public unsafe void DestroyLibTiffReader(IntPtr handleLibTiffReader)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.destroyLibTiffReaderHandle(handleLibTiffReader, &errorInformation), in errorInformation);
        }

        public unsafe void LibTiffReaderClose(IntPtr handleLibTiffReader)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffReaderClose(handleLibTiffReader, &errorInformation), in errorInformation);
        }

        public unsafe int LibTiffReaderComputeStrip(IntPtr handleLibTiffReader, int row, short sample)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffReaderComputeStrip(handleLibTiffReader, row, sample, &result, &errorInformation), in errorInformation);
            return result;
        }

        public unsafe int LibTiffReaderComputeTile(IntPtr handleLibTiffReader, int x, int y, int z, short sample)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffReaderComputeTile(handleLibTiffReader, x, y, z, sample, &result, &errorInformation), in errorInformation);
            return result;
        }

        /// <summary>
        /// Any nonzero is_tiled value reads as true.
        /// </summary>
        public unsafe bool LibTiffReaderGetIsTiled(IntPtr handleLibTiffReader)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            int isTiled;
            ThrowIfError(this.libTiffReaderGetIsTiled(handleLibTiffReader, &isTiled, &errorInformation), in errorInformation);
            return isTiled != 0;
        }

        /// <summary>
        /// int.MinValue from the native side means no pixel type could be determined and is
        /// returned as null. Any other value is cast to PixelType without a range check.
        /// </summary>
        public unsafe PixelType? LibTiffReaderGetPixelType(IntPtr handleLibTiffReader)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            int pixelType;
            ThrowIfError(this.libTiffReaderGetPixelType(handleLibTiffReader, &pixelType, &errorInformation), in errorInformation);
            if (pixelType == int.MinValue)
            {
                return null;
            }

            return (PixelType)pixelType;
        }

        public unsafe void LibTiffReaderSeek(IntPtr handleLibTiffReader, int dirNo)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.libTiffReaderSeek(handleLibTiffReader, dirNo, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// A zero result means the tag is absent: field becomes null and the method returns false.
        /// Otherwise field receives an int, a float, a double, or whatever
        /// GetZeroTerminatedStringAsBytes returns for strings.
        /// </summary>
        public unsafe bool LibTiffReaderTryGetField(IntPtr handleLibTiffReader, int tag, out object field)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            TiffTagDataVariantInterop dataVariant = default;
            int result;
            ThrowIfError(this.libTiffReaderTryGetField(handleLibTiffReader, tag, &dataVariant, &result, &errorInformation), in errorInformation);
            if (result == 0)
            {
                field = null;
                return false;
            }

            switch (dataVariant.dataType)
            {
                // The native string is read first and then released with Marshal.FreeCoTaskMem,
                // which is what the variant's ownership note requires of the caller.
                case TiffTagDataType.ZeroTerminatedAnsiString:
                    field = Utilities.GetZeroTerminatedStringAsBytes(dataVariant.zeroTerminatedAnsiString);
                    Marshal.FreeCoTaskMem(dataVariant.zeroTerminatedAnsiString);
                    break;
                case TiffTagDataType.Int32:
                    field = dataVariant.int32Value;
                    break;
                case TiffTagDataType.Float:
                    field = dataVariant.floatValue;
                    break;
                case TiffTagDataType.Double:
                    field = dataVariant.doubleValue;
                    break;
                default:
                    throw new InvalidOperationException($"Unsupported data type: {dataVariant.dataType}");
            }

            return true;
        }

        /// <summary>
        /// Copies the caller's buffer description into the int-only interop struct. Buffer size,
        /// width, height and stride must all fit in 32 bits here.
        /// </summary>
        public unsafe void LibTiffReaderReadImage(IntPtr handleLibTiffReader, in LibTiffReadImageInfo readImageInfo)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            LibTiffReadImageInfoInterop readImageInfoInterop = default;
            readImageInfoInterop.ptr_buffer = readImageInfo.PtrBuffer;
            readImageInfoInterop.size_buffer = readImageInfo.SizeBuffer;
            readImageInfoInterop.width = readImageInfo.Width;
            readImageInfoInterop.height = readImageInfo.Height;
            readImageInfoInterop.line_stride = readImageInfo.LineStride;
            readImageInfoInterop.pixel_type = (int)readImageInfo.PixelType;
            ThrowIfError(this.libTiffReaderReadImage(handleLibTiffReader, &readImageInfoInterop, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// The boolean and size options are copied into the interop struct before pinning, and only
        /// the file name needs pinning.
        /// </summary>
        public unsafe IntPtr CreateAndInitializeUrbWriter(UrbWriterCreationOptions options)
        {
            this.ThrowIfNotInitialized();
            UrbCreateOptionsInterop optionsInterop = new UrbCreateOptionsInterop
            {
                overwrite_existing = options.OverwriteExisting,
                share_write = options.ShareWrite,
                share_read = options.ShareRead,
                increase_writer_thread_priority = options.IncreaseWriterThreadPriority,
                write_out_size = options.WriteOutSize,
                ring_buffer_size = options.RingBufferSize,
                sector_size = options.SectorSize,
            };

            // A null Filename pins to a null pointer. The pointer is only valid inside this block,
            // and the handle is returned from within it.
            fixed (char* filename = options.Filename)
            {
                optionsInterop.filename = new IntPtr(filename);
                ZenlelioNativeErrorInformation errorInformation = default;
                IntPtr handle = IntPtr.Zero;
                ThrowIfError(this.createAndInitializeUrbWriterHandle(&optionsInterop, &handle, &errorInformation), in errorInformation);
                return handle;
            }
        }

        public unsafe void DestroyUrbWriterHandle(IntPtr urbWriterObjectHandle)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.destroyUrbWriterHandle(urbWriterObjectHandle, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// The native call writes straight into both fields of the local struct, which is then
        /// returned by value.
        /// </summary>
        public unsafe UrbWriterFileSizes UrbWriterGetFileSizes(IntPtr urbWriterObjectHandle)
        {
            this.ThrowIfNotInitialized();
            UrbWriterFileSizes fileSizes = default;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.urbWriterGetFileSizes(urbWriterObjectHandle, &fileSizes.FileSize, &fileSizes.FileSizeOnDisk, &errorInformation), in errorInformation);
            return fileSizes;
        }

        /// <summary>
        /// Returns the native flag as a bool. false means the append was not taken; it is not an
        /// error, since only a nonzero return code throws.
        /// </summary>
        public unsafe bool UrbWriterTryAppendNoWait(IntPtr urbWriterObjectHandle, ulong offset, IntPtr data, uint size)
        {
            this.ThrowIfNotInitialized();
            int result;
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.urbWriterTryAppendNoWait(urbWriterObjectHandle, offset, data.ToPointer(), size, &result, &errorInformation), in errorInformation);
            return result != 0;
        }

        public unsafe void UrbWriterAppendSync(IntPtr urbWriterObjectHandle, ulong offset, IntPtr data, uint size)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.urbWriterAppendSync(urbWriterObjectHandle, offset, data.ToPointer(), size, &errorInformation), in errorInformation);
        }

        public unsafe void UrbWriterOverwriteSync(IntPtr urbWriterObjectHandle, ulong offset, IntPtr data, uint size)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.urbWriterOverwriteSync(urbWriterObjectHandle, offset, data.ToPointer(), size, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// doOsFlush is sent as the int 1 or 0.
        /// </summary>
        public unsafe void UrbWriterFlush(IntPtr urbWriterObjectHandle, bool doOsFlush)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.urbWriterFlush(urbWriterObjectHandle, doOsFlush ? 1 : 0, &errorInformation), in errorInformation);
        }

        public unsafe void UrbWriterClose(IntPtr urbWriterObjectHandle)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.urbWriterClose(urbWriterObjectHandle, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// Index out of range (code 4) ends the enumeration with false and a default info. Every
        /// other nonzero code throws. Callers can enumerate writer classes by increasing index from
        /// 0 until false comes back.
        /// </summary>
        public unsafe bool TryGetMovieWriterInfo(int index, out MovieWriterClassInfo movieWriterClassInfo)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            MovieWriterClassInfoInterop classInfo = default;
            int returnCode = this.movieWriterEnumeratorGetClassInfo(index, &classInfo, &errorInformation);
            if (returnCode == ZenlelioNativeErrorCodeIndexOutOfRange)
            {
                movieWriterClassInfo = default;
                return false;
            }

            ThrowIfError(returnCode, in errorInformation);
            movieWriterClassInfo = this.ConvertToMovieWriterClassInfoAndFreeMemory(&classInfo);
            return true;
        }

        /// <summary>
        /// The Guid is sent as its 16-byte ToByteArray form. Code 5 (UnknownClass) gives null
        /// instead of an exception, so a missing writer class is a normal outcome.
        /// </summary>
        public unsafe IntPtr? CreateMovieWriterObject(in Guid guid)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            IntPtr movieWriterObject = IntPtr.Zero;
            int returnCode;
            fixed (byte* guidBytes = guid.ToByteArray())
            {
                returnCode = this.movieWriterEnumeratorCreateInstance(new IntPtr(guidBytes), 16, &movieWriterObject, &errorInformation);
            }

            if (returnCode == ZenlelioNativeErrorCodeUnknownClass)
            {
                return null;
            }

            ThrowIfError(returnCode, in errorInformation);
            return movieWriterObject;
        }

        public unsafe MovieWriterInfo MovieWriterGetInfo(IntPtr movieWriterHandle)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            MovieWriterInfoInterop info = default;
            ThrowIfError(this.movieWriterGetInfo(movieWriterHandle, &info, &errorInformation), in errorInformation);
            return this.ConvertToMovieWriterInfoAndFreeMemory(&info);
        }

        /// <summary>
        /// The options are built before pinning; the file name pointer is added inside the fixed
        /// block just before the native call.
        /// </summary>
        public unsafe void MovieWriterInitialize(IntPtr movieWriterHandle, MovieWriterInitOptions initOptions)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            MovieWriterInitOptionsInterop options = new MovieWriterInitOptionsInterop
            {
                width = initOptions.Width,
                height = initOptions.Height,
                frame_duration = initOptions.FrameDuration,
                overwrite_existing_file = (byte)(initOptions.OverwriteExistingFile ? 1 : 0),
            };

            // Only the MovieWriterInitOptionsQuality subtype carries a quality; every other
            // options object sends -1.
            if (initOptions is MovieWriterInitOptionsQuality qualityOptions)
            {
                options.quality = qualityOptions.Quality;
            }
            else
            {
                options.quality = -1;
            }

            int returnCode;
            // The UTF-16 file name is pinned only around MovieWriter_Initialize. A null FileName
            // pins to a null pointer.
            fixed (char* fileName = initOptions.FileName)
            {
                options.filename = new IntPtr(fileName);
                returnCode = this.movieWriterInitialize(movieWriterHandle, &options, &errorInformation);
            }

            ThrowIfError(returnCode, in errorInformation);
        }

        public unsafe void MovieWriterClose(IntPtr movieWriterHandle)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.movieWriterClose(movieWriterHandle, &errorInformation), in errorInformation);
        }

        public unsafe void DestroyMovieWriter(IntPtr movieWriterHandle)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.destroyMovieWriterHandle(movieWriterHandle, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// Allocates two GCHandles so the GetData trampoline can recover the bitmap source and the
        /// user callback while the native writer pulls frame data. Both are freed after the call,
        /// so the callback is usable only during this AddFrame call.
        /// </summary>
        public unsafe AddFrameReturnValue MovieWriterAddFrame(IntPtr movieWriterHandle, MovieWriterAddFrameInfo addFrameInfo)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            MovieWriterAddFrameInfoInterop addFrameInfoInterop = default;
            addFrameInfoInterop.time_stamp = addFrameInfo.Timestamp;
            addFrameInfoInterop.resize_mode = (byte)addFrameInfo.ResizeMode;
            addFrameInfoInterop.getDataCallbackPointer = this.functionPointerMovieWriterGetData;
            GCHandle bitmapSourceHandle = GCHandle.Alloc(addFrameInfo.BitmapSourceObject);
            GCHandle getDataCallbackHandle = GCHandle.Alloc(addFrameInfo.GetDataCallback);
            try
            {
                addFrameInfoInterop.bitmap_source_object = GCHandle.ToIntPtr(bitmapSourceHandle);
                addFrameInfoInterop.getDataCallbackUserparameter = GCHandle.ToIntPtr(getDataCallbackHandle);
                // Preset to -1 so a call that leaves it untouched falls into the default branch
                // and throws instead of reporting success.
                int result = -1;
                ThrowIfError(this.movieWriterAddFrame(movieWriterHandle, &addFrameInfoInterop, &result, &errorInformation), in errorInformation);
                switch (result)
                {
                    case MovieWriterAddFrameReturnValueOK:
                        return AddFrameReturnValue.AddFrameOK;
                    case MovieWriterAddFrameReturnValueOutOfMemory:
                        return AddFrameReturnValue.AddFrameOutOfMemory;
                    default:
                        throw new InvalidOperationException($"Unknown result from MovieWriterAddFrame: {result}");
                }
            }
            finally
            {
                // Both handles are freed even when ThrowIfError or the unknown-result branch
                // throws.
                bitmapSourceHandle.Free();
                getDataCallbackHandle.Free();
            }
        }

        /// <summary>
        /// The returned handle is the instance that the open, query and read calls below expect,
        /// and it is released with DestroyLsmImporter.
        /// </summary>
        public unsafe IntPtr CreateLsmImporter()
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            IntPtr handle = IntPtr.Zero;
            ThrowIfError(this.lsmImportCreateInstance(&handle, &errorInformation), in errorInformation);
            return handle;
        }

        /// <summary>
        /// Unlike the other wrappers, a failure here throws InvalidOperationException with the
        /// native message text rather than InteropException, so the error code is not kept.
        /// </summary>
        public unsafe void DestroyLsmImporter(IntPtr handleLsmImporter)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            if (this.lsmImportDestroyInstance(handleLsmImporter, &errorInformation) != 0)
            {
                throw new InvalidOperationException("Error destroying LSM importer: " + Marshal.PtrToStringAnsi((IntPtr)errorInformation.Message));
            }
        }

        /// <summary>
        /// The file name is passed as a pinned UTF-16 pointer inside the open-info struct and is
        /// valid only during LSMImport_Open. loadOnDemand becomes delay_full_load 1.
        /// </summary>
        public unsafe void LsmImporterOpenFile(IntPtr handleLsmImporter, string fileName, bool loadOnDemand)
        {
            this.ThrowIfNotInitialized();
            ArgumentNullException.ThrowIfNull(fileName);
            ZenlelioNativeErrorInformation errorInformation = default;
            int returnCode;
            fixed (char* fileNamePointer = fileName)
            {
                LsmImportOpenInfoInterop openInfo = new LsmImportOpenInfoInterop
                {
                    FileName = new IntPtr(fileNamePointer),
                    delay_full_load = (byte)(loadOnDemand ? 1 : 0),
                };
                returnCode = this.lsmImportOpen(handleLsmImporter, &openInfo, &errorInformation);
            }

            ThrowIfError(returnCode, in errorInformation);
        }

        /// <summary>
        /// Builds ExtentAndDimensionBounds from the image width and height plus bounds converted by
        /// DimensionBoundsFromLsmImportDimensionBoundsInterop.
        /// </summary>
        public unsafe ExtentAndDimensionBounds LsmImporterGetBounds(IntPtr handleLsmImporter)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            LsmImportDimensionBoundsInterop dimensionBounds = default;
            ThrowIfError(this.lsmImportGetDimensionsBounds(handleLsmImporter, &dimensionBounds, &errorInformation), in errorInformation);
            return new ExtentAndDimensionBounds(dimensionBounds.image_width, dimensionBounds.image_height, DimensionBoundsFromLsmImportDimensionBoundsInterop(in dimensionBounds.bounds));
        }

        public unsafe LsmImportBasicInformation LsmImporterGetBasicInformation(IntPtr handleLsmImporter)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            LsmImportBasicInformationInterop basicInformation = default;
            ThrowIfError(this.lsmImportGetInformation(handleLsmImporter, &basicInformation, &errorInformation), in errorInformation);
            return new LsmImportBasicInformation
            {
                IsMultiTile = basicInformation.is_multi_tile != 0,
                IsMultiPositionImage = basicInformation.is_multi_position_image != 0,
            };
        }

        /// <summary>
        /// channelNo is passed through unchecked, and the native side reports an invalid channel
        /// through the error block.
        /// </summary>
        public unsafe LsmImportPixelTypeAndValidBitsPerPixel LsmImporterGetPixelTypeAndValidBitsPerPixel(IntPtr handleLsmImporter, int channelNo)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            LsmImportPixelTypeAndValidBitsPerPixelInterop pixelTypeInfo = default;
            ThrowIfError(this.lsmImportGetPixelTypeAndValidBitsPerPixel(handleLsmImporter, channelNo, &pixelTypeInfo, &errorInformation), in errorInformation);
            return new LsmImportPixelTypeAndValidBitsPerPixel
            {
                ValidBitsPerPixel = pixelTypeInfo.valid_bits_per_pixel,
                PixelType = (PixelType)pixelTypeInfo.pixel_type,
            };
        }

        /// <summary>
        /// A zero native result means there is no tile with that number: tileInfo is default and
        /// the method returns false. Callers can walk tiles from 0 until false.
        /// </summary>
        public unsafe bool LsmImportTryGetTileInfo(IntPtr handleLsmImporter, int tileNo, out LSMTileInfo tileInfo)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            LsmImportTileInfoInterop tileInfoInterop = default;
            int result;
            ThrowIfError(this.lsmImportGetTileInfo(handleLsmImporter, tileNo, &tileInfoInterop, &result, &errorInformation), in errorInformation);
            if (result == 0)
            {
                tileInfo = default;
                return false;
            }

            tileInfo = new LSMTileInfo
            {
                StartX = tileInfoInterop.start_x,
                StartY = tileInfoInterop.start_y,
                Width = tileInfoInterop.width,
                Height = tileInfoInterop.height,
                LsmMIndex = tileInfoInterop.lsm_m_index,
            };
            return true;
        }

        public unsafe List<LSMSceneInfo> LsmImportGetSceneInformation(IntPtr handleLsmImporter)
        {
            this.ThrowIfNotInitialized();
            LsmImportSceneInfoInterop* sceneInfos = null;
            try
            {
                ZenlelioNativeErrorInformation errorInformation = default;
                int count;
                // The native side allocates the scene array and returns its count. The finally
                // block releases it with ZenlelioNative_FreeMemory even if the copy loop throws.
                ThrowIfError(this.lsmImportGetSceneInfo(handleLsmImporter, &sceneInfos, &count, &errorInformation), in errorInformation);
                // The native count sizes the list. A negative count would make the List
                // constructor throw ArgumentOutOfRangeException, and the finally block still frees
                // the array.
                List<LSMSceneInfo> scenes = new List<LSMSceneInfo>(count);
                for (int i = 0; i < count; i++)
                {
                    LsmImportSceneInfoInterop* sceneInfo = sceneInfos + i;
                    scenes.Add(new LSMSceneInfo
                    {
                        StartX = sceneInfo->start_x,
                        StartY = sceneInfo->start_y,
                        StagePosX = sceneInfo->stage_position_x,
                        StagePosY = sceneInfo->stage_position_y,
                    });
                }

                return scenes;
            }
            finally
            {
                if (sceneInfos != null)
                {
                    this.zenlelioNativeFreeMemory(new IntPtr(sceneInfos));
                }
            }
        }

        /// <summary>
        /// Every field is copied one to one. The coordinates T, Z, C, S, R, I, H and M select the
        /// plane to read, and PtrBuffer with SizeBuffer is where the native side writes it.
        /// </summary>
        public unsafe void LsmImportReadImage(IntPtr handleLsmImporter, in LSMReadImageInfo readImageInfo)
        {
            this.ThrowIfNotInitialized();
            LsmImportReadImageInfoInterop readImageInfoInterop = new LsmImportReadImageInfoInterop
            {
                PtrBuffer = readImageInfo.PtrBuffer,
                SizeBuffer = readImageInfo.SizeBuffer,
                Width = readImageInfo.Width,
                Height = readImageInfo.Height,
                LinePitch = readImageInfo.LinePitch,
                PixelType = (int)readImageInfo.PixelType,
                T = readImageInfo.T,
                Z = readImageInfo.Z,
                C = readImageInfo.C,
                S = readImageInfo.S,
                R = readImageInfo.R,
                I = readImageInfo.I,
                H = readImageInfo.H,
                M = readImageInfo.M,
            };
            ZenlelioNativeErrorInformation errorInformation = default;
            ThrowIfError(this.lsmImportReadImage(handleLsmImporter, &readImageInfoInterop, &errorInformation), in errorInformation);
        }

        /// <summary>
        /// The native side allocates the thumbnail pixels. They are copied into a managed array and
        /// the native buffer is freed in finally, also when ThrowIfError throws after an
        /// allocation.
        /// </summary>
        public unsafe LsmImportThumbnailBitmapInfo LsmImportGetThumbnail(IntPtr handleLsmImporter, string filename)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            LsmImportThumbnailInfoInterop thumbnailInfo = default;
            try
            {
                int returnCode;
                fixed (char* filenamePointer = filename)
                {
                    returnCode = this.lsmImportGetThumbnail(handleLsmImporter, new IntPtr(filenamePointer), &thumbnailInfo, &errorInformation);
                }

                ThrowIfError(returnCode, in errorInformation);
                // stride times height bytes, for example stride 300 and height 100 give 30,000
                // bytes. Width is not in the product because each row already spans stride bytes.
                byte[] bitmap = new byte[thumbnailInfo.stride * thumbnailInfo.height];
                Marshal.Copy(thumbnailInfo.PtrBuffer, bitmap, 0, bitmap.Length);
                return new LsmImportThumbnailBitmapInfo
                {
                    Bitmap = bitmap,
                    Width = thumbnailInfo.width,
                    Height = thumbnailInfo.height,
                    Stride = thumbnailInfo.stride,
                };
            }
            finally
            {
                if (thumbnailInfo.PtrBuffer != IntPtr.Zero)
                {
                    this.zenlelioNativeFreeMemory(thumbnailInfo.PtrBuffer);
                }
            }
        }

        public unsafe LSMScalingInfo LsmImportGetScalingInfo(IntPtr handleLsmImporter)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            LsmImportScalingInfoInterop scalingInfo = default;
            ThrowIfError(this.lsmImportGetScalingInfo(handleLsmImporter, &scalingInfo, &errorInformation), in errorInformation);
            return new LSMScalingInfo
            {
                ScaleX = scalingInfo.scale_x,
                ScaleY = scalingInfo.scale_y,
                ScaleZ = scalingInfo.scale_z,
            };
        }

        /// <summary>
        /// A null z or t is sent as int.MinValue. A NaN focus position or timestamp from the native
        /// side leaves that property of the returned struct at its default.
        /// </summary>
        public unsafe LSMSubBlockMetadataInfo LsmImportGetSubBlockMetadataInfo(IntPtr handleLsmImporter, int? z, int? t)
        {
            this.ThrowIfNotInitialized();
            ZenlelioNativeErrorInformation errorInformation = default;
            LsmImportSubBlockInfoInterop subBlockInfo = default;
            ThrowIfError(
                this.lsmImportGetSubBlockMetadataInfo(handleLsmImporter, z.GetValueOrDefault(int.MinValue), t.GetValueOrDefault(int.MinValue), &subBlockInfo, &errorInformation),
                in errorInformation);
            LSMSubBlockMetadataInfo metadataInfo = default;
            if (!double.IsNaN(subBlockInfo.focus_position))
            {
                metadataInfo.FocusPosition = subBlockInfo.focus_position;
            }

            if (!double.IsNaN(subBlockInfo.time_stamp))
            {
                metadataInfo.AcquisitionTime = subBlockInfo.time_stamp;
            }

            return metadataInfo;
        }

        /// <summary>
        /// The JSON arrives as a native UTF-8 buffer that is decoded and then freed with
        /// ZenlelioNative_FreeMemory in finally, even if decoding or ThrowIfError throws.
        /// </summary>
        public unsafe string LSMImportGetDisplaySettingsJson(IntPtr handleLsmImporter)
        {
            this.ThrowIfNotInitialized();
            IntPtr utf8Json = IntPtr.Zero;
            try
            {
                ZenlelioNativeErrorInformation errorInformation = default;
                ThrowIfError(this.lsmImportGetDisplaySettingsJson(handleLsmImporter, &utf8Json, &errorInformation), in errorInformation);
                return MarshalUtf8.PtrToStringUTF8(utf8Json) ?? string.Empty;
            }
            finally
            {
                if (utf8Json != IntPtr.Zero)
                {
                    this.zenlelioNativeFreeMemory(utf8Json);
                }
            }
        }

        public unsafe string LSMImportGetDocumentMetadataJson(IntPtr handleLsmImporter)
        {
            this.ThrowIfNotInitialized();
            IntPtr utf8Json = IntPtr.Zero;
            try
            {
                ZenlelioNativeErrorInformation errorInformation = default;
                ThrowIfError(this.lsmImportGetDocumentMetadataJson(handleLsmImporter, &utf8Json, &errorInformation), in errorInformation);
                // Same ownership rule as the display settings: decode the UTF-8, then free it with
                // ZenlelioNative_FreeMemory.
                return MarshalUtf8.PtrToStringUTF8(utf8Json) ?? string.Empty;
            }
            finally
            {
                if (utf8Json != IntPtr.Zero)
                {
                    this.zenlelioNativeFreeMemory(utf8Json);
                }
            }
        }

        /// <summary>
        /// The file names go to the native check as a pinned UTF-16 string. On code 0 the native
        /// result flag is returned; any other code becomes an InteropException without message
        /// text, because this entry point fills no error block.
        /// </summary>
        public unsafe bool Initialize(string filenames, bool terminateApplication)
        {
            this.ThrowIfNotInitialized();
            ArgumentNullException.ThrowIfNull(filenames);
            int returnCode;
            bool result = false;
            fixed (char* filenamesPointer = filenames)
            {
                returnCode = this.tamperPreventionTamperCheck(filenamesPointer, terminateApplication, &result);
            }

            if (returnCode == 0)
            {
                return result;
            }

            ThrowIfError(returnCode);
            return false;
        }

        /// <summary>
        /// Same UTF-16 pinning as Initialize. The call returns only a code, and a nonzero code
        /// throws without message text.
        /// </summary>
        public unsafe void Cleanup(string filenames)
        {
            this.ThrowIfNotInitialized();
            ArgumentNullException.ThrowIfNull(filenames);
            int returnCode;
            fixed (char* filenamesPointer = filenames)
            {
                returnCode = this.tamperPreventiontriggerFireAndForgetTamperCheck(filenamesPointer);
            }

            ThrowIfError(returnCode);
        }

        /// <summary>
        /// Resolves userParameter1, the GCHandle from WicJpgXrCompressorEncode, back to the Action
        /// and forwards data and size. userParameter2 is not read, and a null action makes the
        /// delivery do nothing.
        /// </summary>
        private static void WicJpgXrEncoderEncodeDeliverDataTrampoline(IntPtr userParameter1, IntPtr userParameter2, IntPtr data, int size)
        {
            ((Action<IntPtr, int>)GCHandle.FromIntPtr(userParameter1).Target)?.Invoke(data, size);
        }

        /// <summary>
        /// Runs on whatever thread the native writer calls from. It rebuilds the managed callback
        /// info from the interop struct and resolves both GCHandles that MovieWriterAddFrame
        /// allocated.
        /// </summary>
        private static unsafe int MovieWriterGetDataCallbackTrampoline(IntPtr callbackInfoIntPtr, IntPtr userParameter)
        {
            MovieWriterGetDataCallbackInfo callbackInfo = new MovieWriterGetDataCallbackInfo();
            MovieWriterGetDataCallbackInfoInterop* callbackInfoInterop = (MovieWriterGetDataCallbackInfoInterop*)callbackInfoIntPtr.ToPointer();
            callbackInfo.BitmapSourceObject = GCHandle.FromIntPtr(callbackInfoInterop->bitmap_source_object).Target;
            callbackInfo.PBuffer = callbackInfoInterop->pBuffer;
            callbackInfo.BufferSize = callbackInfoInterop->buffersize;
            callbackInfo.MediaSampleWidth = callbackInfoInterop->mediaSampleWidth;
            callbackInfo.MediaSampleHeight = callbackInfoInterop->mediaSampleHeight;
            callbackInfo.Bmtype = (MovieWriterGetDataCallbackInfo.BitmapType)callbackInfoInterop->bmtype;
            callbackInfo.Width = callbackInfoInterop->width;
            callbackInfo.Height = callbackInfoInterop->height;
            callbackInfo.Pitch = callbackInfoInterop->pitch;

            // A null GetDataCallback, or a target of any other type, returns 1 without invoking
            // anything.
            if (GCHandle.FromIntPtr(userParameter).Target is not Action<MovieWriterGetDataCallbackInfo> getDataCallback)
            {
                return 1;
            }

            try
            {
                getDataCallback(callbackInfo);
                return 0;
            }
            catch (Exception)
            {
                // Any exception from the user callback becomes return code 1 instead of unwinding
                // into the native caller.
                return 1;
            }
        }

        /// <summary>
        /// Strings become CoTaskMem UTF-8 copies tagged as ZeroTerminatedAnsiString. The caller
        /// owns that memory, which is why LibTiffWriterSetField frees it after the native call.
        /// Boxed types other than int, string, byte[], double and float throw ArgumentException.
        /// </summary>
        private static TiffTagDataVariantInterop ObjectToTagDataVariantInterop(object o)
        {
            TiffTagDataVariantInterop dataVariant = default;
            switch (o)
            {
                case int intValue:
                    dataVariant.dataType = TiffTagDataType.Int32;
                    dataVariant.int32Value = intValue;
                    break;
                case string stringValue:
                    dataVariant.dataType = TiffTagDataType.ZeroTerminatedAnsiString;
                    dataVariant.zeroTerminatedAnsiString = MarshalUtf8.StringToCoTaskMemUTF8(stringValue);
                    break;
                // Copies the bytes unchanged and appends a zero. For example, 3 bytes produce a
                // 4-byte allocation with 0 at offset 3. Any zero already inside the array ends the
                // string early on the native side.
                case byte[] bytes:
                    dataVariant.dataType = TiffTagDataType.ZeroTerminatedAnsiString;
                    dataVariant.zeroTerminatedAnsiString = Marshal.AllocCoTaskMem(bytes.Length + 1);
                    Marshal.Copy(bytes, 0, dataVariant.zeroTerminatedAnsiString, bytes.Length);
                    Marshal.WriteByte(dataVariant.zeroTerminatedAnsiString, bytes.Length, 0);
                    break;
                case double doubleValue:
                    dataVariant.dataType = TiffTagDataType.Double;
                    dataVariant.doubleValue = doubleValue;
                    break;
                case float floatValue:
                    dataVariant.dataType = TiffTagDataType.Float;
                    dataVariant.floatValue = floatValue;
                    break;
                default:
                    throw new ArgumentException("Unsupported type for TiffTagDataVariantInterop");
            }

            return dataVariant;
        }

        /// <summary>
        /// Maps the native byte 1, 2 or 3 to the matching MovieAspectRatio. Any other value,
        /// including 0, throws ArgumentException.
        /// </summary>
        private static MovieAspectRatio ByteToMovieAspectRatio(byte aspectRatio)
        {
            switch (aspectRatio)
            {
                case 1:
                    return MovieAspectRatio.FourByThree;
                case 2:
                    return MovieAspectRatio.SixteenByNine;
                case 3:
                    return MovieAspectRatio.SquarePixels;
                default:
                    throw new ArgumentException("Unsupported aspect ratio");
            }
        }

        /// <summary>
        /// The native suggested extension is read as UTF-16 and then freed with
        /// ZenlelioNative_FreeMemory. The finally block frees it even if reading fails.
        /// </summary>
        private unsafe MovieWriterInfo ConvertToMovieWriterInfoAndFreeMemory(MovieWriterInfoInterop* movieWriterInfoInterop)
        {
            try
            {
                return new MovieWriterInfo
                {
                    SuggestedExtension = Marshal.PtrToStringUni(movieWriterInfoInterop->suggested_extension) ?? string.Empty,
                };
            }
            finally
            {
                this.zenlelioNativeFreeMemory(movieWriterInfoInterop->suggested_extension);
            }
        }
    }
}
