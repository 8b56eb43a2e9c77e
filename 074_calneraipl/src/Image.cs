namespace calnera.ipl;

using System;
using System.IO;
using System.Runtime.InteropServices;
using calnera.ipl;

/// <summary>
/// Represents an image.
/// </summary>
public class Image : NativeObject
{
    /// <summary>
    /// Creates a new instance of Image.
    /// </summary>
    /// <param name="device">The device associated with the image.</param>
    /// <param name="pixelType">The pixel type of the image.</param>
    /// <param name="w">The width of the image.</param>
    /// <param name="h">The height of the image.</param>
    /// <param name="d">The depth of the image.</param>
    /// <param name="channels">The number of channels in the image.</param>
    /// <param name="staging">A flag indicating if it is a staging image.</param>
    /// <param name="memoryOnly">A flag indicating that the image is kept in host memory (created as a staging image).</param>
    /// <param name="fillZero">A flag indicating that every channel is set to zero after creation.</param>
    /// <exception cref="ArgumentNullException">Thrown when the device is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the image dimensions are invalid.</exception>
    /// <exception cref="IplException">Thrown when there is an error creating the image.</exception>
    public Image(Device device, PixelType pixelType, int w, int h, int d, int channels = 1, bool staging = false, bool memoryOnly = false, bool fillZero = false)
    {
        // Every argument is validated before any native resource is requested. A bad argument
        // therefore throws without creating a native image that would then need releasing.
        if (device == null)
            throw new ArgumentNullException("device");

        if (w <= 0 || h <= 0 || d <= 0 || channels <= 0)
            throw new ArgumentException("Invalid image dimension.");
        
        // UNKNOWN is rejected at construction. After this point, Stride and IsCompatibleType only
        // ever see a type the caller chose explicitly.
        if (pixelType == PixelType.Unknown)
            throw new ArgumentException("Invalid pixel type.");

        // The dimensions are kept on the managed side so that Read, Write and Stride can work out
        // sizes without calling into native code.
        this.Width = w;
        this.Height = h;
        this.Depth = d;
        this.Channels = channels;
        staging |= memoryOnly;
        this.IsStaging = staging;
        this.PixelType = pixelType;
        this.Device = device;

        var info = new Interop.IplImageCreateInfo
        {
            Width = w,
            Height = h,
            Depth = d,
            Channels = channels,
            PixelType = pixelType,
            Staging = staging
        };
        // HandleResult runs before NativePtr is assigned. If creation fails it throws, and
        // NativePtr is never set to the out value.
        Interop.HandleResult(Interop.iplImageCreate(device.NativePtr, ref info, out IntPtr pimg));
        NativePtr = pimg;
        if (fillZero)
            for (int c = 0; c < channels; c++)
                SetChannelToZero(c);
    }

    /// <summary>
    /// Gets the device associated with the image.
    /// </summary>
    public Device Device { get; }
    
    /// <summary>
    /// Gets the width of the image.
    /// </summary>
    public int Width { get; }
    
    /// <summary>
    /// Gets the height of the image.
    /// </summary>
    public int Height { get; }
    
    /// <summary>
    /// Gets the depth of the image.
    /// </summary>
    public int Depth { get; }

    /// <summary>
    /// Gets the size of the image.
    /// </summary>
    public int Size => Width * Height * Depth;

    /// <summary>
    /// Gets the size of the image in bytes.
    /// </summary>
    public int SizeInBytes => (Width * Height * Depth) * this.Stride;
    
    /// <summary>
    /// Gets the number of channels in the image.
    /// </summary>
    public int Channels { get; }

    /// <summary>
    /// Gets a flag indicating if it is a staging image.
    /// </summary>
    public bool IsStaging { get; }

    /// <summary>
    /// Gets the pixel type of the image.
    /// </summary>
    public PixelType PixelType { get; }

    /// <summary>
    /// Maps the specified channel of the image.
    /// </summary>
    /// <param name="channel">The channel to map.</param>
    /// <returns>The mapped data.</returns>
    /// <exception cref="IplException">Thrown when there is an error mapping the image.</exception>
    public MappedData Map(int channel) {
        // The mapped region stays valid only until Unmap is called with the same channel. Each Map
        // call should be paired with exactly one Unmap.
        Interop.HandleResult(Interop.iplImageMap(NativePtr, channel, out MappedData data));
        return data;
    }
    
    /// <summary>
    /// Unmaps the specified channel of the image.
    /// </summary>
    /// <param name="channel">The channel to unmap.</param>
    /// <exception cref="IplException">Thrown when there is an error unmapping the image.</exception>
    public void Unmap(int channel) {
        Interop.HandleResult(Interop.iplImageUnmap(NativePtr, channel));
    }
    
