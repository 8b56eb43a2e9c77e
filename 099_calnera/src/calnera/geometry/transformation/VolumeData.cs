/*
 * Abstract view of a 3D image region with frames and channels. Subclasses supply the origin, size,
 * pixel type, voxel spacing, channel and frame ranges, and per-plane read and write calls. Each
 * read and write comes in a managed Array form and a raw IntPtr form that also takes a buffer
 * size, and some reads take an Interpolation. The base class derives the edges, the 2D bounds and
 * the plane range from the origin and size.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.geometry.transformation
{
    public abstract class VolumeData
    {
        // Abstract members:
        public abstract int X { get; }
        public abstract int Y { get; }
        public abstract int Z { get; }
        public abstract int Width { get; }
        public abstract int Height { get; }
        public abstract int Depth { get; }
        public abstract PixelType PixelType { get; }
        public abstract double PixelX { get; }
        public abstract double PixelY { get; }
        public abstract double PixelZ { get; }
        public abstract int ChannelCount { get; }
        public abstract calnera.browser.filter.Range Channels { get; }
        public abstract int FrameCount { get; }
        public abstract calnera.browser.filter.Range Frames { get; }
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool ReadChannelData(Rectangle bounds, Array buffer, int plane, int frame, int channel, Interpolation interpolation);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool ReadChannelData(Rectangle bounds, Array buffer, int plane, int frame, int channel);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool readChannelData(Rectangle bounds, IntPtr buffer, long bufferSize, int plane, int frame, int channel, Interpolation interpolation);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool readChannelData(Rectangle bounds, IntPtr buffer, long bufferSize, int plane, int frame, int channel);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool WriteChannelData(Array buffer, Rectangle bounds, int plane, int frame, int channel);
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool writeChannelData(IntPtr buffer, long bufferSize, Rectangle bounds, int plane, int frame, int channel);
        public abstract void fireRegionModified(Rectangle bounds, int plane, int frame);

        // derived properties:
        public int Left { get { return X; } }
        /// <summary>
        /// Right, Bottom and Back are exclusive ends: X 10 with Width 5 gives Right 15, one past
        /// the last column.
        /// </summary>
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public int Front { get { return Z; } }
        public int Back { get { return Z + Depth; } }
        /// <summary>
        /// Covers only the XY extent; Z and Depth are left out.
        /// </summary>
        public Rectangle Bounds { get { return new Rectangle(X, Y, Width, Height); } }

        public virtual int PlaneCount { get { return Depth; } }
        /// <summary>
        /// The range's second argument is the last plane, Z+Depth-1, so Z 4 with Depth 3 gives
        /// planes 4 to 6. Overrides should keep it consistent with PlaneCount.
        /// </summary>
        public virtual calnera.browser.filter.Range Planes { get { int end = Z + Depth; return new calnera.browser.filter.Range(Z, end - 1); } }
    }
}
