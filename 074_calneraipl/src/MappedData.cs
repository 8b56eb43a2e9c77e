using System.Runtime.InteropServices;

namespace calnera.ipl;

/// <summary>An image data block. The structure models an image by its data pointer / memory layout.
/// The layout should be sf-compatible (see ipl_core.h), but on-the-fly conversion might be possible in the future.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct MappedData
{
    /// <summary>The pointer to the first voxel being described by this structure.</summary>
    public IntPtr Data;

    /// <summary>Size in bytes of the tightest storage type used for this image.</summary>
    [MarshalAs(UnmanagedType.U4)]
    public int Stride;

    /// <summary>Number of bytes a scanline consist of (essentially the width of the image in bytes).</summary>
    [MarshalAs(UnmanagedType.U4)]
    public int RowPitch;

    /// <summary>Number of bytes a plane consist of (essentially the size of the image / depth in bytes).</summary>
    [MarshalAs(UnmanagedType.U4)]
    public int SlicePitch;
};