    /// <summary>
    /// Reads the entire channel of the staging image.
    /// </summary>
    /// <param name="channel">The channel to read.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <returns>The buffer containing the image data.</returns>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error reading the image.</exception>
    public T[] Read<T>(int channel) where T : unmanaged
    {
        // The buffer holds one element per voxel of a single channel. For example, a 64x64x10
        // image gives 40960 elements whatever the channel count. The generic Read then rejects T
        // if it does not match PixelType.
        T[] buf = new T[Width * Height * Depth];
        Read<T>(channel, buf);
        return buf;
    }

    /// <summary>
    /// Reads the entire channel of the staging image into the specified buffer.
    /// </summary>
    /// <param name="channel">The channel to read.</param>
    /// <param name="buf">The buffer to store the image data.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error reading the image.</exception>
    public void Read<T>(int channel, T[] buf) where T : unmanaged {
        Read(channel, 0, 0, 0, Width, Height, Depth, new Span<T>(buf));
    }

    /// <summary>
    /// Reads the entire channel of the staging image into the specified buffer.
    /// </summary>
    /// <param name="channel">The channel to read.</param>
    /// <param name="buf">The buffer to store the image data.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error reading the image.</exception>
    public void Read<T>(int channel, Span<T> buf) where T : unmanaged {
        Read(channel, 0, 0, 0, Width, Height, Depth, buf);
    }

    /// <summary>
    /// Reads a portion of the volume of the staging image into the specified buffer.
    /// </summary>
    /// <param name="channel">The channel to read.</param>
    /// <param name="x">The horizontal start position.</param>
    /// <param name="y">The vertical start position.</param>
    /// <param name="z">The depth start position.</param>
    /// <param name="w">The width of the source region.</param>
    /// <param name="h">The height of the source region.</param>
    /// <param name="d">The depth of the source region.</param>
    /// <param name="buf">The buffer to store the image data.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error reading the image.</exception>
    public void Read<T>(int channel, int x, int y, int z, int w, int h, int d, T[] buf) where T : unmanaged {
        Read(channel, x, y, z, w, h, d, new Span<T>(buf));
    }

    /// <summary>
    /// Reads a portion of the volume of the staging image into the specified buffer.
    /// </summary>
    /// <param name="channel">The channel to read.</param>
    /// <param name="x">The horizontal start position.</param>
    /// <param name="y">The vertical start position.</param>
    /// <param name="z">The depth start position.</param>
    /// <param name="w">The width of the source region.</param>
    /// <param name="h">The height of the source region.</param>
    /// <param name="d">The depth of the source region.</param>
    /// <param name="buf">The buffer to store the image data.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error reading the image.</exception>
    public unsafe void Read<T>(int channel, int x, int y, int z, int w, int h, int d, Span<T> buf) where T: unmanaged {
        // The type check runs before the size check, so a mismatched T is reported as a type error
        // even when the buffer is also too short. Both checks count elements, not bytes.
        if (!IsCompatibleType<T>()) {
            throw new ArgumentException("Buffer type doesn't match the image pixel type");
        }
        
        // This product counts elements of T, and T has already been matched to the pixel width. A
        // 10x10x2 region therefore needs 200 elements. The product is computed in int, so it can
        // overflow for very large regions.
        if (buf.Length < (w * h * d))
            throw new ArgumentException("insufficient buffer size.");

        // Pinning the span keeps the garbage collector from moving the buffer while native code
        // writes into it. The pointer is only valid inside this block.
        fixed(void* pDst = &buf.GetPinnableReference()) {
            Interop.HandleResult(Interop.iplImageRead(NativePtr, channel, x, y, z, w, h, d, pDst));
        }
    }

    /// <summary>
    /// Reads a portion of the volume of the staging image into the specified buffer.
    /// </summary>
    /// <param name="channel">The channel to read.</param>
    /// <param name="x">The horizontal start position.</param>
    /// <param name="y">The vertical start position.</param>
    /// <param name="z">The depth start position.</param>
    /// <param name="w">The width of the source region.</param>
    /// <param name="h">The height of the source region.</param>
    /// <param name="d">The depth of the source region.</param>
    /// <param name="buf">The pointer to the buffer.</param>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error reading the image.</exception>
    public unsafe void ReadRaw(int channel, int x, int y, int z, int w, int h, int d, IntPtr buf) {
        // Unlike Read<T>, this overload checks neither the type nor the size. The caller must
        // supply at least w*h*d*Stride bytes of memory that stays pinned or unmanaged for the
        // whole call.
        Interop.HandleResult(Interop.iplImageRead(NativePtr, channel, x, y, z, w, h, d, buf.ToPointer()));
    }

    /// <summary>
    /// Writes an entire channel of the staging image from the buffer.
    /// </summary>
    /// <param name="channel">The channel to write.</param>
    /// <param name="buf">The buffer containing the image data.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error writing the image.</exception>
    public void Write<T>(int channel, T[] buf) where T : unmanaged {
        Write(channel, 0, 0, 0, Width, Height, Depth, new Span<T>(buf));
    }

