/*
 * Declares opaque value types whose only job is to reserve a fixed number of bytes, so managed
 * code can hold, point to or pass native objects of that size without knowing their fields. Each
 * struct uses sequential layout with an explicit Size. The single private field sets only the
 * alignment; the declared Size sets the total. A struct's size, and any pointer arithmetic over
 * arrays of it, therefore depend entirely on that number. The 8-byte types are the size of one
 * pointer in a 64-bit process.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock36
{
    /// <summary>
    /// A long field gives 8-byte alignment, and Size pads the struct out to 36 bytes.
    /// </summary>
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 47)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock47
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeIntBlock28
{
    /// <summary>
    /// An int field gives 4-byte alignment here instead of 8.
    /// </summary>
    private int m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct NativeIntBlock20
{
    private int m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct NativeLongBlock28
{
    /// <summary>
    /// Despite the name, the field is an int, so this struct has 4-byte alignment, like
    /// NativeIntBlock28.
    /// </summary>
    private int m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct NativeIntBlock12
{
    private int m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 200)]
[NativeCppClass]
internal struct AVCodec
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 1128)]
[UnsafeValueType]
[NativeCppClass]
internal struct AVCodecContext
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 1448)]
[UnsafeValueType]
[NativeCppClass]
internal struct AVFormatContext
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 640)]
[UnsafeValueType]
[NativeCppClass]
internal struct AVFrame
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 192)]
[NativeCppClass]
internal struct AVIOContext
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 176)]
[NativeCppClass]
internal struct AVOutputFormat
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 96)]
[NativeCppClass]
internal struct AVPacket
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 96)]
[UnsafeValueType]
[NativeCppClass]
internal struct AVPicture
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct AVRational
{
    /// <summary>
    /// Eight bytes with int alignment, which is room for two 32-bit values.
    /// </summary>
    private int m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 784)]
[UnsafeValueType]
[NativeCppClass]
internal struct AVStream
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct EHExceptionRecord
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICorRuntimeHost
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IMFAttributes
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IMFByteStream
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IMFMediaBuffer
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IMFMediaType
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IMFSample
{
    private long m_storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IMFSinkWriter
{
    private long m_storage;
}
