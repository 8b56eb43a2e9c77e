/*
 * Declares the managed side of the native ipl-capi library: P/Invoke signatures, the option
 * structs they marshal, status and flag enums, and the callback delegates that native code calls.
 * Devices, images, buffers, builders and result lists cross the boundary only as untyped IntPtr
 * handles, which one call returns and later calls take as arguments. Most entry points return an
 * IplError code, which HandleResult turns into a .NET exception carrying the text read through
 * iplGetLastErrorMessage. The static constructor rejects 32-bit processes before any static member
 * of Interop runs, and the 8-byte pointer offsets in IplConvolutionInfo depend on that.
 */
using System;
using System.Runtime.InteropServices;

namespace calnera.ipl
{
  internal class Interop
  {
    /// <summary>
    /// A class rather than a struct, so passing it by value to iplTraceBuilderSetSomaProvider
    /// marshals a pointer to a sequential copy of Count and the two delegates, which become native
    /// function pointers. That pointer does not keep the delegates alive. The instance and its
    /// delegates must stay referenced for as long as native code may call them, or the garbage
    /// collector can reclaim them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class IplSomaProvider
    {
      /// <summary>
      /// Marshalled as an unsigned 32-bit value, so only non-negative counts are meaningful. It is
      /// the only size information in this struct next to the two pointer-taking callbacks.
      /// </summary>
      [MarshalAs(UnmanagedType.U4)]
      public int Count;
      public GetLabelImageDelegate GetLabelImage;
      public GetCentroidsDelegate GetCentroids;
    }

    /// <summary>
    /// Called from native code through the function pointer stored in IplSomaProvider. Winapi
    /// selects the platform default convention, and a 64-bit process has a single native
    /// convention.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal unsafe delegate void GetCentroidsDelegate(float* centroids);

    /// <summary>
    /// Receives six integers x, y, z, w, h, d and a label pointer that carries no length. The bool
    /// return is marshalled as a 4-byte Win32 BOOL, the default for delegates.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal unsafe delegate bool GetLabelImageDelegate(int x, int y, int z, int w, int h, int d, uint* labels);

    /// <summary>
    /// Resolved by the runtime's native library search on the first call to any extern below. If
    /// the library cannot be found, DllNotFoundException is thrown at that call, not when the type
    /// loads.
    /// </summary>
    private const string LibraryName = "ipl-capi.dll";

    /// <summary>
    /// Runs once, before the first use of any static member of Interop, including the extern
    /// methods. Its exception is wrapped in a TypeInitializationException and rethrown on every
    /// later access, so no binding here can be called in a 32-bit process.
    /// </summary>
    static Interop()
    {
      if (!Environment.Is64BitProcess)
        throw new PlatformNotSupportedException("ipl can only be used in a 64bit process.");
    }

    /// <summary>
    /// Reads the message again on each access. PtrToStringAnsi copies the native ANSI text into a
    /// new managed string and returns null for a null pointer. The native buffer is not freed here.
    /// </summary>
    internal static string LastError => Marshal.PtrToStringAnsi(iplGetLastErrorMessage());

    /// <summary>
    /// Maps a status code to an exception type. For example, IPL_ERROR_OUT_OF_RANGE (3) becomes
    /// ArgumentOutOfRangeException with the native message. IPL_SUCCESS, IPL_FAILED and any value
    /// outside the enum fall out of the switch and return normally, so only codes 2 through 7
    /// throw. LastError is read only inside a throwing case, so a successful result costs no extra
    /// native call.
    /// </summary>
    internal static void HandleResult(IplError result)
    {
      switch (result)
      {
        case IplError.IPL_ERROR_CANCELED:
          throw new OperationCanceledException(LastError);
        case IplError.IPL_ERROR_CUDA:
          throw new CudaException(LastError);
        case IplError.IPL_ERROR_INVALID_VALUE:
          throw new ArgumentException(LastError);
        case IplError.IPL_ERROR_OUT_OF_RANGE:
          throw new ArgumentOutOfRangeException(LastError);
        case IplError.IPL_ERROR_OUT_OF_MEMORY:
          throw new OutOfMemoryException(LastError);
        case IplError.IPL_ERROR_UNEXPECTED:
          // Uses the general ExternalException from System.Runtime.InteropServices for the
          // catch-all native code.
          throw new ExternalException(LastError);
      }
    }

    /// <summary>
    /// Returns the size in bytes for the four element types handled here: byte 1, ushort 2, uint 4,
    /// float 4. Each typeof comparison is checked in turn, and any other T, including int or
    /// double, throws NotSupportedException. For example, 100 float elements scale to 100 *
    /// SizeOf&lt;float&gt;() = 400 bytes.
    /// </summary>
    internal static int SizeOf<T>()
    {
      if (typeof(T) == typeof(byte))
        return sizeof(byte);
      if (typeof(T) == typeof(ushort))
        return sizeof(ushort);
      if (typeof(T) == typeof(uint))
        return sizeof(uint);
      if (typeof(T) == typeof(float))
        return sizeof(float);
      throw new NotSupportedException("Invalid buffer type.");
    }

    #region GENERAL

    /// <summary>
    /// The externs return this enum directly as a 32-bit integer, so every value must match the
    /// native status code exactly.
    /// </summary>
    internal enum IplError
    {
      IPL_SUCCESS = 0,
      IPL_FAILED = 1,
      IPL_ERROR_INVALID_VALUE = 2,
      IPL_ERROR_OUT_OF_RANGE = 3,
      IPL_ERROR_CUDA = 4,
      IPL_ERROR_OUT_OF_MEMORY = 5,
      IPL_ERROR_CANCELED = 6,
      IPL_ERROR_UNEXPECTED = 7
    }