    /// <summary>
    /// Sets the specified channel to zero.
    /// </summary>
    /// <param name="channel">The channel to set to zero.</param>
    public void SetChannelToZero(int channel) {
        // The native result is not passed to HandleResult, so a failure here raises no exception.
        Interop.iplImageSetChannelToZero(NativePtr, channel);
    }
    
    /// <summary>
    /// Writes an entire channel of the staging image from the buffer.
    /// </summary>
    /// <param name="channel">The channel to write.</param>
    /// <param name="buf">The buffer containing the image data.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error writing the image.</exception>
    public void Write<T>(int channel, Span<T> buf) where T : unmanaged {
        Write(channel, 0, 0, 0, Width, Height, Depth, buf);
    }

    /// <summary>
    /// Writes a portion of the volume of the staging image from the buffer.
    /// </summary>
    /// <param name="channel">The channel to write.</param>
    /// <param name="x">The horizontal start position.</param>
    /// <param name="y">The vertical start position.</param>
    /// <param name="z">The depth start position.</param>
    /// <param name="w">The width of the source region.</param>
    /// <param name="h">The height of the source region.</param>
    /// <param name="d">The depth of the source region.</param>
    /// <param name="buf">The buffer containing the image data.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error writing the image.</exception>
    public void Write<T>(int channel, int x, int y, int z, int w, int h, int d, T[] buf) where T : unmanaged {
        Write(channel, x, y, z, w, h, d, new Span<T>(buf));
    }

    /// <summary>
    /// Writes a portion of the volume of the staging image from the buffer.
    /// </summary>
    /// <param name="channel">The channel to write.</param>
    /// <param name="x">The horizontal start position.</param>
    /// <param name="y">The vertical start position.</param>
    /// <param name="z">The depth start position.</param>
    /// <param name="w">The width of the source region.</param>
    /// <param name="h">The height of the source region.</param>
    /// <param name="d">The depth of the source region.</param>
    /// <param name="buf">The buffer containing the image data.</param>
    /// <typeparam name="T">The type of the buffer.</typeparam>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error writing the image.</exception>
    public unsafe void Write<T>(int channel, int x, int y, int z, int w, int h, int d, Span<T> buf) where T: unmanaged {
        // Writing goes through the same element-count checks as Read. A buffer longer than w*h*d
        // is accepted, and only its first w*h*d elements are used.
        if (!IsCompatibleType<T>()) {
            throw new ArgumentException("Image type doesn't match the image pixel type");
        }
        
        if (buf.Length < (w * h * d))
            throw new ArgumentException("insufficient buffer size.");

        // The source must stay pinned while native code copies from it. The fixed block guarantees
        // this for the duration of the call.
        fixed(void* pSrc = &buf.GetPinnableReference()) {
            Interop.HandleResult(Interop.iplImageWrite(NativePtr, channel, x, y, z, w, h, d, pSrc));
        }
    }

    /// <summary>
    /// Writes a portion of the volume of the staging image from the buffer.
    /// </summary>
    /// <param name="channel">The channel to write.</param>
    /// <param name="x">The horizontal start position.</param>
    /// <param name="y">The vertical start position.</param>
    /// <param name="z">The depth start position.</param>
    /// <param name="w">The width of the source region.</param>
    /// <param name="h">The height of the source region.</param>
    /// <param name="d">The depth of the source region.</param>
    /// <param name="buf">The pointer to the buffer.</param>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error writing the image.</exception>
    public unsafe void WriteRaw(int channel, int x, int y, int z, int w, int h, int d, IntPtr buf) {
        // This overload has no type or length checks. The pointed-to memory must hold at least
        // w*h*d*Stride bytes.
        Interop.HandleResult(Interop.iplImageWrite(NativePtr, channel, x, y, z, w, h, d, buf.ToPointer()));
    }
        
    /// <summary>
    /// Writes an entire channel of the staging image from the buffer.
    /// </summary>
    /// <param name="channel">The channel to write.</param>
    /// <param name="buf">The buffer containing the image data.</param>
    /// <exception cref="ArgumentException">Thrown when the buffer type doesn't match the image pixel type or when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error writing the image.</exception>
    public void WriteChannelBytes(int channel, byte[] buf) {
        WriteChannelBytes(channel, new Span<byte>(buf));
    }

