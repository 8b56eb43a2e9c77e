using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

// The native halves of the wrapper, whose C++ code is absent: the format list the native shims
// built, the rendering entry points, and a plain stand-in for the statically linked FFmpeg encoder
// (VideoEncoder) that writes uncompressed AVI files; Media Foundation (H264) is not available.

namespace ffmpegwrapper;

/// <summary>The native shims that build the video formats the wrapper offers.</summary>
internal static class Module1
{
    internal const int CodecIdMpeg4 = 13;
    internal const int CodecIdH264 = 28;
    internal const int CodecIdPng = 62;

    private static List<VideoResolution> Resolutions(bool withBitrates)
    {
        return withBitrates
            ? new List<VideoResolution> { new VideoResolution(1280, 720, 4, 8, 16), new VideoResolution(1920, 1080, 8, 16, 32), new VideoResolution(3840, 2160, 20, 40, 80) }
            : new List<VideoResolution> { new VideoResolution(-1, -1), new VideoResolution(640, 480), new VideoResolution(1280, 720), new VideoResolution(1920, 1080) };
    }

    private static VideoFormat Create(string name, string extension, string restriction, string container, bool customFrameRate, int codecId, bool withBitrates)
    {
        var codec = new VideoCodec(name, extension, restriction, container, customFrameRate) { FFmpegCodecId = codecId };
        List<VideoResolution> resolutions = Resolutions(withBitrates);
        return new VideoFormat(codec, resolutions[0], resolutions, 25u);
    }

    internal static VideoFormat FFmpegWrapper_MPEG4() => Create("MPEG4", "mp4", null, "mp4", true, CodecIdMpeg4, false);

    internal static VideoFormat FFmpegWrapper_AVI_MPEG4() => Create("AVI (MPEG4)", "avi", null, "avi", true, CodecIdMpeg4, false);

    internal static VideoFormat FFmpegWrapper_PNG() => Create("PNG", "png", "Writes one PNG file per frame.", "image2", true, CodecIdPng, false);

    internal static VideoFormat FFmpegWrapper_H264() => Create("H264", "mp4", "Needs Windows Media Foundation.", "mp4", true, CodecIdH264, true);
}

/// <summary>Stand-in for the native FFmpeg encoder: the frames as an uncompressed 24 bit AVI.</summary>
internal struct VideoEncoder
{
}

internal sealed class AviStandInWriter : IDisposable
{
    private readonly BinaryWriter m_out;
    private readonly int m_width;
    private readonly int m_height;
    private readonly int m_rowBytes;
    private readonly List<long> m_frameOffsets = new List<long>();
    private readonly long m_moviStart;
    private readonly long m_riffSizeAt, m_totalFramesAt, m_lengthAt, m_moviSizeAt;

    public AviStandInWriter(string fileName, int width, int height, uint frameRate)
    {
        m_width = width;
        m_height = height;
        m_rowBytes = (width * 3 + 3) & ~3;
        m_out = new BinaryWriter(File.Create(fileName));
        uint frame = (uint)(m_rowBytes * height);
        Fourcc("RIFF"); m_riffSizeAt = m_out.BaseStream.Position; m_out.Write(0u); Fourcc("AVI ");
        Fourcc("LIST"); m_out.Write(4u + 64 + 12 + 64 + 48); Fourcc("hdrl");
        Fourcc("avih"); m_out.Write(56u);
        m_out.Write(1000000u / Math.Max(1u, frameRate)); m_out.Write(frame * Math.Max(1u, frameRate)); m_out.Write(0u); m_out.Write(0x10u);
        m_totalFramesAt = m_out.BaseStream.Position; m_out.Write(0u); m_out.Write(0u); m_out.Write(1u); m_out.Write(frame);
        m_out.Write((uint)width); m_out.Write((uint)height); m_out.Write(new byte[16]);
        Fourcc("LIST"); m_out.Write(4u + 64 + 48); Fourcc("strl");
        Fourcc("strh"); m_out.Write(56u); Fourcc("vids"); Fourcc("DIB "); m_out.Write(0u); m_out.Write(0u); m_out.Write(0u);
        m_out.Write(1u); m_out.Write(Math.Max(1u, frameRate)); m_out.Write(0u);
        m_lengthAt = m_out.BaseStream.Position; m_out.Write(0u); m_out.Write(frame); m_out.Write(uint.MaxValue); m_out.Write(0u);
        m_out.Write((short)0); m_out.Write((short)0); m_out.Write((short)width); m_out.Write((short)height);
        Fourcc("strf"); m_out.Write(40u);
        m_out.Write(40u); m_out.Write(width); m_out.Write(height); m_out.Write((short)1); m_out.Write((short)24); m_out.Write(0u); m_out.Write(frame);
        m_out.Write(0); m_out.Write(0); m_out.Write(0u); m_out.Write(0u);
        Fourcc("LIST"); m_moviSizeAt = m_out.BaseStream.Position; m_out.Write(0u); m_moviStart = m_out.BaseStream.Position; Fourcc("movi");
    }

    public int Width => m_width;

    public int Height => m_height;

    private void Fourcc(string code)
    {
        m_out.Write(Encoding.ASCII.GetBytes(code));
    }

