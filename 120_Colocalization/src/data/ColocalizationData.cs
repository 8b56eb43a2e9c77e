/*
 * Holds a 256 by 256 table of counts and two thresholds, and renders the table as a heat map.
 * Counts are drawn on a log scale normalized to the largest count, optionally ignoring the first
 * and last bin on each axis. GetHeatColor turns a normalized value into black, a
 * blue-to-red-to-yellow-to-white ramp, or white. ReverseHeatmap maps a scale position back to a
 * count. Thresholds change only through SetThresholds, which raises ThresholdChanged once both
 * values are stored.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using Vision.Wpf.Controls;

namespace Colocalization.data;

internal class ColocalizationData : PropertyChangedModel
{
    private long[,] m_colocBuffer;
    private int m_thresholdCh1;
    private int m_thresholdCh2;

    public ColocDataState State;

    public ColocalizationData()
    {
        m_colocBuffer = new long[256, 256];
        State = ColocDataState.Invalid;
        m_thresholdCh1 = 20;
        m_thresholdCh2 = 20;
    }

    public event EventHandler? ThresholdChanged;

    public int ThresholdCh1
    {
        get { return m_thresholdCh1; }
        private set
        {
            if (m_thresholdCh1 != value)
            {
                m_thresholdCh1 = value;
                OnPropertyChanged(nameof(ThresholdCh1));
            }
        }
    }

    public int ThresholdCh2
    {
        get { return m_thresholdCh2; }
        private set
        {
            if (m_thresholdCh2 != value)
            {
                m_thresholdCh2 = value;
                OnPropertyChanged(nameof(ThresholdCh2));
            }
        }
    }


    public long[,] ColocBuffer => m_colocBuffer;

    /// <summary>
    /// Inverts the log scaling used in CreateHeatmapCore. With maxValue 999, position 1/3 gives
    /// exp(ln 1000 / 3) - 1 = 9, and a count of 9 maps back to ln 10 / ln 1000 = 1/3. Positions
    /// outside (0, 1) clamp to 0 and maxValue.
    /// </summary>
    public static long ReverseHeatmap(long maxValue, double normalizedValue)
    {
        if (normalizedValue <= 0.0)
            return 0L;
        if (normalizedValue >= 1.0)
            return maxValue;
        var factor = Math.Log(maxValue + 1);
        return (long)Math.Round(Math.Exp(normalizedValue * factor) - 1.0);
    }

    public Bitmap CreateHeatmap(bool ignoreBorderBins, out long minValueOut, out long maxValueOut)
    {
        var pixels = CreateHeatmapCore(ignoreBorderBins, out minValueOut, out maxValueOut);
        return ArgbColor.ToBitmap(pixels, 256, 256);
    }

    public ImageSource CreateHeatmapWpf(bool ignoreBorderBins, out long minValueOut, out long maxValueOut)
    {
        var pixels = CreateHeatmapCore(ignoreBorderBins, out minValueOut, out maxValueOut);
        return ArgbColor.ToImageSource(pixels, 256, 256);
    }

    private int[] CreateHeatmapCore(bool ignoreBorderBins, out long minValueOut, out long maxValueOut)
    {
        var coloc = m_colocBuffer;
        if (coloc == null)
        {
            minValueOut = 0L;
            maxValueOut = 0L;
            return null;
        }

        GetMinMax(coloc, ignoreBorderBins, out minValueOut, out maxValueOut);
        // A zero maximum would make ln(max + 1) zero and every ratio a division by zero. With a
        // maximum of 1, an empty table renders black.
        if (maxValueOut == 0L)
            maxValueOut = 1L;

        var pixels = new int[m_colocBuffer.Length];
        var log = Math.Log(maxValueOut + 1);
        int i = 0;
        // Rows go from y = 255 down, so the highest bin of the second index is the top image row,
        // and the first index runs left to right.
        for (int y = 255; y >= 0; --y)
        {
            for (int x = 0; x < 256; ++x)
            {
                // For example, with a maximum of 999, a count of 9 gives ln 10 / ln 1000 = 1/3,
                // which is drawn red-orange. Border bins skipped by GetMinMax can exceed the
                // maximum, and then they clamp to white.
                var v = Math.Log((coloc[x, y] + 1));
                pixels[i++] = GetHeatColor(v / log);
            }
        }

        return pixels;
    }

    public unsafe int[,] CreateHeatmapLookup(bool ignoreBorderBins, out long minValueOut, out long maxValueOut)
    {
        var coloc = m_colocBuffer;
        if (coloc == null)
        {
            minValueOut = 0L;
            maxValueOut = 0L;
            return null;
        }

        GetMinMax(coloc, ignoreBorderBins, out minValueOut, out maxValueOut);
        if (maxValueOut == 0L)
            maxValueOut = 1L;

        var colors = new int[256, 256];
        // Walks the table in memory order, so colors[x, y] matches coloc[x, y] with no vertical
        // flip, unlike CreateHeatmapCore.
        fixed (long* pValues = &coloc[0, 0])
        {
            fixed (int* pColors = &colors[0, 0])
            {
                var log = Math.Log(maxValueOut + 1);
                for (int i = 0; i < 65536; ++i)
                {
                    var v = Math.Log((pValues[i] + 1));
                    pColors[i] = GetHeatColor(v / log);
                }
            }
        }

        return colors;
    }

    public static System.Drawing.Bitmap CreateHeatmapScale(int width, int height)
    {
        var pixels = new int[width * height];
        int i = 0;
        for (int y = 0; y < height; ++y)
        {
            // Row 0 gets 1.0, which is white, and the bottom row gets 1/height, so the scale runs
            // from low at the bottom to white at the top.
            var color = GetHeatColor((float)(height - y) / (float)height);
            for (int x = 0; x < width; ++x)
                pixels[i++] = color;
        }

        return ArgbColor.ToBitmap(pixels, width, height);
    }

    public static System.Windows.Media.Brush CreateHeatmapScaleBrush(int height)
    {
        var stops = new GradientStopCollection(height);
        for (int y = 0; y < height; ++y)
        {
            // Stop offsets run from 0 to (height - 1)/height, and the brush's end points place
            // offset 0 at the bottom.
            var pos = y / (double)height;
            var color = GetHeatColor(pos);
            stops.Add(new GradientStop(ArgbColor.ToWpf(color), pos));
        }

        return new System.Windows.Media.LinearGradientBrush(stops, new System.Windows.Point(0.5, 1.0), new System.Windows.Point(0.5, 0.0));
    }

    public void SetThresholds(int ch1, int ch2)
    {
        // Both properties are stored before the event fires, so handlers see a matching pair. An
        // unchanged pair raises nothing.
        if (m_thresholdCh1 == ch1 && m_thresholdCh2 == ch2)
            return;

        ThresholdCh1 = ch1;
        ThresholdCh2 = ch2;
        ThresholdChanged?.Invoke(this, EventArgs.Empty);
    }

    private void GetMinMax(long[,] inputBuffer, bool ignoreBorderBins, out long minValueOut, out long maxValueOut)
    {
        if (inputBuffer == null)
        {
            minValueOut = 0L;
            maxValueOut = 0L;
            return;
        }

        minValueOut = long.MaxValue;
        maxValueOut = long.MinValue;

        // Ignoring border bins limits the scan to indices 1 through 254 on both axes.
        int offset = ignoreBorderBins ? 1 : 0;
        int max = ignoreBorderBins ? 255 : 256;

        for (int y = offset; y < max; ++y)
        {
            for (int x = offset; x < max; ++x)
            {
                var v = inputBuffer[x, y];
                minValueOut = Math.Min(minValueOut, v);
                maxValueOut = Math.Max(maxValueOut, v);
            }
        }
    }

    private static int GetHeatColor(double value)
    {
        // Values of zero and below are black. From 0 to 0.25 the color fades from blue to red,
        // from 0.25 to 0.75 green is added up to yellow, and from 0.75 to 1 blue is added up to
        // white.
        if (value <= 0.0)
            return ArgbColor.ToInt32(0, 0, 0, 255);
        if (value >= 1.0)
            return ArgbColor.ToInt32(255, 255, 255, 255);

        if (value <= 0.25)
        {
            var f = 255 * 4 * 255 / 255.0f;
            var v = (byte)(value * f);
            return ArgbColor.ToInt32(255 - v, 0, v, 255);
        }
        else if (value <= 0.75)
        {
            var f = 255 * 2 * 255 / 255.0f;
            // For 0.5, (0.5 - 0.25) * 510 = 127.5, which the cast truncates to 127, giving full
            // red with half green.
            var v = (byte)((value - 0.25) * f);
            return ArgbColor.ToInt32(0, v, 255, 255);
        }
        else
        {
            var f = 255 * 4 * 255 / 255.0f;
            var v = (byte)((value - 0.75) * f);
            return ArgbColor.ToInt32(v, 255, 255, 255);
        }
    }
}