    /// <summary>
    /// Bit flags combined with |. For example, PLANE_WISE | PIXEL_SIZE_AWARE is 3. Struct fields of
    /// this type are marshalled as U4.
    /// </summary>
    [Flags]
    internal enum IplProcessingFlags
    {
      IPL_PROCESSING_FLAG_NONE = 0,
      IPL_PROCESSING_FLAG_PLANE_WISE = 1,
      IPL_PROCESSING_FLAG_PIXEL_SIZE_AWARE = 2
    }

    /// <summary>
    /// Sequential layout: a 4-byte Ordinal followed by an inline Name buffer. With the struct's
    /// default ANSI character set the buffer is 256 bytes, and ByValTStr keeps at most 255
    /// characters plus the terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplCudaDeviceProperties
    {
      public int Ordinal;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string Name;
    }

    /// <summary>
    /// Verbose is a bool, which in a marshalled struct occupies 4 bytes as a Win32 BOOL. The native
    /// struct must reserve a 4-byte field there.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplDeviceCreateInfo
    {
      public DeviceType DeviceType;
      [MarshalAs(UnmanagedType.U4)] public int DeviceOrdinal;
      public bool Verbose;
    }

    /// <summary>
    /// Used both as input to iplImageCreate and as output from iplImageGetInfo, so one layout
    /// describes both requests and existing images. The four sizes are unsigned 32-bit values, and
    /// Staging is a 4-byte BOOL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplImageCreateInfo
    {
      [MarshalAs(UnmanagedType.U4)] public int Width;
      [MarshalAs(UnmanagedType.U4)] public int Height;
      [MarshalAs(UnmanagedType.U4)] public int Depth;
      [MarshalAs(UnmanagedType.U4)] public int Channels;
      public PixelType PixelType;
      public bool Staging;
    }

    /// <summary>
    /// Shared by iplBufferCreate and iplBufferGetInfo. Count and Stride are unsigned 32-bit values,
    /// and Staging is a 4-byte BOOL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplBufferCreateInfo
    {
      [MarshalAs(UnmanagedType.U4)] public int Count;
      [MarshalAs(UnmanagedType.U4)] public int Stride;
      public bool Staging;
    }

    [DllImport(LibraryName, EntryPoint = "iplGetVersionNumber", CharSet = CharSet.Ansi)]
    internal static extern int iplGetVersionNumber();

    /// <summary>
    /// Returned as a raw pointer rather than a string. A string return type would make the
    /// marshaller free the native buffer with CoTaskMemFree after copying it.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplGetVersionString", CharSet = CharSet.Ansi)]
    internal static extern IntPtr iplGetVersionString();

    /// <summary>
    /// Read only through LastError, for the same reason that this returns an IntPtr and not a
    /// string.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplGetLastErrorMessage", CharSet = CharSet.Ansi)]
    internal static extern IntPtr iplGetLastErrorMessage();

    /// <summary>
    /// The struct holds a string, so the array is not blittable and is copied both ways. [In, Out]
    /// makes the marshaller copy native writes back into it. numDevices is reported separately from
    /// numProperties, so it is not tied to the array length.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplGetCudaDeviceProperties", CharSet = CharSet.Ansi)]
    internal static extern IplError iplGetCudaDeviceProperties(
      [Out] [In] IplCudaDeviceProperties[] properties,
      uint numProperties,
      out uint numDevices);

    /// <summary>
    /// Handles are untyped IntPtr values, so nothing in these three signatures stops a handle of
    /// the wrong kind from being passed.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplRetain", CharSet = CharSet.Ansi)]
    internal static extern void iplRetain(IntPtr obj);

    /// <summary>
    /// The native result is a 4-byte BOOL, marshalled to bool.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplRelease", CharSet = CharSet.Ansi)]
    internal static extern bool iplRelease(IntPtr obj);

    [DllImport(LibraryName, EntryPoint = "iplGetRefCount", CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.U4)]
    internal static extern int iplGetRefCount(IntPtr obj);

    /// <summary>
    /// The device handle written here is the first argument of the image, buffer, filter and
    /// algorithm entry points below. [In] ref passes a pointer to the options without copying
    /// anything back.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplDeviceCreate", CharSet = CharSet.Ansi)]
    internal static extern IplError iplDeviceCreate(
      [In] ref IplDeviceCreateInfo info,
      out IntPtr device);

    [DllImport(LibraryName, EntryPoint = "iplImageCreate", CharSet = CharSet.Ansi)]
    internal static extern IplError iplImageCreate(
      IntPtr device,
      [In] ref IplImageCreateInfo createInfo,
      out IntPtr image);

    [DllImport(LibraryName, EntryPoint = "iplBufferCreate", CharSet = CharSet.Ansi)]
    internal static extern IplError iplBufferCreate(
      IntPtr device,
      [In] ref IplBufferCreateInfo createInfo,
      out IntPtr buffer);

    /// <summary>
    /// Reports the amount as an unsigned 64-bit value, so large device memory sizes do not
    /// overflow.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplDeviceGetAvailableMemory", CharSet = CharSet.Ansi)]
    internal static extern IplError iplDeviceGetAvailableMemory(
      IntPtr device,
      out ulong freeMemory);

    #endregion

    #region IMAGE

    [DllImport(LibraryName, EntryPoint = "iplImageGetInfo", CharSet = CharSet.Ansi)]
    internal static extern IplError iplImageGetInfo(
      IntPtr image,
      out IplImageCreateInfo createInfo);

    [DllImport(LibraryName, EntryPoint = "iplImageMap", CharSet = CharSet.Ansi)]
    internal static extern IplError iplImageMap(
      IntPtr image,
      int channel,
      out MappedData mappedData);