    /// <summary>
    /// Writes an entire channel of the staging image from the buffer.
    /// </summary>
    /// <param name="channel">The channel to write.</param>
    /// <param name="buf">The buffer containing the image data.</param>
    /// <exception cref="ArgumentException">Thrown when the buffer size is insufficient.</exception>
    /// <exception cref="IplException">Thrown when there is an error writing the image.</exception>
    public unsafe void WriteChannelBytes(int channel, Span<byte> buf) {
        // Here the length is counted in bytes, not elements. For example, a UShort image of 4x4x1
        // needs 32 bytes. No type check is made, so any byte layout the caller has prepared is
        // accepted.
        if (buf.Length < (Width * Height * Depth * this.Stride))
            throw new ArgumentException("insufficient buffer size.");

        fixed(void* pSrc = &buf.GetPinnableReference()) {
            Interop.HandleResult(Interop.iplImageWrite(NativePtr, channel, 0, 0, 0, Width, Height, Depth, pSrc));
        }
    }

    /// <summary>
    /// Exports the image data to a raw file.
    /// </summary>
    /// <param name="filename">The name of the raw file to export to.</param>
    public void ExportToRaw(string filename) {
        // The raw file holds the channels one after another, each one whole, in channel order.
        // FileMode.Create truncates any existing file with that name.
        using(BinaryWriter writer = new BinaryWriter(new FileStream(filename, FileMode.Create))) {
            // A single buffer of one channel's bytes is reused for every channel. SizeInBytes does
            // not include Channels, so it is exactly one channel's worth.
            byte[] buf = new byte[this.SizeInBytes];
            for (int channel = 0; channel < this.Channels; channel++) {
                // Each pinned handle is freed before the buffer is written to disk. If ReadRaw
                // throws, gc.Free is skipped, because no finally block guards it.
                var gc = GCHandle.Alloc(buf, GCHandleType.Pinned);
                this.ReadRaw(channel, 0, 0, 0, this.Width, this.Height, this.Depth, gc.AddrOfPinnedObject());
                gc.Free();
                // Every call writes the whole buffer, so the file length is SizeInBytes times
                // Channels.
                writer.Write(buf);
            }
        }
        
        // This name is written into the sidecar. Its mapping must stay in step with the cases in
        // Stride and IsCompatibleType.
        string PixelTypeString = "Unknown";
        switch (this.PixelType) {
            case PixelType.UChar:
                PixelTypeString = "UInt8";
                break;
            case PixelType.UShort:
                PixelTypeString = "UInt16";
                break;
            case PixelType.UInt:
                PixelTypeString = "UInt32";
                break;
            case PixelType.Float:
                PixelTypeString = "Float32";
                break;
        }

        // Pixel sizes are always written as 1.0 and the time size as 1, because the image itself
        // carries no spacing. HeaderOffset is 0 because the raw file starts directly with voxel
        // data.
        var contents = "{" +
                       $"\n\tSizeX: {this.Width}," +
                       $"\n\tSizeY: {this.Height}," +
                       $"\n\tSizeZ: {this.Depth}," +
                       $"\n\tSizeT: 1," +
                       $"\n\tSizeC: {this.Channels}," +
                       "\n\tPixelType: \"" + PixelTypeString + "\"," +
                       "\n\tPixelSizeX: 1.0," +
                       "\n\tPixelSizeY: 1.0," +
                       "\n\tPixelSizeZ: 1.0," +
                       "\n\tPixelSizeT: 1.0," +
                       "\n\tHeaderOffset: 0," +
                       "\n\tName: \"" + Path.GetFileNameWithoutExtension(filename) + "\"," +
                       "\n\tRawFile: \"" + Path.GetFileName(filename) + "\"," +
                       "\n}";
        // The sidecar is written next to the raw file with its extension replaced. For example,
        // out.raw gets out.rawinfo, and a name with no extension gains the .rawinfo extension.
        File.WriteAllText(Path.ChangeExtension(filename, "rawinfo"), contents);
    }

    /// <summary>
    /// Gets the stride of the image pixel type.
    /// </summary>
    public int Stride {
        get
        {
            // The stride is bytes per voxel for one channel. A type not listed falls through to 0,
            // which makes SizeInBytes 0.
            switch (this.PixelType) {
                case PixelType.UChar:
                   return 1;
                case PixelType.UShort:
                    return 2;
                case PixelType.UInt:
                case PixelType.Float:
                    return 4;
            }

            return 0;
        }
    }

    /// <summary>
    /// Determines if the image pixel type is compatible with the specified type.
    /// </summary>
    /// <typeparam name="T">The type to check compatibility with.</typeparam>
    /// <returns>True if the image pixel type is compatible with the specified type; otherwise, false.</returns>
    private bool IsCompatibleType<T>() where T:struct {
        // Each pixel type matches exactly one CLR type. Signed or wider types such as short or
        // double are rejected even when their size would fit.
        switch (this.PixelType) {
            case PixelType.UChar: return typeof(T) == typeof(byte);
            case PixelType.UShort: return typeof(T) == typeof(ushort);
            case PixelType.UInt: return typeof(T) == typeof(uint);
            case PixelType.Float: return typeof(T) == typeof(float);
        }

        return false;
    }
};
