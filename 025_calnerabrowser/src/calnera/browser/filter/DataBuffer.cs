using System;
using System.Runtime.InteropServices;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// A block of native memory holding the pixels of one channel of a tile: Width by Height
    /// samples of PixelType, row after row. Tiling strategies create and free it.
    /// </summary>
    public unsafe struct DataBuffer
    {
        public IntPtr Data;

        public int Width;

        public int Height;

        public PixelType PixelType;

        /// <summary>The bytes of one sample.</summary>
        public int SampleSize
        {
            get { return ImageBuffer.GetSampleSize(PixelType); }
        }

        /// <summary>The bytes of all samples.</summary>
        public long Size
        {
            get { return (long)Width * Height * SampleSize; }
        }

        /// <summary>Allocates a zeroed buffer of width by height samples; release it with <see cref="Free"/>.</summary>
        public static DataBuffer* Create(int width, int height, PixelType pixelType)
        {
            DataBuffer* buffer = (DataBuffer*)Marshal.AllocHGlobal(sizeof(DataBuffer));
            buffer->Width = width;
            buffer->Height = height;
            buffer->PixelType = pixelType;
            long size = buffer->Size;
            buffer->Data = Marshal.AllocHGlobal(new IntPtr(Math.Max(1L, size)));
            new Span<byte>((void*)buffer->Data, (int)size).Clear();
            return buffer;
        }

        public static void Free(DataBuffer* buffer)
        {
            if (buffer == null)
                return;
            Marshal.FreeHGlobal(buffer->Data);
            Marshal.FreeHGlobal((IntPtr)buffer);
        }
    }
}