    [DllImport(LibraryName, EntryPoint = "iplImageUnmap", CharSet = CharSet.Ansi)]
    internal static extern IplError iplImageUnmap(
      IntPtr image,
      int channel);

    [DllImport(LibraryName, EntryPoint = "iplImageSetChannelToZero", CharSet = CharSet.Ansi)]
    internal static extern IplError iplImageSetChannelToZero(
      IntPtr image,
      int channel);

    /// <summary>
    /// pixels is a raw pointer with no length, so the native side has only w, h and d to bound its
    /// copy. The caller must supply memory for that whole region. For example, a 64 x 64 x 1 region
    /// of ushort elements needs 8192 bytes.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplImageRead", CharSet = CharSet.Ansi)]
    internal static unsafe extern IplError iplImageRead(
      IntPtr image,
      int channel,
      int x,
      int y,
      int z,
      [MarshalAs(UnmanagedType.U4)] int w,
      [MarshalAs(UnmanagedType.U4)] int h,
      [MarshalAs(UnmanagedType.U4)] int d,
      void* pixels);

    /// <summary>
    /// Takes the same region arguments and the same unbounded pointer as iplImageRead.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplImageWrite", CharSet = CharSet.Ansi)]
    internal static unsafe extern IplError iplImageWrite(
      IntPtr image,
      int channel,
      int x,
      int y,
      int z,
      [MarshalAs(UnmanagedType.U4)] int w,
      [MarshalAs(UnmanagedType.U4)] int h,
      [MarshalAs(UnmanagedType.U4)] int d,
      void* pixels);

    /// <summary>
    /// resized is passed in as an existing image handle, not returned through out, so it must be
    /// created before this call.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplImageResize", CharSet = CharSet.Ansi)]
    internal static extern IplError iplImageResize(
      IntPtr image,
      IntPtr resized,
      ResizeMode mode);

    #endregion

    #region BUFFER

    [DllImport(LibraryName, EntryPoint = "iplBufferGetInfo", CharSet = CharSet.Ansi)]
    internal static extern IplError iplBufferGetInfo(
      IntPtr buffer,
      out IplBufferCreateInfo createInfo);

    [DllImport(LibraryName, EntryPoint = "iplBufferMap", CharSet = CharSet.Ansi)]
    internal static extern IplError iplBufferMap(
      IntPtr buffer,
      out MappedData mappedData);

    [DllImport(LibraryName, EntryPoint = "iplBufferUnmap", CharSet = CharSet.Ansi)]
    internal static extern IplError iplBufferUnmap(
      IntPtr buffer);

    /// <summary>
    /// offset and size are unsigned 32-bit values. The pointer carries no length, so the memory
    /// behind it must be at least as large as size describes.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplBufferRead", CharSet = CharSet.Ansi)]
    internal static unsafe extern IplError iplBufferRead(
      IntPtr buffer,
      [MarshalAs(UnmanagedType.U4)] int offset,
      [MarshalAs(UnmanagedType.U4)] int size,
      void* pixels);

    /// <summary>
    /// Same argument rules as iplBufferRead.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplBufferWrite", CharSet = CharSet.Ansi)]
    internal static unsafe extern IplError iplBufferWrite(
      IntPtr buffer,
      [MarshalAs(UnmanagedType.U4)] int offset,
      [MarshalAs(UnmanagedType.U4)] int size,
      void* pixels);

    #endregion

    #region FILTER

    /// <summary>
    /// Stored in the 4 bytes at offset 24 of IplConvolutionInfo. The values must match the native
    /// numbering.
    /// </summary>
    internal enum IplConvolutionType
    {
      IPL_CONVOLUTION_TYPE_GAUSSIAN = 0,
      IPL_CONVOLUTION_TYPE_GAUSSIAN_GRADIENT = 1,
      IPL_CONVOLUTION_TYPE_GAUSSIAN_GRADIENT_MAGNITUDE = 2,
      IPL_CONVOLUTION_TYPE_DIFFERENCE_OF_GAUSSIAN = 3,
      IPL_CONVOLUTION_TYPE_LAPLACIAN_OF_GAUSSIAN = 4,
      IPL_CONVOLUTION_TYPE_HESSIAN_OF_GAUSSIAN = 5,
      IPL_CONVOLUTION_TYPE_STRUCTURE_TENSOR = 6,
      IPL_CONVOLUTION_TYPE_HESSIAN_OF_GAUSSIAN_EIGENVALUES = 7,
      IPL_CONVOLUTION_TYPE_HESSIAN_OF_GAUSSIAN_NORM = 8,
      IPL_CONVOLUTION_TYPE_STRUCTURE_TENSOR_EIGENVALUES = 9,
      IPL_CONVOLUTION_TYPE_VESSELNESS_MEASURE = 10,
      IPL_CONVOLUTION_TYPE_VESSELNESS_MEASURE_AND_DIRECTION = 11,
      IPL_CONVOLUTION_TYPE_BLOBNESS_MEASURE = 12
    }