    /// <summary>Appends a frame of the writer's size; its rows go bottom-up as DIBs store them, or top-down with flipY.</summary>
    public void WriteFrame(Bitmap bitmap, bool flipY)
    {
        if (bitmap.Width != m_width || bitmap.Height != m_height)
            throw new ArgumentException("The given bitmap does not fit the video resolution");
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, m_width, m_height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
        try
        {
            m_frameOffsets.Add(m_out.BaseStream.Position - m_moviStart);
            Fourcc("00db");
            m_out.Write((uint)(m_rowBytes * m_height));
            byte[] row = new byte[m_rowBytes];
            for (int i = 0; i < m_height; i++)
            {
                int y = flipY ? i : m_height - 1 - i;
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, m_width * 3);
                m_out.Write(row);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    public void Dispose()
    {
        long moviEnd = m_out.BaseStream.Position;
        Fourcc("idx1");
        m_out.Write((uint)(16 * m_frameOffsets.Count));
        foreach (long offset in m_frameOffsets)
        {
            Fourcc("00db"); m_out.Write(0x10u); m_out.Write((uint)offset); m_out.Write((uint)(m_rowBytes * m_height));
        }
        long end = m_out.BaseStream.Position;
        m_out.Seek((int)m_riffSizeAt, SeekOrigin.Begin); m_out.Write((uint)(end - 8));
        m_out.Seek((int)m_totalFramesAt, SeekOrigin.Begin); m_out.Write((uint)m_frameOffsets.Count);
        m_out.Seek((int)m_lengthAt, SeekOrigin.Begin); m_out.Write((uint)m_frameOffsets.Count);
        m_out.Seek((int)m_moviSizeAt, SeekOrigin.Begin); m_out.Write((uint)(moviEnd - m_moviStart));
        m_out.Close();
    }
}

internal partial class Helpers
{
    private AviStandInWriter m_writer;

    /// <summary>
    /// Readies the encoder for settings: the stand-in writes the AVI container only (any codec of
    /// it, stored uncompressed); other containers are refused.
    /// </summary>
    public void initializeRendering(Settings settings)
    {
        if (settings?.CodecSettings == null || string.IsNullOrEmpty(settings.Filename))
            throw new ArgumentException("No video format or file name.");
        if (settings.CodecSettings.Codec.FFmpegContainerName != "avi")
            throw new NotSupportedException("The encoder writes AVI files only; " + settings.CodecSettings.Codec.Name + " is not available.");
        if (settings.CodecSettings.FrameRate == 0)
            throw new ArgumentException("The frame rate must be above zero.");
    }

    /// <summary>Writes one frame; the first frame sets the size when the resolution is "Auto".</summary>
    public bool renderBitmap(Settings settings, Bitmap bitmap, bool flipY)
    {
        if (m_writer == null)
        {
            VideoResolution resolution = settings.CodecSettings.Resolution;
            bool auto = resolution == null || resolution.Width <= 0 || resolution.Height <= 0;
            m_writer = new AviStandInWriter(settings.Filename, auto ? bitmap.Width : resolution.Width, auto ? bitmap.Height : resolution.Height, settings.CodecSettings.FrameRate);
        }
        m_writer.WriteFrame(bitmap, flipY);
        return true;
    }

    public bool finalizeRendering()
    {
        m_writer?.Dispose();
        m_writer = null;
        return true;
    }

    /// <summary>Encodes settings.FrameCount test images; false when the format can't be written.</summary>
    public bool EncoderTest(Settings settings)
    {
        VideoResolution resolution = settings.CodecSettings.Resolution;
        int width = resolution.Width > 0 ? resolution.Width : 640, height = resolution.Height > 0 ? resolution.Height : 480;
        try
        {
            using (var renderer = new VideoRenderer())
            {
                renderer.initializeRendering(settings);
                foreach (Bitmap bitmap in generateTestImages((int)settings.FrameCount, width, height))
                    using (bitmap)
                        if (!renderer.renderBitmap(bitmap))
                            return false;
                return renderer.finalizeRendering();
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>A 24 bit bitmap of a BGRA buffer (the alpha bytes dropped).</summary>
    public static unsafe Bitmap BufferToBitmap24(byte* BGRAbuffer, uint width, uint height)
    {
        var bitmap = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb);
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, (int)width, (int)height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
        try
        {
            for (uint y = 0; y < height; y++)
            {
                byte* target = (byte*)data.Scan0 + y * data.Stride;
                byte* source = BGRAbuffer + y * width * 4;
                for (uint x = 0; x < width; x++)
                {
                    target[x * 3] = source[x * 4];
                    target[x * 3 + 1] = source[x * 4 + 1];
                    target[x * 3 + 2] = source[x * 4 + 2];
                }
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
        return bitmap;
    }
}

public partial class FMWrapper
{
    private const int E_NOTIMPL = unchecked((int)0x80004001);

    /// <summary>Media Foundation is absent here: no frame can be written.</summary>
    private static unsafe int WriteFrame(IMFSinkWriter* sinkWriter, uint stream, long timeStamp, byte* buffer)
    {
        return E_NOTIMPL;
    }

    public void Shutdown()
    {
    }
}

public partial class VideoRenderer
{
    /// <summary>Spherical (360°) metadata goes into an MP4 container; the encoder here writes AVI files, which carry none.</summary>
    public static void InjectSphericalVideoData(string fileName, string applicationName) { }

    /// <summary>
    /// Starts rendering to settings.Filename: PNG sequences are written by renderBitmap itself,
    /// everything else through the encoder, which refuses what it can't write (H264 needs Media
    /// Foundation, which is absent here).
    /// </summary>
    public void initializeRendering(Settings settings)
    {
        finalizeRendering();
        if (settings?.CodecSettings == null)
            throw new ArgumentException("No video format.");
        int codecId = settings.CodecSettings.Codec.FFmpegCodecId;
        if (codecId != Module1.CodecIdPng)
        {
            if (codecId == Module1.CodecIdH264 || codecId == 1211250229)
                throw new NotSupportedException("H264 needs Windows Media Foundation, which is not available.");
            var helper = new Helpers();
            helper.initializeRendering(settings);
            m_helper = helper;
        }
        m_settings = settings;
        m_currentFrame = 0;
    }
}
