namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Provides an implementation for a simple histogrammer.
/// </summary>
public static class SimpleHistogrammer
{
    #region Public Methods

    /// <summary>
    /// Accumulates the values in the specified buffer into an array of float bins,
    /// one array for each channel, i.e. for an Rgb24 buffer pass an array of 4 float arrays
    /// to account for the 3 color channels and the "combined" intensity of all color channels.
    /// </summary>
    /// <param name="buffer">Buffer containing the original pixel information.</param>
    /// <param name="bufferSize">Buffer size in bytes.</param>
    /// <param name="pixelType">Type of pixel.</param>
    /// <param name="binsArray">Histogram bins for each channel.</param>
    /// <param name="cancel">Cancallation token for asynchronous execution.</param>
    /// <remarks><para>
    /// In order to avoid the overhead of dynamic allocation, the bins have to be initialized with 0 by the caller.
    /// </para>
    /// <para>
    /// For Gray pixel types, only the bins referring to the first float array are used.
    /// </para>
    /// <para>
    /// The histogram calculation is performed as follows:
    /// <code>
    /// pixelValue = originalPixel.Value();
    /// binIndex = pixelValue / (maxPixelValue / numberOfBins)
    /// bins[binIndex]++
    /// </code></para>
    /// <para>
    /// For Color-Images, the resulting combined histogram for all color channels is
    /// calculated as follows:
    /// <code>
    /// combinedPixelValue = (originalPixel.RedValue() + originalPixel.GreenValue() + originalPixel.BlueValue()) / 3;
    /// combinedBinIndex = combinedPixelValue / (maxPixelValue / numberOfBins)
    /// combinedBins[combinedBinIndex]++
    /// </code>
    /// </para>
    /// </remarks>
    public static unsafe void Accumulate(
        IntPtr buffer, long bufferSize, PixelType pixelType, float[][] binsArray, CancellationToken cancel)
    {
        // Pixel types other than Gray8, Gray16, Bgr24 and Bgr48 fall through to the default and
        // leave the bins untouched.
        switch (pixelType)
        {
            case PixelType.Gray8:
                fixed (float* pBins = binsArray[0])
                {
                    long pixCount = bufferSize / 1;
                    byte* pPixels = (byte*)buffer;

                    // With 256 bins each value gets its own bin; with 64 bins the stretch factor
                    // is 4, so value 200 lands in bin 50. The bin count must divide 256 and be no
                    // more than 256, or the division gives zero or indexes past the end.
                    int templateSize = 256;
                    int stretchFactor = templateSize / binsArray[0].Length;
                    int bins = binsArray[0].Length;
                    for (int i = 0; i < pixCount; ++i)
                    {
                        // Cancellation is polled once every 256 pixels to keep the token check out
                        // of the hot path; the bins then hold a partial count for the pixels seen
                        // so far.
                        if (0 == (i & 0xFF) && cancel.IsCancellationRequested)
                        {
                            break;
                        }
                        int index = pPixels[i];
                        index = index / stretchFactor;
                        pBins[index] += 1;
                    }
                }

                break;

            case PixelType.Gray16:
                fixed (float* pBins = binsArray[0])
                {
                    long pixCount = bufferSize / 2;
                    // The full 16-bit range is 65536 values, so 1024 bins gives a stretch factor
                    // of 64 and value 65535 lands in bin 1023.
                    int templateSize = 65535 + 1;
                    int stretchFactor = templateSize / binsArray[0].Length;
                    ushort* pPixels = (ushort*)buffer;
                    int bins = binsArray[0].Length;
                    for (int i = 0; i < pixCount; ++i)
                    {
                        if (0 == (i & 0xFF) && cancel.IsCancellationRequested)
                        {
                            break;
                        }
                        // Every ushort value divided by the stretch factor stays below the bin
                        // count only when the bin count divides 65536 evenly.
                        int index = (int)(pPixels[i] / stretchFactor);
                        pBins[index] += 1;
                    }
                }

                break;
            case PixelType.Bgr48:
                fixed (float* pCombinedBins = binsArray[0])
                {
                    fixed (float* pRedBins = binsArray[1])
                    {
                        fixed (float* pGreenBins = binsArray[2])
                        {
                            fixed (float* pBlueBins = binsArray[3])
                            {
                                long pixCount = bufferSize / 6; // count of BGR48 pixels
                                ushort* pPixels = (ushort*)buffer;
                                int templateSize = 65535 + 1;
                                int stretchFactor = templateSize / binsArray[0].Length;
                                for (int i = 0; i < pixCount; ++i)
                                {
                                    if (0 == (i & 0xFF) && cancel.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                    ushort* pPixel = pPixels + (3L * i);
                                    int blue = pPixel[0];
                                    int green = pPixel[1];
                                    int red = pPixel[2];
                                    int value = (red + green + blue) / 3;
                                    int index = value / stretchFactor;

                                    pCombinedBins[index] += 1;

                                    index = red / stretchFactor;
                                    pRedBins[index] += 1;

                                    index = green / stretchFactor;
                                    pGreenBins[index] += 1;

                                    index = blue / stretchFactor;
                                    pBlueBins[index] += 1;
                                }
                            }
                        }
                    }
                }

                break;
            case PixelType.Bgr24:
                fixed (float* pCombinedBins = binsArray[0])
                {
                    // The caller must pass four arrays of equal length: combined at index 0, then
                    // red, green and blue; only the length of the first array sets the stretch
                    // factor.
                    fixed (float* pRedBins = binsArray[1])
                    {
                        fixed (float* pGreenBins = binsArray[2])
                        {
                            fixed (float* pBlueBins = binsArray[3])
                            {
                                long pixCount = bufferSize / 3; // count of BGR24 pixels
                                Bgr24Pixel* pPixels = (Bgr24Pixel*)buffer;
                                int templateSize = 255 + 1;
                                int stretchFactor = templateSize / binsArray[0].Length;
                                int bins = binsArray[0].Length;
                                for (int i = 0; i < pixCount; ++i)
                                {
                                    if (0 == (i & 0xFF) && cancel.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                    byte red = pPixels[i].Red;
                                    byte green = pPixels[i].Green;
                                    byte blue = pPixels[i].Blue;
                                    // The average of three bytes is at most 255, so the combined
                                    // index stays within the same range as the single-channel
                                    // indices. For example, red 30, green 60 and blue 90 average
                                    // to 60.
                                    int value = (red + green + blue) / 3;
                                    int index = value / stretchFactor;

                                    pCombinedBins[index] += 1;

                                    index = red / stretchFactor;
                                    pRedBins[index] += 1;

                                    index = green / stretchFactor;
                                    pGreenBins[index] += 1;

                                    index = blue / stretchFactor;
                                    pBlueBins[index] += 1;
                                }
                            }
                        }
                    }
                }

                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Finds the minimum and maximum value in the arrays of float values.
    /// </summary>
    /// <param name="arrays">Arrays of floats</param>
    /// <returns>A tuple with the minimum and maximum value.</returns>
    public static Tuple<double, double> GetMinMax(IEnumerable<float[]> arrays)
    {
        if (arrays is null)
        {
            throw new ArgumentNullException(nameof(arrays));
        }

        // If every array is empty, or the sequence is empty, the result stays at (float.MaxValue,
        // float.MinValue), which Normalize rejects because maximum is then below minimum.
        float min = float.MaxValue;
        float max = float.MinValue;
        foreach (float[] array in arrays)
        {
            for (int index = 0; index < array.Length; ++index)
            {
                min = array[index] < min ? array[index] : min;
                max = array[index] > max ? array[index] : max;
            }
        }

        return new Tuple<double, double>(min, max);
    }

    /// <summary>
    /// Normalizes all values in the arrays of floats.
    /// </summary>
    /// <param name="arrays">Arrays of floats.</param>
    /// <param name="minimum">Minimum value of the input values.</param>
    /// <param name="maximum">Maximum value of the input values.</param>
    /// <exception cref="ArgumentException">Thrown if maximum is smaller than, or equal to minimum.</exception>
    public static void Normalize(IEnumerable<float[]> arrays, double minimum, double maximum)
    {
        if (arrays is null)
        {
            throw new ArgumentNullException(nameof(arrays));
        }

        // Equal bounds would make the reciprocal range infinite, so a histogram with all bins
        // equal cannot be normalized.
        if (maximum <= minimum)
        {
            throw new ArgumentException("maximum must be > minimum");
        }

        // For example, with minimum 10 and maximum 50 the factor is 0.025, so a value of 30
        // becomes 0.5. Values outside the bounds map outside the range 0 to 1.
        double range = 1.0 / (maximum - minimum);
        foreach (float[] array in arrays)
        {
            for (int index = 0; index < array.Length; index++)
            {
                array[index] = (float)((array[index] - minimum) * range);
            }
        }
    }

    #endregion Public Methods
}