    /// <summary>
    /// Explicit offsets build a C-style union. Bytes 0-31 are common to all calls: three pixel
    /// sizes at 0, 8 and 16, Type at 24 and Flags at 28. Every field from offset 32 onward overlaps
    /// another. Sigma, InnerScale, Sigma1, Alpha and HalfIntensityRange all share bytes 32-39, so
    /// assigning one overwrites the others, and only one parameter group can hold valid values per
    /// call.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct IplConvolutionInfo
    {
      [FieldOffset(0)] public double PixelSizeX;
      [FieldOffset(8)] public double PixelSizeY;
      [FieldOffset(16)] public double PixelSizeZ;
      [FieldOffset(24)] public IplConvolutionType Type;
      [FieldOffset(28)] [MarshalAs(UnmanagedType.U4)] public IplProcessingFlags Flags;

      [FieldOffset(32)] public double Sigma;

      /// <summary>
      /// Two-value group covering bytes 32-47. OuterScale shares bytes 40-47 with Sigma2, Beta and
      /// BlobSigmas.
      /// </summary>
      [FieldOffset(32)] public double InnerScale;
      [FieldOffset(40)] public double OuterScale;

      [FieldOffset(32)] public double Sigma1;
      [FieldOffset(40)] public double Sigma2;

      /// <summary>
      /// Largest group: Alpha and Beta, then the pointers Gammas at 48 and Sigmas at 56, then
      /// SigmaCount at 64. The 8-byte pointer spacing holds only in a 64-bit process, which the
      /// static constructor enforces.
      /// </summary>
      [FieldOffset(32)] public double Alpha;
      [FieldOffset(40)] public double Beta;
      /// <summary>
      /// Gammas and Sigmas are raw addresses, not arrays. The marshaller copies only the pointer
      /// values, so the caller must allocate or pin the memory behind them and keep it valid for
      /// the whole native call.
      /// </summary>
      [FieldOffset(48)] public IntPtr Gammas;
      [FieldOffset(56)] public IntPtr Sigmas;
      [FieldOffset(64)] [MarshalAs(UnmanagedType.U4)] public int SigmaCount;

      /// <summary>
      /// BlobSigmas at 40 overlaps OuterScale, Sigma2 and Beta, and BlobSigmaCount at 48 overlaps
      /// the first four bytes of Gammas. Mixing fields from this group with the vesselness group
      /// corrupts both.
      /// </summary>
      [FieldOffset(32)] public double HalfIntensityRange;
      [FieldOffset(40)] public IntPtr BlobSigmas;
      [FieldOffset(48)] [MarshalAs(UnmanagedType.U4)] public int BlobSigmaCount;
    }

    /// <summary>
    /// dest is an existing image handle passed in, not an out value. Only the one sourceChannel of
    /// source is named.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplConvolution", CharSet = CharSet.Ansi)]
    internal static extern IplError iplConvolution(
      IntPtr device,
      [In] ref IplConvolutionInfo convolutionInfo,
      IntPtr source,
      int sourceChannel,
      IntPtr dest);

    #endregion

    #region VESSEL

    /// <summary>
    /// Doubles are blittable, so each array is pinned rather than copied, and [Out] on gammas lets
    /// native writes land in it directly. No array carries its own length here, so each must be at
    /// least as long as the native function reads. planar is passed as a 4-byte BOOL.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplComputeVesselnessParameters", CharSet = CharSet.Ansi)]
    internal static extern IplError iplComputeVesselnessParameters(
      IntPtr device,
      IntPtr image,
      int imageChannel,
      [Out] double[] gammas,
      double[] sigmas,
      [MarshalAs(UnmanagedType.U4)] int sigmaCount,
      double[] pixelSize,
      bool planar);

    #endregion

    #region MORPHO

    internal enum IplMorphologyType
    {
      IPL_MORPHOLOGY_TYPE_EROSION = 0,
      IPL_MORPHOLOGY_TYPE_DELATION = 1,
      IPL_MORPHOLOGY_TYPE_GWDT_FULL = 2
    }

    /// <summary>
    /// Sequential layout with default packing puts three doubles at 0-23, Type at 24, Flags at 28
    /// and Radius at 32. Four padding bytes follow, so Threshold sits at offset 40, and the native
    /// struct must use the same alignment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplMorphologyInfo
    {
      public double PixelSizeX;
      public double PixelSizeY;
      public double PixelSizeZ;
      public IplMorphologyType Type;
      [MarshalAs(UnmanagedType.U4)] public IplProcessingFlags Flags;
      public int Radius;
      public double Threshold;
    }

    [DllImport(LibraryName, EntryPoint = "iplLocalMaximas", CharSet = CharSet.Ansi)]
    internal static extern IplError iplLocalMaximas(
      IntPtr device,
      IntPtr image,
      int channel_index,
      double threshold,
      bool plane_wise,
      out IntPtr maximas);

    /// <summary>
    /// progressMonitor becomes a function pointer, and the delegate argument keeps it reachable
    /// until the call returns. userData is an untyped pointer that the marshaller passes unchanged.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplMorphology", CharSet = CharSet.Ansi)]
    internal static extern IplError iplMorphology(
      IntPtr device,
      [In] ref IplMorphologyInfo morphologyInfo,
      IntPtr source,
      int sourceChannel,
      IntPtr dest,
      ProgressHandler progressMonitor,
      IntPtr userData);

    #endregion

    #region SEED

    [DllImport(LibraryName, EntryPoint = "iplFindSeeds", CharSet = CharSet.Ansi)]
    internal static extern IplError iplFindSeeds(
      IntPtr device,
      IntPtr source,
      int sourceChannel,
      [In] ref IplFindSeedOptions options,
      out IntPtr seeds);

    [DllImport(LibraryName, EntryPoint = "iplGatherSeeds", CharSet = CharSet.Ansi)]
    internal static extern IplError iplGatherSeeds(
      IntPtr device,
      IntPtr vesselnessDirection,
      double vesselnessThreshold,
      out IntPtr seeds,
      bool planar);

