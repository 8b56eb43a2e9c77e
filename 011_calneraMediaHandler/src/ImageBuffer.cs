using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace calnera.MediaHandler;

public struct PyramidLayer
{
    public Rectangle Bounds { get; set; }
    public double Zoom { get; set; }
}

public class ImageBuffer : IDisposable
{
    private PixelType m_pixelType;
    private IntPtr m_buffer;
    /// <summary>
    /// Memory from Allocate is released with FreeHGlobal; the internal Reset can swap in a
    /// different release action for memory it did not allocate.
    /// </summary>
    private Action<nint> m_disposeBuffer = Marshal.FreeHGlobal;

    public ImageBuffer()
    {
    }

    public int SizeC { get; private set; } = 1;
    public int SamplesPerPixel { get; private set; } = 1;

    public IntPtr DataPtr
    {
        get => m_buffer;
    }

    /// <summary>
    /// Only sets the shape; no memory is allocated until Allocate is called.
    /// </summary>
    public static ImageBuffer CreateNative(PixelType pixelType, int width, int height)
    {
        return new ImageBuffer
        {
            SizeX = width,
            SizeY = height,
            SizeC = 1,
            PixelType = pixelType
        };
    }

    public static ImageBuffer CreateNative(PixelType pixelType)
    {
        return CreateNative(pixelType, 0, 0);
    }

    /// <summary>
    /// Create a ImageBufferView from an Image Buffer. The buffer won't be disposed.
    /// </summary>
    /// <param name="buffer">The buffer</param>
    /// <param name="pixelType">Type of pixel within the buffer.</param>
    /// <param name="sizeX">Width of buffer in pixel</param>
    /// <param name="sizeY">Height of buffer in pixel</param>
    /// <param name="sizeC">Number of channels. All channels are stored consecutively in buffer.</param>
    public static ImageBufferView CreateViewFromBuffer(nint buffer, PixelType pixelType, int sizeX, int sizeY,
        int sizeC)
    {
        // The view's Free does nothing, so this memory must outlive the view and be released by
        // its owner.
        return new ImageBufferView
        {
            PixelType = pixelType,
            SizeX = sizeX,
            SizeY = sizeY,
            SizeC = sizeC,
            m_buffer = buffer
        };
    }

    /// <summary>
    /// No range check on channel: the offset is ChannelSize * channel, e.g. 512x512 UInt16 gives
    /// 524288 bytes per channel, so channel 2 starts 1048576 bytes in.
    /// </summary>
    public ImageBufferView CreateChannelView(int channel)
    {
        if (m_buffer == IntPtr.Zero)
        {
            throw new InvalidOperationException("Cannot create a ImageBufferView. Buffer is not allocated.");
        }

        return new ImageBufferView
        {
            PixelType = PixelType,
            SizeX = SizeX,
            SizeY = SizeY,
            SizeC = 1,

            m_buffer = new IntPtr((m_buffer.ToInt64() + ChannelSize * channel))
        };
    }

    public void Allocate()
    {
        // Does nothing when memory is already present, even if the size has changed since; call
        // Reset or Resize first, which free it.
        if (m_buffer == IntPtr.Zero)
        {
            m_buffer = Marshal.AllocHGlobal(new IntPtr(BufferSize));
            m_disposeBuffer = Marshal.FreeHGlobal;
        }
    }

    /// <summary>
    /// (Re-)Allocating needs the buffer to be empty, because it is unknown how big the previous buffer was.
    /// </summary>
    /// <param name="pixelType"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="c"></param>
    public virtual void Reset(PixelType pixelType, int x, int y, int c)
    {
        // Memory is freed only when the shape changes; an identical call keeps the existing buffer
        // and its contents.
        if (m_pixelType != pixelType || SizeX != x || SizeY != y || SizeC != c)
        {
            Free();
            // Goes through the property, so SampleSize and SamplesPerPixel are updated for the
            // new pixel type.
            PixelType = pixelType;

            SizeX = x;
            SizeY = y;
            SizeC = c;
        }
    }

    /// <summary>
    /// Takes over an external buffer without freeing any current one; customDispose is later called
    /// once with that pointer.
    /// </summary>
    internal void Reset(PixelType pixelType, int x, int y, int c, nint buffer, Action<nint> customDispose)
    {
        PixelType = pixelType;
        SizeX = x;
        SizeY = y;
        SizeC = c;
        m_buffer = buffer;
        m_disposeBuffer = customDispose;
    }

