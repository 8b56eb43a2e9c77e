/*
 * Describes video output formats and renders bitmaps into them; the TRACE symbol is defined so
 * that the Trace.WriteLine calls are compiled in. VideoResolution, VideoCodec and VideoFormat are
 * plain data holders that FFmpegWrapper.CreateVideoFormatList fills, and Settings bundles one
 * chosen format with a file name and a frame count. VideoRenderer.renderBitmap picks the output
 * route from the codec id: id 62 writes each bitmap to its own PNG file, ids 28 and 1211250229 go
 * to FMWrapper when one exists, and any other id is handed to Helpers. finalizeRendering releases
 * those helpers and clears the settings, and Dispose calls it. Helpers also draws labelled test
 * images and runs a full test over every format and resolution, logging each result.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ffmpegwrapper;

public class VideoResolution
{
    /// <summary>
    /// Set only by the five-argument constructor; otherwise the flag stays false and the three
    /// bitrate tiers stay zero.
    /// </summary>
    internal bool UseBitrate;

    internal uint LowBitrate;

    internal uint MediumBitrate;

    internal uint HighBitrate;

    private int m_width;

    private int m_height;

    private uint m_bitrate;

    public int Width
    {
        get
        {
            return m_width;
        }
        set
        {
            m_width = value;
        }
    }

    public int Height
    {
        get
        {
            return m_height;
        }
        set
        {
            m_height = value;
        }
    }

    public uint Bitrate
    {
        get
        {
            return m_bitrate;
        }
        set
        {
            m_bitrate = value;
        }
    }

    public override string ToString()
    {
        int num = m_width;
        // A width of -1 marks the automatic resolution and prints "Auto" whatever the height; any
        // other width prints as width x height, so 640 and 480 give "640x480".
        if (num == -1)
        {
            return "Auto";
        }
        string result = string.Concat(num.ToString() + "x", m_height.ToString());
        GC.KeepAlive(this);
        return result;
    }

    internal VideoResolution(int width, int height)
        : base()
    {
        m_width = width;
        m_height = height;
        m_bitrate = 0u;
        UseBitrate = false;
        LowBitrate = 0u;
        MediumBitrate = 0u;
        HighBitrate = 0u;
    }

    internal VideoResolution(int width, int height, uint lowBitrate, uint mediumBitrate, uint highBitrate)
        : base()
    {
        m_width = width;
        m_height = height;
        // The current bitrate starts at the medium tier, so tiers 2, 4 and 8 give a Bitrate of 4.
        m_bitrate = mediumBitrate;
        UseBitrate = true;
        LowBitrate = lowBitrate;
        MediumBitrate = mediumBitrate;
        HighBitrate = highBitrate;
    }
}

public class VideoCodec
{
    private string m_name;

    private string m_extension;

    private string m_restriction;

    private string m_ffmpegCodec;

    private int m_ffmpegCodecId;

    private bool m_customFrameRate;

    public string Name => m_name;

    public string Extension => m_extension;

    public bool HasRestriction
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            // A null or empty restriction counts as no restriction.
            bool result = !string.IsNullOrEmpty(m_restriction);
            GC.KeepAlive(this);
            return result;
        }
    }

    public string Restriction => m_restriction;

    public bool SupportsCustomFrameRate
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get { return m_customFrameRate; }
    }

    internal VideoCodec(string clearName, string etension, string restriction, string ffmpegCodecName, [MarshalAs(UnmanagedType.U1)] bool supportsCustomFrameRate)
        : base()
    {
        m_name = clearName;
        m_extension = etension;
        m_restriction = restriction;
        m_ffmpegCodec = ffmpegCodecName;
        // Starts at 0; the internal setter is the only way to give it the id that VideoRenderer
        // compares against.
        m_ffmpegCodecId = 0;
        m_customFrameRate = supportsCustomFrameRate;
    }

    /// <summary>
    /// Returns the ffmpeg name passed as the constructor's fourth argument.
    /// </summary>
    internal string FFmpegContainerName => m_ffmpegCodec;

    internal int FFmpegCodecId
    {
        get
        {
            return m_ffmpegCodecId;
        }
        set
        {
            m_ffmpegCodecId = value;
        }
    }
}

public class VideoFormat
{
    private VideoCodec m_codec;

    private VideoResolution m_resolution;

    private List<VideoResolution> m_available;

    private uint m_frameRate;

    public VideoCodec Codec => m_codec;

    public VideoResolution Resolution
    {
        get
        {
            return m_resolution;
        }
        set
        {
            m_resolution = value;
        }
    }

    public uint FrameRate
    {
        get
        {
            return m_frameRate;
        }
        set
        {
            m_frameRate = value;
        }
    }

    public ReadOnlyCollection<VideoResolution> AvailableResolutions
    {
        get
        {
            // Returns a read-only wrapper over the stored list, so later changes to that list show
            // through it.
            ReadOnlyCollection<VideoResolution> result = m_available.AsReadOnly();
            GC.KeepAlive(this);
            return result;
        }
    }

    public override string ToString()
    {
        string name = m_codec.Name;
        GC.KeepAlive(this);
        return name;
    }

    internal VideoFormat(VideoCodec codec, VideoResolution resolution, List<VideoResolution> availableResolutions, uint frameRate)
        : base()
    {
        m_codec = codec;
        m_resolution = resolution;
        m_frameRate = frameRate;
        // The list is kept as passed rather than copied, and Resolution is never checked against
        // it.
        m_available = availableResolutions;
    }
}

public class Settings
{
    private string m_filename;

    private uint m_frameCount;

    private VideoFormat? m_codec;

    public string Filename
    {
        get
        {
            return m_filename;
        }
        set
        {
            m_filename = value;
        }
    }

    public uint FrameCount
    {
        get
        {
            return m_frameCount;
        }
        set
        {
            m_frameCount = value;
        }
    }

    public VideoFormat? CodecSettings
    {
        get
        {
            return m_codec;
        }
        set
        {
            m_codec = value;
        }
    }

    public Settings()
        : base()
    {
        // Starts with an empty file name, zero frames and no format; FMWrapper reads CodecSettings
        // directly, so it must be set before an FMWrapper is built from these settings.
        string empty = string.Empty;
        m_filename = empty;
        m_frameCount = 0u;
        m_codec = null;
    }
}

internal partial class Helpers
{
    private unsafe VideoEncoder* m_ffmpeg;

    public ImageCodecInfo getEncoder(ImageFormat imageFormat)
    {
        try
        {
            // Scans every installed encoder and keeps the last one whose format id matches; if
            // none matches, or any exception is thrown, the result is null.
            ImageCodecInfo[] imageEncoders = ImageCodecInfo.GetImageEncoders();
            ImageCodecInfo result = null;
            for (int i = 0; i < imageEncoders.Length; i++)
            {
                ImageCodecInfo imageCodecInfo = imageEncoders[i];
                if (imageCodecInfo.FormatID == imageFormat.Guid)
                {
                    result = imageCodecInfo;
                }
            }
            return result;
        }
        catch (Exception)
        {
        }
        return null;
    }

    public Bitmap createBitmap(int width, int height, string text, Color bgcolor, float textsize)
    {
        Font font = new Font("Courier", textsize);
        SolidBrush brush = new SolidBrush(bgcolor);
        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        Graphics val = Graphics.FromImage(bitmap);
        val.FillRectangle(brush, 0, 0, width, height);
        SizeF sizeF = val.MeasureString(text, font);
        // height / 2 is integer division done before the cast, so for height 480 and text 60
        // pixels tall the text starts at y = 240 - 30 = 210; an odd height of 481 gives the same
        // 210.
        float num = (float)((float)(height / 2) - sizeF.Height * 0.5);
        float textX = (float)((float)(width / 2) - sizeF.Width * 0.5);
        val.DrawString(text, font, Brushes.Black, textX, num);
        GC.KeepAlive(this);
        return bitmap;
    }

    public List<Bitmap> generateTestImages(int count, int width, int height)
    {
        List<Bitmap> list = new List<Bitmap>();
        Random random = new Random();
        Color gainsboro = Color.Gainsboro;
        int num = 0;
        // A zero or negative count returns an empty list without entering the loop.
        if (0 >= count)
        {
            GC.KeepAlive(this);
            return list;
        }
        do
        {
            // Next(10) returns 0 through 9, so each image gets one of the ten listed colors.
            switch (random.Next(10))
            {
                case 0:
                    gainsboro = Color.Aquamarine;
                    break;
                case 1:
                    gainsboro = Color.Red;
                    break;
                case 2:
                    gainsboro = Color.Maroon;
                    break;
                case 3:
                    gainsboro = Color.Green;
                    break;
                case 4:
                    gainsboro = Color.Yellow;
                    break;
                case 5:
                    gainsboro = Color.Crimson;
                    break;
                case 6:
                    gainsboro = Color.CornflowerBlue;
                    break;
                case 7:
                    gainsboro = Color.HotPink;
                    break;
                case 8:
                    gainsboro = Color.Goldenrod;
                    break;
                case 9:
                    gainsboro = Color.LightSalmon;
                    break;
                default:
                    gainsboro = Color.Gainsboro;
                    break;
            }
            // Labels count up from "Image 0" to one less than count.
            string text = $"Image {num:D}";
            Bitmap bitmap = createBitmap(width, height, text, gainsboro, 50f);
            list.Add(bitmap);
            num++;
        }
        while (num < count);
        GC.KeepAlive(this);
        return list;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool FullTest()
    {
        string text = null;
        List<VideoFormat> list = FFmpegWrapper.CreateVideoFormatList();
        Settings settings = null;
        SaveFileDialog val = new SaveFileDialog();
        val.Filter = "All files (*.*)|*.*";
        // Any result other than OK, such as cancelling, ends the test at once with false and
        // writes no log.
        DialogResult dialogResult = ((CommonDialog)val).ShowDialog();
        if (dialogResult != DialogResult.OK)
        {
            GC.KeepAlive(this);
            return false;
        }
        string fileName = val.FileName;
        // The log sits beside the chosen file with ".log" appended, so "test" gives "test.log".
        TextWriter textWriter = new StreamWriter(fileName + ".log");
        Trace.WriteLine("***** Starting Encoder Test ******");
        foreach (VideoFormat item in list)
        {
            foreach (VideoResolution availableResolution in item.AvailableResolutions)
            {
                string extensionSeparator = ".";
                string resolutionSeparator = " ";
                string codecSeparator = " ";
                // With file name "test", codec name "X", resolution 640x480 and extension "mp4",
                // the result is "test X 640x480.mp4".
                text = fileName + codecSeparator + item.ToString() + resolutionSeparator + availableResolution.ToString() + extensionSeparator + item.Codec.Extension;
                if (File.Exists(text))
                {
                    // Any earlier output with the same name is removed first, so each encoder test
                    // starts with no file.
                    File.Delete(text);
                }
                settings = new Settings();
                // The shared VideoFormat is changed in place, so after the loops its Resolution is
                // the last one tried.
                item.Resolution = availableResolution;
                settings.CodecSettings = item;
                settings.Filename = text;
                // Each combination is encoded with only five frames.
                settings.FrameCount = 5u;
                if (EncoderTest(settings))
                {
                    Trace.WriteLine(text + " \t OK.");
                    textWriter.WriteLine(text + " \t OK.");
                }
                else
                {
                    Trace.WriteLine(text + " \t Failed.");
                    textWriter.WriteLine(text + " \t Failed.");
                }
            }
        }
        textWriter.Close();
        Trace.WriteLine("***** Finished Encoder Test ******");
        GC.KeepAlive(this);
        return true;
    }
}

public static class FFmpegWrapper
{
    public static List<VideoFormat> CreateVideoFormatList()
    {
        List<VideoFormat> list = new List<VideoFormat>();
        // A new list is built on every call, always in this fixed order.
        list.Add(Module1.FFmpegWrapper_MPEG4());
        list.Add(Module1.FFmpegWrapper_AVI_MPEG4());
        list.Add(Module1.FFmpegWrapper_PNG());
        list.Add(Module1.FFmpegWrapper_H264());
        return list;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool FullTest()
    {
        return new Helpers().FullTest();
    }
}

public partial class FMWrapper
{
    private VideoResolution resolution;

    private uint videoResolution;

    private uint fps;

    private uint frameDuration;

    private uint bitRate;

    private string filename;

    private unsafe IMFSinkWriter* sinkWriter;

    private uint stream;

    private long timeStamp;

    public VideoResolution Resolution => resolution;

    public unsafe FMWrapper(Settings settings)
    {
        resolution = settings.CodecSettings.Resolution;
        fps = settings.CodecSettings.FrameRate;
        filename = settings.Filename;
        // Bitrate is scaled by 1,048,576 (2^20), so 4 becomes 4,194,304; values of 4096 or more
        // wrap around in unchecked uint arithmetic.
        bitRate = (settings.CodecSettings.Resolution.Bitrate * 1048576u);
        int num = resolution.Height;
        // Pixel count: 1920 by 1080 gives 2,073,600.
        videoResolution = (uint)(resolution.Width * num);
        // Integer division: 25 fps gives 400,000 per frame and 30 fps gives 333,333; a frame rate
        // of 0 throws DivideByZeroException.
        frameDuration = 10000000u / fps;
        sinkWriter = null;
        timeStamp = 0L;
    }

    public unsafe void WriteBitmap(Bitmap bmp)
    {
        int num = resolution.Width;
        if (bmp.Width == num)
        {
            int height = resolution.Height;
            if (bmp.Height == height)
            {
                // Flips the caller's bitmap in place before its pixels are locked, so the caller
                // sees it upside down afterwards.
                bmp.RotateFlip(RotateFlipType.RotateNoneFlipY);
                Size size = bmp.Size;
                Point point = new Point(0, 0);
                Rectangle rect = new Rectangle(point, size);
                // Pixels are read as 32-bit ARGB whatever the bitmap's own pixel format is.
                BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                IntPtr scan = bitmapData.Scan0;
                byte* buffer = (byte*)scan.ToPointer();
                int hresult = WriteFrame(sinkWriter, stream, timeStamp, buffer);
                if (hresult >= 0)
                {
                    // The timestamp advances only after a non-negative result, so at 25 fps the
                    // frames are stamped 0, 400,000, 800,000 and so on.
                    timeStamp = frameDuration + timeStamp;
                    bmp.UnlockBits(bitmapData);
                    GC.KeepAlive(this);
                    return;
                }
                // A negative result is raised as a Win32Exception carrying that code.
                throw new Win32Exception(hresult);
            }
        }
        // Reached when either the width or the height differs from the configured resolution.
        throw new ArgumentException("The given bitmap does not fit the video resolution");
    }
}

public partial class VideoRenderer : IDisposable
{
    private static byte[] SphericalVideoUuid;

    private static byte[] TrakBoxId;

    private unsafe Settings m_settings;

    private unsafe Helpers m_helper;

    private unsafe FMWrapper m_mfwrapper;

    /// <summary>
    /// Counts frames written on the PNG route only; the shorter renderBitmap overloads use it as
    /// the file-name postfix.
    /// </summary>
    private int m_currentFrame;

    public VideoRenderer()
        : base()
    {
    }

    private void ReleaseOnDispose()
    {
        finalizeRendering();
    }

    private void ReleaseOnFinalize()
    {
        finalizeRendering();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool renderBitmap(Bitmap bitmap, [MarshalAs(UnmanagedType.U1)] bool flipY, string postfix)
    {
        Settings settings = m_settings;
        // Without settings, for example after finalizeRendering has run, nothing is rendered and
        // false is returned.
        if (settings == null)
        {
            return false;
        }
        bool result = false;
        if (settings.CodecSettings.Codec.FFmpegCodecId == 62)
        {
            // The counter is raised before saving, but the postfix was already taken from it, so
            // the first call made without a postfix writes "_0".
            m_currentFrame++;
            // The file goes in the same directory as the configured file, named after it with the
            // postfix: "clip.mp4" with postfix "3" gives "clip_3.png".
            string text = Path.Combine(Path.GetDirectoryName(m_settings.Filename), Path.GetFileNameWithoutExtension(settings.Filename) + "_" + postfix + ".png");
            if (flipY)
            {
                bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
            }
            bitmap.Save(text, ImageFormat.Png);
            result = true;
        }
        else if (m_mfwrapper != null && (m_settings.CodecSettings.Codec.FFmpegCodecId == 28 || m_settings.CodecSettings.Codec.FFmpegCodecId == 1211250229))
        {
            // Reached only when an FMWrapper exists and the id is 28 or 1211250229; otherwise the
            // bitmap falls through to Helpers, and with no Helpers the result stays false. flipY
            // is not used on this route because WriteBitmap always flips.
            m_mfwrapper.WriteBitmap(bitmap);
            result = true;
        }
        else
        {
            Helpers helpers = m_helper;
            if (helpers != null)
            {
                result = helpers.renderBitmap(m_settings, bitmap, flipY);
            }
        }
        GC.KeepAlive(this);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool renderBitmap(Bitmap bitmap, [MarshalAs(UnmanagedType.U1)] bool flipY)
    {
        int num = m_currentFrame;
        bool result = renderBitmap(bitmap, flipY, num.ToString());
        GC.KeepAlive(this);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool renderBitmap(Bitmap bitmap)
    {
        int num = m_currentFrame;
        bool result = renderBitmap(bitmap, false, num.ToString());
        GC.KeepAlive(this);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool finalizeRendering()
    {
        // Starts as true, so with no Helpers the result is true; otherwise it is whatever Helpers
        // reports.
        bool flag = true;
        Helpers helpers = m_helper;
        if (helpers != null)
        {
            flag = helpers.finalizeRendering();
            m_helper = null;
        }
        FMWrapper mfwrapper = m_mfwrapper;
        if (mfwrapper != null)
        {
            mfwrapper.Shutdown();
            m_mfwrapper = null;
        }
        // Every field is cleared, so a second call finds nothing to release and returns true, and
        // renderBitmap then returns false.
        m_settings = null;
        return flag;
    }

    public static unsafe Bitmap CreateBitmap24(byte* BGRAbuffer, uint width, uint height)
    {
        return Helpers.BufferToBitmap24(BGRAbuffer, width, height);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    private static bool ContainsSphericalInformation(TagLib.Mpeg4.File mp4File, int startPosition)
    {
        // Each box's 4-byte size field sits just before its type, so 4 is subtracted to reach the
        // box start. A miss makes Find return -1, giving -5, which the check below treats as no
        // box found.
        long num = mp4File.Find((TagLib.ByteVector)"uuid", startPosition) - 4;
        if (num > 0)
        {
            while (true)
            {
                TagLib.Mpeg4.BoxHeader boxHeader = new TagLib.Mpeg4.BoxHeader(mp4File, num);
                mp4File.Seek(boxHeader.HeaderSize + num);
                // The box payload is read as UTF-8, and the box counts as spherical when that text
                // contains "Spherical".
                string value = mp4File.ReadBlock((int)boxHeader.DataSize).ToString(TagLib.StringType.UTF8);
                if (!string.IsNullOrEmpty(value) && value.Contains("Spherical"))
                {
                    return true;
                }
                // The next search starts just past this box, so a box at 1000 with total size 200
                // resumes the search at 1200.
                long nextSearchStart = boxHeader.TotalBoxSize + num;
                num = mp4File.Find((TagLib.ByteVector)"uuid", nextSearchStart) - 4;
                if (num <= 0)
                {
                    break;
                }
            }
        }
        return false;
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Both branches do the same thing, so cleanup runs whether or not the call comes from
        // Dispose.
        if (disposing)
        {
            finalizeRendering();
        }
        else
        {
            finalizeRendering();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // Finalization is suppressed because finalizeRendering has already released and cleared
        // everything.
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }

    static VideoRenderer()
    {
        // Fills the two static byte arrays once, before the type is first used.
        byte[] array = new byte[16] { 255, 204, 130, 99, 248, 85, 74, 147, 136, 20, 88, 122, 2, 82, 31, 221 };
        SphericalVideoUuid = array;
        array = new byte[4] { 116, 114, 97, 107 };
        TrakBoxId = array;
    }
}