    /// <summary>
    /// Takes an existing seeds handle and returns filteredSeeds as a separate out handle. sigmas
    /// and pixelSize are pinned with no length check against numSigmas.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplFilterSeeds", CharSet = CharSet.Ansi)]
    internal static extern IplError iplFilterSeeds(
      IntPtr device,
      IntPtr seeds,
      IntPtr image,
      int channel_index,
      double correlationThreshold,
      [In] double[] sigmas,
      [MarshalAs(UnmanagedType.U4)] int numSigmas,
      [In] double[] pixelSize,
      out IntPtr filteredSeeds,
      bool planar);

    #endregion

    #region TRACE

    /// <summary>
    /// Element layout for the array filled by iplTraceListGetNodes. NodeType is forced to U4, so
    /// the field is 4 bytes whatever the enum's underlying type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplTraceNode
    {
      public Float3 Position;
      public float Radius;
      [MarshalAs(UnmanagedType.U4)] public NodeType Type;
    }

    /// <summary>
    /// Two unsigned 32-bit indices per edge.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplTraceEdge
    {
      [MarshalAs(UnmanagedType.U4)] public int ChildIndex;
      [MarshalAs(UnmanagedType.U4)] public int ParentIndex;
    }

    [DllImport(LibraryName, EntryPoint = "iplTraceListGetCount", CharSet = CharSet.Ansi)]
    internal static extern IplError iplTraceListGetCount(
      IntPtr traces,
      [MarshalAs(UnmanagedType.U4)] out int count);

    /// <summary>
    /// Gives the node and edge counts for one trace, which lets a caller size the arrays for
    /// iplTraceListGetNodes and iplTraceListGetEdges before calling them. traceIndex is expected to
    /// lie in 0 to count - 1, where count comes from iplTraceListGetCount.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplTraceListGetBufferSizes", CharSet = CharSet.Ansi)]
    internal static extern IplError iplTraceListGetBufferSizes(
      IntPtr traces,
      [MarshalAs(UnmanagedType.U4)] int traceIndex,
      [MarshalAs(UnmanagedType.U4)] out int numNodes,
      [MarshalAs(UnmanagedType.U4)] out int numEdges);

    /// <summary>
    /// [Out] copies native results back into the managed array. nodesCapacity tells the native side
    /// how many elements fit, and nodeCount is reported back. For example, a 50-element array with
    /// nodeCount 47 leaves the last three entries at their default values.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplTraceListGetNodes", CharSet = CharSet.Ansi)]
    internal static extern IplError iplTraceListGetNodes(
      IntPtr traces,
      [MarshalAs(UnmanagedType.U4)] int traceIndex,
      [Out] IplTraceNode[] nodes,
      [MarshalAs(UnmanagedType.U4)] int nodesCapacity,
      [MarshalAs(UnmanagedType.U4)] out int nodeCount);

    /// <summary>
    /// Same capacity and count pattern as iplTraceListGetNodes, applied to edges.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplTraceListGetEdges", CharSet = CharSet.Ansi)]
    internal static extern IplError iplTraceListGetEdges(
      IntPtr traces,
      [MarshalAs(UnmanagedType.U4)] int traceIndex,
      [Out] IplTraceEdge[] edges,
      [MarshalAs(UnmanagedType.U4)] int edgesCapacity,
      [MarshalAs(UnmanagedType.U4)] out int edgeCount);

    /// <summary>
    /// somaIndex is a plain out int without U4, so it is read as signed, and a negative value is
    /// representable.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplTraceListGetSomaIndex", CharSet = CharSet.Ansi)]
    internal static extern IplError iplTraceListGetSomaIndex(
      IntPtr traces,
      [MarshalAs(UnmanagedType.U4)] int traceIndex,
      out int somaIndex);

    #endregion

    #region APP2

    /// <summary>
    /// Sequential layout: a Float3 position followed by a 4-byte float radius.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplSoma
    {
      public Float3 Position;
      public float Radius;
    }

    /// <summary>
    /// Somas is a raw pointer paired with SomaCount. The marshaller copies only the address, so the
    /// memory behind it must stay pinned or allocated through the call. Flags is marshalled as
    /// signed I4, unlike the U4 flags elsewhere; the bit patterns are identical either way.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplApp2Options
    {
      public IntPtr Somas;
      [MarshalAs(UnmanagedType.U4)] public int SomaCount;
      public double Threshold;
      public double MinLength;
      public double SRRatio;
      public double MaxCoverageRatio;
      public double SmoothStdDev;
      [MarshalAs(UnmanagedType.I4)] public IplApp2OptionFlags Flags;
    }

    /// <summary>
    /// Bit flags. For example, leaf and inter-node pruning together give 1 | 2 = 3, and all three
    /// flags give 7.
    /// </summary>
    [Flags]
    internal enum IplApp2OptionFlags
    {
      IPL_APP2_OPTION_FLAG_NONE = 0,
      IPL_APP2_OPTION_FLAG_LEAF_NODE_PRUNING = 1 << 0,
      IPL_APP2_OPTION_FLAG_INTER_NODE_PRUNING = 1 << 1,
      IPL_APP2_OPTION_FLAG_ACCEPT_BREAKS = 1 << 2
    }

    /// <summary>
    /// Takes two image handles, intensity and gwdt, passes the options by pointer and a progress
    /// callback valid for this call, and returns the result as a new trace list handle.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplApp2", CharSet = CharSet.Ansi)]
    internal static extern IplError iplApp2(
      IntPtr device,
      IntPtr intensity,
      IntPtr gwdt,
      [In] ref IplApp2Options options,
      ProgressHandler progressMonitor,
      IntPtr userData,
      out IntPtr traceList);

