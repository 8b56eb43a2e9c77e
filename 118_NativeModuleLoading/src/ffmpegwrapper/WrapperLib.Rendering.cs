using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

// The native halves of the wrapper, whose C++ code is absent: the format list the native shims
// built, the rendering entry points, and a stand-in for the statically linked FFmpeg encoder
// (VideoEncoder) that hands the frames to the ffmpeg program; Media Foundation (H264) is not available.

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

/// <summary>Stand-in for the native FFmpeg encoder: the frames go to the ffmpeg program (Debian's ffmpeg).</summary>
internal struct VideoEncoder
{
}

internal sealed class FFmpegStandInWriter : IDisposable
{
    private readonly Process m_ffmpeg;
    private readonly Stream m_in;
    private readonly StringBuilder m_errors = new StringBuilder();
    private readonly int m_width;
    private readonly int m_height;

    /// <summary>Starts ffmpeg reading raw 24 bit frames of width x height from its input and writing the format's container and codec to fileName.</summary>
    public FFmpegStandInWriter(string fileName, int width, int height, VideoFormat format)
    {
        m_width = width;
        m_height = height;
        string bitrate = format.Resolution != null && format.Resolution.UseBitrate ? " -b:v " + format.Resolution.Bitrate + "M" : "";
        var info = new ProcessStartInfo("ffmpeg", "-y -loglevel error -f rawvideo -pix_fmt bgr24 -s " + width + "x" + height + " -r " + format.FrameRate
            + " -i - -c:v mpeg4" + bitrate + " -f " + format.Codec.FFmpegContainerName + " \"" + fileName + "\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardError = true,
        };
        m_ffmpeg = Process.Start(info);
        m_ffmpeg.ErrorDataReceived += (sender, e) => { lock (m_errors) m_errors.AppendLine(e.Data); };
        m_ffmpeg.BeginErrorReadLine();
        m_in = m_ffmpeg.StandardInput.BaseStream;
    }

    public int Width => m_width;

    public int Height => m_height;

    /// <summary>Sends a frame of the writer's size, its rows top-down, or bottom-up with flipY.</summary>
    public void WriteFrame(Bitmap bitmap, bool flipY)
    {
        if (bitmap.Width != m_width || bitmap.Height != m_height)
            throw new ArgumentException("The given bitmap does not fit the video resolution");
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, m_width, m_height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
        try
        {
            byte[] row = new byte[m_width * 3];
            for (int i = 0; i < m_height; i++)
            {
                int y = flipY ? m_height - 1 - i : i;
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                m_in.Write(row, 0, row.Length);
            }
        }
        catch (IOException)
        {
            m_ffmpeg.WaitForExit();
            throw Failure();
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    /// <summary>ffmpeg's messages, as the error of a failed run.</summary>
    private IOException Failure()
    {
        lock (m_errors)
            return new IOException("ffmpeg could not write the video: " + m_errors.ToString().Trim());
    }

    /// <summary>Ends the input and waits for ffmpeg; a failed run throws its messages.</summary>
    public void Dispose()
    {
        try { m_in.Close(); } catch (IOException) { }
        m_ffmpeg.WaitForExit();
        if (m_ffmpeg.ExitCode != 0)
            throw Failure();
    }
}

internal partial class Helpers
{
    private FFmpegStandInWriter m_writer;

    /// <summary>
    /// Readies the encoder for settings: the stand-in writes MPEG-4 video only, in the format's
    /// container; other codecs are refused.
    /// </summary>
    public void initializeRendering(Settings settings)
    {
        if (settings?.CodecSettings == null || string.IsNullOrEmpty(settings.Filename))
            throw new ArgumentException("No video format or file name.");
        if (settings.CodecSettings.Codec.FFmpegCodecId != Module1.CodecIdMpeg4)
            throw new NotSupportedException("The encoder writes MPEG-4 video only; " + settings.CodecSettings.Codec.Name + " is not available.");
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
            m_writer = new FFmpegStandInWriter(settings.Filename, auto ? bitmap.Width : resolution.Width, auto ? bitmap.Height : resolution.Height, settings.CodecSettings);
        }
        m_writer.WriteFrame(bitmap, flipY);
        return true;
    }

    public bool finalizeRendering()
    {
        FFmpegStandInWriter writer = m_writer;
        m_writer = null;
        writer?.Dispose();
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
    /// <summary>Spherical (360°) metadata goes into an MP4 container; the encoder stand-in adds none.</summary>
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