    /// <summary>
    /// Resize the buffer. Previously allocated memory is freed.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="c"></param>
    public virtual void Resize(int x, int y, int c)
    {
        if (SizeX != x || SizeY != y || SizeC != c)
        {
            Free();
            SizeX = x;
            SizeY = y;
            SizeC = c;
        }
    }

    /// <summary>
    /// Free without setting lengths to 0.
    /// </summary>
    protected virtual void Free()
    {
        // Clearing the pointer after release makes a second Free or Dispose a no-op.
        if (m_buffer != IntPtr.Zero)
        {
            m_disposeBuffer(m_buffer);
            m_buffer = IntPtr.Zero;
        }
    }

    public PixelType PixelType {
        get => m_pixelType;
        // Sets the pixel size that ChannelSize and BufferSize are derived from.
        private set {
            m_pixelType = value;

            switch (value)
            {
                // leave already allocated memory unchanged
                case PixelType.Unknown:
                    // The field has already been set to Unknown before this throws.
                    throw new ArgumentException("PixelType must be set to a value different from Unknown.");
                case PixelType.UInt8:
                    SampleSize = sizeof(byte);
                    SamplesPerPixel = 1;
                    break;
                case PixelType.UInt16:
                    SampleSize = sizeof(UInt16);
                    SamplesPerPixel = 1;
                    break;
                case PixelType.UInt32:
                    SampleSize = sizeof(UInt32);
                    SamplesPerPixel = 1;
                    break;
                case PixelType.Float32:
                    SampleSize = sizeof(float);
                    SamplesPerPixel = 1;
                    break;
                case PixelType.BGR24:
                    // BGR types store several samples per pixel, e.g. BGR48 is 3 samples of 2
                    // bytes, 6 bytes per pixel.
                    SampleSize = sizeof(byte);
                    SamplesPerPixel = 3;
                    break;
                case PixelType.BGR32:
                    SampleSize = sizeof(byte);
                    SamplesPerPixel = 4;
                    break;
                case PixelType.BGR48:
                    SampleSize = sizeof(UInt16);
                    SamplesPerPixel = 3;
                    break;
                case PixelType.BGR96:
                    SampleSize = sizeof(float);
                    SamplesPerPixel = 3;
                    break;
            }
        }
    }

    public int SizeX { get; private set; } = 0;

    public int SizeY { get; private set; } = 0;

    public int SampleSize { get; private set; } = 0;

    /// <summary>
    /// total number of samples (not byte)
    /// </summary>
    public long TotalSampleCount => (SizeX * (long)SizeY * SizeC) * SamplesPerPixel;

    /// <summary>
    /// number of bytes per channel
    /// </summary>
    public long ChannelSize => SizeX * (long)SizeY * SampleSize * SamplesPerPixel;

    /// <summary>
    /// total number of bytes
    /// </summary>
    public long BufferSize => ChannelSize * SizeC;

    public bool IsAllocated
    {
        get => m_buffer != IntPtr.Zero;
    }


    /// <summary>
    /// Fill the buffer with 0 up to <see cref="BufferSize"/>.
    /// </summary>
    public unsafe void Clear()
    {
        if (m_buffer != IntPtr.Zero)
        {
            // Uses the current BufferSize, so it assumes the shape has not grown since allocation.
            System.Runtime.CompilerServices.Unsafe.InitBlockUnaligned((void*)m_buffer, 0, (uint)BufferSize);
        }
    }

    #region IDisposable Support

    protected virtual void Dispose(bool disposing)
    {
        Free();
    }

    ~ImageBuffer()
    {
        // The finalizer still releases unmanaged memory if Dispose was never called.
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}

/// <summary>
/// Use to create a wrapper around an unmanaged memory without copying. Don't call Allocate on that object.
/// </summary>
public class ImageBufferView : ImageBuffer
{
    /// <summary>
    /// Internal so views are created only by the factory methods, which set the borrowed pointer.
    /// </summary>
    internal ImageBufferView()
    {
    }

    protected override void Free()
    {
        // do NOT free, this buffer is owned by someone else!
    }

    /// <inheritdoc />
    /// <exception cref="NotSupportedException"> Changing pixel type, size or channel size is not supported.</exception>
    public override void Reset(PixelType pixelType, int x, int y, int c)
    {
        // Changing the shape of a borrowed buffer could not be matched by the memory behind it.
        throw new NotSupportedException("Reset is not supported for ImageBufferView.");
    }

    /// <inheritdoc />
    /// <exception cref="NotSupportedException"> Changing pixel type, size or channel size is not supported.</exception>
    public override void Resize(int x, int y, int c)
    {
        throw new NotSupportedException("Resize is not supported for ImageBufferView.");
    }
}