    [DllImport(LibraryName, EntryPoint = "iplApp2FindSomas", CharSet = CharSet.Ansi)]
    internal static extern IplError iplApp2FindSomas(
      IntPtr device,
      IntPtr gwdt,
      double threshold,
      double minRadius,
      out IntPtr somas);

    #endregion

    #region ADVANTRA

    /// <summary>
    /// Used by both iplAdvantra and iplCreateAdvantraTraceBuilder. Sequential packing puts the
    /// three offsets at 24-35, the three counts at 36-47 and CorrelationThreshold at 48.
    /// MaxNodeCoverage sits at 56, followed by four padding bytes, so Kc starts at 64.
    /// CoverNeighbors is a 4-byte BOOL at 72 and NThreads is at 76.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplAdvantraOptions
    {
      public double PixelSizeX;
      public double PixelSizeY;
      public double PixelSizeZ;
      public int OffsetX;
      public int OffsetY;
      public int OffsetZ;
      [MarshalAs(UnmanagedType.U4)] public int NPredictSteps;
      [MarshalAs(UnmanagedType.U4)] public int NParticles;
      [MarshalAs(UnmanagedType.U4)] public int NIterations;
      public double CorrelationThreshold;
      [MarshalAs(UnmanagedType.U4)] public int MaxNodeCoverage;
      public double Kc;
      public bool CoverNeighbors;
      [MarshalAs(UnmanagedType.U4)] public int NThreads;
    }

    /// <summary>
    /// The sigmas array is pinned as it is, and its length is given separately by sigmaCount.
    /// Nothing here checks that the two agree.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplAdvantra", CharSet = CharSet.Ansi)]
    internal static extern IplError iplAdvantra(
      IntPtr device,
      IntPtr intensity,
      IntPtr somas,
      IntPtr seeds,
      [In] ref IplAdvantraOptions options,
      double[] sigmas,
      [MarshalAs(UnmanagedType.U4)] int sigmaCount,
      ProgressHandler progressMonitor,
      IntPtr userData,
      out IntPtr traceList);

    #endregion

    #region VoxelScooping

    /// <summary>
    /// Three ints at 0-11 are followed by four padding bytes, so PixelSizeX starts at 16. The two
    /// floats sit at 40 and 44, PruningMinimumNodeCount at 48, and MultiTree is a 4-byte BOOL at
    /// 52.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplVoxelScoopingOptions
    {
      public int StartPointX;
      public int StartPointY;
      public int StartPointZ;
      public double PixelSizeX;
      public double PixelSizeY;
      public double PixelSizeZ;
      public float PruningThresholdRatio;
      public float PruningMinimumBranchLength;
      public int PruningMinimumNodeCount;
      public bool MultiTree;
    }

    /// <summary>
    /// Adds a probabilityMap image handle and an integer distance to the arguments of
    /// iplVoxelScooping.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplVoxelScoopingCaat", CharSet = CharSet.Ansi)]
    internal static extern IplError iplVoxelScoopingCaat(
      IntPtr device,
      IntPtr labelImage,
      [In] ref IplVoxelScoopingOptions scoopingOptions,
      IntPtr probabilityMap,
      int distance,
      out IntPtr traces);

    [DllImport(LibraryName, EntryPoint = "iplVoxelScooping", CharSet = CharSet.Ansi)]
    internal static extern IplError iplVoxelScooping(
      IntPtr device,
      IntPtr labelImage,
      [In] ref IplVoxelScoopingOptions scoopingOptions,
      out IntPtr traces);

    #endregion

    #region TRACEBUILDER

    /// <summary>
    /// Padding after OffsetZ and after the 4-byte AcceptBreaks keeps each following double
    /// 8-aligned. This puts IntensityRangeMin at 40, AcceptBreaks at 72 and MinLength at 80, so the
    /// native struct must match these offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplApp2TraceBuilderOptions
    {
      public double PixelSizeX;
      public double PixelSizeY;
      public double PixelSizeZ;
      public int OffsetX;
      public int OffsetY;
      public int OffsetZ;
      public double IntensityRangeMin;
      public double IntensityRangeMax;
      public double LowerThreshold;
      public double UpperThreshold;
      public bool AcceptBreaks;
      public double MinLength;
      public double SRratio;
      public double MaxNodeCoverageRatio;
      public double MaxSegDarkRatio;
      public double MaxRadDarkRatio;
      public double SmoothStdDev;
    }

    /// <summary>
    /// Reuses IplAdvantraOptions and the same sigmas and sigmaCount pairing as iplAdvantra, but
    /// returns a builder handle instead of traces.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplCreateAdvantraTraceBuilder", CharSet = CharSet.Ansi)]
    internal static extern IplError iplCreateAdvantraTraceBuilder(
      IntPtr device,
      [In] ref IplAdvantraOptions options,
      double[] sigmas,
      [MarshalAs(UnmanagedType.U4)] int sigmaCount,
      out IntPtr builder);

    /// <summary>
    /// imageOffset is an int array with no length argument. It is pinned, and the native side gets
    /// only its address.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplAdvantraTraceBuilderAdd", CharSet = CharSet.Ansi)]
    internal static extern IplError iplAdvantraTraceBuilderAdd(
      IntPtr builder,
      int[] imageOffset,
      IntPtr intensity,
      IntPtr seeds,
      ProgressHandler progressMonitor,
      IntPtr userData);

    /// <summary>
    /// The argument order differs from iplApp2TraceBuilderResolve: here the callback and userData
    /// come right after the builder, before the numeric options. The parameter name pixelSizeWare
    /// is as the native signature uses it.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplAdvantraTraceBuilderResolve", CharSet = CharSet.Ansi)]
    internal static extern IplError iplAdvantraTraceBuilderResolve(
      IntPtr builder,
      ProgressHandler progressMonitor,
      IntPtr userData,
      bool somaOnly,
      [MarshalAs(UnmanagedType.U4)] int minTreeSize,
      double sigmaToRadius,
      [MarshalAs(UnmanagedType.U4)] int maxIterations,
      double diffEps,
      double groupingRadius,
      bool pixelSizeWare,
      out IntPtr traces);

    [DllImport(LibraryName, EntryPoint = "iplCreateApp2TraceBuilder", CharSet = CharSet.Ansi)]
    internal static extern IplError iplCreateApp2TraceBuilder(
      IntPtr device,
      [In] ref IplApp2TraceBuilderOptions options,
      out IntPtr builder);

    [DllImport(LibraryName, EntryPoint = "iplApp2TraceBuilderAdd", CharSet = CharSet.Ansi)]
    internal static extern IplError iplApp2TraceBuilderAdd(
      IntPtr builder,
      int[] imageOffset,
      IntPtr intensity,
      ProgressHandler progressMonitor,
      IntPtr userData);

    /// <summary>
    /// Here the callback and userData follow groupingRadius and pixelSizeWare and come just before
    /// the out traces handle.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplApp2TraceBuilderResolve", CharSet = CharSet.Ansi)]
    internal static extern IplError iplApp2TraceBuilderResolve(
      IntPtr builder,
      bool somaOnly,
      [MarshalAs(UnmanagedType.U4)] int minTreeSize,
      double groupingRadius,
      bool pixelSizeWare,
      ProgressHandler progressMonitor,
      IntPtr userData,
      out IntPtr traces);

    /// <summary>
    /// IplSomaProvider is a class, so it is marshalled as a pointer for the duration of this call.
    /// Its delegates must outlive the call for as long as the builder can invoke them.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplTraceBuilderSetSomaProvider", CharSet = CharSet.Ansi)]
    internal static extern IplError iplTraceBuilderSetSomaProvider(
      IntPtr builder,
      IplSomaProvider somaProvider);

    [DllImport(LibraryName, EntryPoint = "iplTraceBuilderEnableDebugExport", CharSet = CharSet.Ansi)]
    internal static extern IplError iplTraceBuilderEnableDebugExport(
      IntPtr builder);

    #endregion

    #region SPOT

    /// <summary>
    /// Seven doubles fill 0-55, and numTemplates and flags sit at 56 and 60, giving 64 bytes with
    /// no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplSpotFinderOptions
    {
      public double pixelSizeX;
      public double pixelSizeY;
      public double pixelSizeZ;
      public double threshold;
      public double correlationThreshold;
      public double minSigma;
      public double maxSigma;
      [MarshalAs(UnmanagedType.U4)] public int numTemplates;
      [MarshalAs(UnmanagedType.U4)] public IplProcessingFlags flags;
    }

    /// <summary>
    /// options is passed by ref without [In], so unlike the other option structs here it is
    /// marshalled both in and out.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplSpotFinder", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSpotFinder(
      IntPtr device,
      IntPtr image,
      int channel,
      ref IplSpotFinderOptions options,
      ProgressHandler progressMonitor,
      IntPtr userData,
      out IntPtr spots);

    #endregion

    #region PATHFINDER

    [DllImport(LibraryName, EntryPoint = "iplCreatePathFinder", CharSet = CharSet.Ansi)]
    internal static extern IplError iplCreatePathFinder(
      IntPtr device,
      out IntPtr pathFinder);

    [DllImport(LibraryName, EntryPoint = "iplSetPathFinderImage", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSetPathFinderImage(
      IntPtr pathFinder,
      IntPtr image,
      PathFinderMethod method,
      ProgressHandler progressMonitor,
      IntPtr userData);

    /// <summary>
    /// Both Int3 values are passed by ref, that is, as pointers, and ref defaults to in-and-out
    /// marshalling.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplSetPathFinderSource", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSetPathFinderSource(
      IntPtr pathFinder,
      ref Int3 sourcePosition,
      ref Int3 searchSpace,
      ProgressHandler progressMonitor,
      IntPtr userData);

    /// <summary>
    /// foundPath is a 4-byte BOOL returned together with the path handle.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplPathFinderFind", CharSet = CharSet.Ansi)]
    internal static extern IplError iplPathFinderFind(
      IntPtr pathFinder,
      ref Int3 targetPosition,
      ref Int3 searchSpace,
      out bool foundPath,
      out IntPtr path);

    #endregion

    #region CELLPOSE

    /// <summary>
    /// masks is an existing image handle passed in. minPixelCount and the returned labelCount are
    /// unsigned 32-bit values.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplComputeCellposeMasks", CharSet = CharSet.Ansi)]
    internal static extern IplError iplComputeCellposeMasks(
      IntPtr device,
      IntPtr cellpose,
      [MarshalAs(UnmanagedType.U4)] int maxIterations,
      double probabilityThreshold,
      double flowThreshold,
      IntPtr masks,
      bool planeWise,
      [MarshalAs(UnmanagedType.U4)] int minPixelCount,
      [MarshalAs(UnmanagedType.U4)] out int labelCount,
      ProgressHandler progressMonitor,
      IntPtr userData);

    /// <summary>
    /// channel is U4 here, while channel parameters elsewhere in this class are plain signed ints.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplNormalizeChannel", CharSet = CharSet.Ansi)]
    internal static extern IplError iplNormalizeChannel(
      IntPtr device,
      IntPtr src,
      IntPtr dst,
      [MarshalAs(UnmanagedType.U4)] int channel,
      double minValue,
      double maxValue,
      ProgressHandler progressMonitor,
      IntPtr userData);

    #endregion

    #region SPINEFINDER

    /// <summary>
    /// Nine doubles fill 0-71, the Sigmas pointer sits at 72, and SigmaCount and Flags sit at 80
    /// and 84. As with IplConvolutionInfo, Sigmas is a raw address the caller must keep valid
    /// during iplFindSeeds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IplFindSeedOptions
    {
      public double PixelSizeX;
      public double PixelSizeY;
      public double PixelSizeZ;
      public double Alpha;
      public double Beta;
      public double C;
      public double VesselSmoothness;
      public double Threshold;
      public double CorrelationThreshold;
      public IntPtr Sigmas;
      [MarshalAs(UnmanagedType.U4)] public int SigmaCount;
      [MarshalAs(UnmanagedType.U4)] public IplProcessingFlags Flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct IplSpineFinderOptions
    {
      public double PixelSizeX;
      public double PixelSizeY;
      public double PixelSizeZ;
      public double MaxDistance;
      public double HdomeThreshold;
    }

    [DllImport(LibraryName, EntryPoint = "iplCreateSpineFinder", CharSet = CharSet.Ansi)]
    internal static extern IplError iplCreateSpineFinder(
      IntPtr device,
      [In] ref IplSpineFinderOptions options,
      out IntPtr spineFinder);

    /// <summary>
    /// spineHeads is copied in as a SpinePoint array, and its element count is passed separately as
    /// the signed headCount.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplSpineFinderTrace", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSpineFinderTrace(
      IntPtr spineFinder,
      IntPtr intensity,
      SpinePoint[] spineHeads,
      int headCount,
      IntPtr traceLabels,
      out IntPtr spines,
      ProgressHandler progressMonitor,
      IntPtr userData);

    /// <summary>
    /// Returns a heads handle and its count as separate out values.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplSpineFinderCalculateSpineHeads", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSpineFinderCalculateSpineHeads(
      IntPtr spineFinder,
      IntPtr spineLabels,
      out IntPtr SpineHeads,
      out int headCount,
      ProgressHandler progressMonitor,
      IntPtr userData);

    /// <summary>
    /// No capacity is passed. The headCount from iplSpineFinderCalculateSpineHeads is the only size
    /// information, so spineHeadList must have at least that many elements.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplSpineFinderGetSpineHeads", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSpineFinderGetSpineHeads(
      IntPtr spineFinder,
      IntPtr heads,
      [Out] SpinePoint[] spineHeadList);

    [DllImport(LibraryName, EntryPoint = "iplSpineFinderSegmentSpines", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSpineFinderSegmentSpines(
      IntPtr spineFinder,
      IntPtr probability,
      IntPtr traceLabels,
      IntPtr spineLabels,
      ProgressHandler progressMonitor,
      IntPtr userData);

    [DllImport(LibraryName, EntryPoint = "iplSpineListGetCount", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSpineListGetCount(
      IntPtr list,
      [MarshalAs(UnmanagedType.U4)] out int count);

    /// <summary>
    /// numPoints gives the size needed for the array passed to iplSpineListGetSpinePoints.
    /// spineLabel and traceLabel are unsigned.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplSpineListGetSpineInfo", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSpineListGetSpineInfo(
      IntPtr list,
      [MarshalAs(UnmanagedType.U4)] int spineIndex,
      out uint spineLabel,
      out uint traceLabel,
      [MarshalAs(UnmanagedType.U4)] out int numPoints);

    /// <summary>
    /// Same capacity and count pattern as iplTraceListGetNodes.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplSpineListGetSpinePoints", CharSet = CharSet.Ansi)]
    internal static extern IplError iplSpineListGetSpinePoints(
      IntPtr list,
      [MarshalAs(UnmanagedType.U4)] int spineIndex,
      [Out] SpinePoint[] points,
      [MarshalAs(UnmanagedType.U4)] int pointsCapacity,
      [MarshalAs(UnmanagedType.U4)] out int numPoints);

    #endregion

    #region ML

    /// <summary>
    /// classActiviation is a byte array with no length parameter. Only X and Y offsets are passed.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplMLComputeMaximumResponse", CharSet = CharSet.Ansi)]
    internal static extern IplError iplMLComputeMaximumResponse(
      IntPtr device,
      IntPtr src,
      IntPtr dst,
      float sigma,
      float threshold,
      int offsetX,
      int offsetY,
      byte[] classActiviation);

    /// <summary>
    /// The argument order differs from iplMLComputeMaximumResponse: here threshold follows the
    /// offsets, and one class index is given instead of a byte array.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplMLThresholdProbability", CharSet = CharSet.Ansi)]
    internal static extern IplError iplMLThresholdProbability(
      IntPtr device,
      IntPtr src,
      IntPtr dst,
      float sigma,
      int offsetX,
      int offsetY,
      float threshold,
      int classToThreshold);

    [DllImport(LibraryName, EntryPoint = "iplMLComputeUncertainties", CharSet = CharSet.Ansi)]
    internal static extern IplError iplMLComputeUncertainties(
      IntPtr device,
      IntPtr src,
      IntPtr dst,
      float sigma,
      int offsetX,
      int offsetY);

    /// <summary>
    /// upscaledMask is an existing handle passed in. The upscaled size and offset are Int3 values
    /// passed by pointer.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "iplUpscaleCellposeMasks", CharSet = CharSet.Ansi)]
    internal static extern IplError iplUpscaleCellposeMasks(
      IntPtr device,
      IntPtr cellpose,
      IntPtr masks,
      ref Int3 upscaledMasksSize,
      IntPtr upscaledMask,
      ref Int3 upscaledMaskOffset,
      double probabilityThreshold);

    #endregion
  }
}
