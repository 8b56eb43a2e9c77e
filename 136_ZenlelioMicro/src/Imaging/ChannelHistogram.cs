namespace Zenlelio.Micro.Imaging
{
    using System;
    using System.Windows;
    using System.Diagnostics;
    using Zenlelio.Micro.Diagnostics;
    using System.Threading;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Stores arrays for intensity and color/channel histograms.
    /// </summary>
    public class ChannelHistogram
    {
        /// <summary>
        /// The maximum count allowed of <see cref="ImageAccessor"/> objects used as an input to the <see cref="Update"/> method.
        /// </summary>
        public const int MaxImageAccessorCount = 200;

        private readonly Action<Byte[], PixelType> transformPixels;

        /// <summary>
        /// This starts at the 8-bit maximum, so the value is plausible before the first update.
        /// </summary>
        private double maxComponentValueWithNonZeroFrequency = 255;

        private double minComponentValueWithNonZeroFrequency;
        private float[] intensityData;
        private float intensityDataSum;
        private float[][] componentData;
        private float componentDataSum;
        private bool isColor;

        private bool isFloat;

        private double rangeLow;

        private double rangeHigh = 1;

        private double maxRangeHigh = 1;

        private double componentLowValue;

        private double componentHighValue = 255;

        private double factor = 1;

        private double offset;
        private object dataSync = new object();
        private bool isHueModeSet;
        private bool updateCompleted;
        /// <summary>
        /// This is the per-axis pixel limit for the sampled region.
        /// </summary>
        private int sampleSize = 200;
        private const bool AllowMaskUsage = true;

        private bool useFixFloatImageMinMaxValues;
        private double fixFloatImageMinValue;
        private double fixFloatImageMaxValue;

        /// <summary>
        /// This is in seconds and is compared with Stopwatch.Elapsed.TotalSeconds.
        /// </summary>
        private const double MaxExecutionDuration = 1.0;

        /// <summary>
        /// Every bin array has this length, and all index bounds checks compare against it.
        /// </summary>
        private const Int32 BinCount = 256;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelHistogram"/> class using a null value for <see cref="transformPixels"/>.
        /// </summary>
        public ChannelHistogram()
        {
            this.useFixFloatImageMinMaxValues = false;
            this.fixFloatImageMinValue = 0;
            this.fixFloatImageMaxValue = 10;

            // The grey layout has componentData[0] and intensityData referring to one array.
            this.intensityData = new float[BinCount];
            this.componentData = new float[1][];
            this.componentData[0] = this.intensityData;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelHistogram"/> class using a provided value for <paramref name="transformPixels"/>.
        /// </summary>
        /// <param name="transformPixels">An <see cref="Action{T1, T2}"/> callback which is supposed to transform (modify) the pixel data <see cref="Byte"/>[].</param>
        public ChannelHistogram(Action<Byte[], PixelType> transformPixels)
        {
            // This constructor leaves the bins null until the first update assigns them.
            this.transformPixels = transformPixels;
        }

        /// <summary>
        /// Gibt an, ob das Histogramm bereits berechnet wurde.
        /// </summary>
        /// <value><c>true</c> if the update [is completed]; otherwise, <c>false</c>.</value>
        public bool UpdateCompleted
        {
            get
            {
                // Reading under the lock means a caller cannot see updateCompleted while an update
                // is half done.
                lock (this.dataSync)
                {
                    return this.updateCompleted;
                }
            }
        }

        /// <summary>
        /// Gets the lowest component value with non zero frequency.
        /// </summary>
        /// <value>The lowest component value with non zero frequency.</value>
        public double MinComponentValueWithNonZeroFrequency
        {
            get { return this.minComponentValueWithNonZeroFrequency; }
        }

        /// <summary>
        /// Gets the highest component value with non zero frequency.
        /// </summary>
        /// <value>The highest component value with non zero frequency.</value>
        public double MaxComponentValueWithNonZeroFrequency
        {
            get { return this.maxComponentValueWithNonZeroFrequency; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is color.
        /// </summary>
        /// <value><c>true</c> if this instance is color; otherwise, <c>false</c>.</value>
        public bool IsColor
        {
            get { return this.isColor; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a float image.
        /// </summary>
        /// <value><c>true</c> if this instance is a float image; otherwise, <c>false</c>.</value>
        public bool IsFloat
        {
            get { return this.isFloat; }
        }

        /// <summary>
        /// Gets the normalized low range value.
        /// </summary>
        /// <value>The low range value, normalized to [0;1].</value>
        public double RangeLow
        {
            get { return this.rangeLow; }
        }

        /// <summary>
        /// Gets the normalized high range value.
        /// </summary>
        /// <value>The high range value, normalized to [0;1].</value>
        public double RangeHigh
        {
            get { return this.rangeHigh; }
        }

        /// <summary>
        /// Gets the low range value, scaled to the component low and high component value.
        /// </summary>
        /// <value>The low range value, scaled to the component low and high component value.</value>
        public double RangeLowValue
        {
            // The normalised window is mapped onto the component range. rangeLow 0.25 over 0..4095
            // gives 1023.75.
            get { return ((this.rangeLow * (this.ComponentHighValue - this.ComponentLowValue)) + this.ComponentLowValue); }
        }

        /// <summary>
        /// Gets the high range value, scaled to the component low and high component value.
        /// </summary>
        /// <value>The high range value, scaled to the component low and high component value.</value>
        public double RangeHighValue
        {
            // rangeHigh 1 over 0..4095 gives 4095.
            get { return ((this.rangeHigh * (this.ComponentHighValue - this.ComponentLowValue)) + this.ComponentLowValue); }
        }

        /// <summary>
        /// Gets the factor to transform pixel values.
        /// </summary>
        /// <value>The factor to transform pixel values.</value>
        public double Factor
        {
            get { return this.factor; }
        }

        /// <summary>
        /// Gets the offset to transform pixel values.
        /// </summary>
        /// <value>The offset to transform pixel values.</value>
        public double Offset
        {
            get { return this.offset; }
        }

        /// <summary>
        /// Gets the grayscale (intensity) _data.
        /// </summary>
        /// <value>The grayscale (intensity) _data.</value>
        public float[] IntensityData
        {
            get
            {
                lock (this.dataSync)
                {
                    return this.intensityData;
                }
            }
        }

        /// <summary>
        /// Gets the grayscale (intensity) _data sum of all channels.
        /// </summary>
        /// <value>The grayscale (intensity) _data sum of all channels.</value>
        public float IntensityDataSum
        {
            get { return this.intensityDataSum; }
        }

        /// <summary>
        /// Gets the component _data.
        /// </summary>
        /// <value>The component _data.</value>
        public float[][] ComponentData
        {
            get
            {
                lock (this.dataSync)
                {
                    return this.componentData;
                }
            }
        }

        /// <summary>
        /// Gets the sum of the component _data.
        /// </summary>
        /// <value>The sum of the component _data.</value>
        public float ComponentDataSum
        {
            get { return this.componentDataSum; }
        }

        /// <summary>
        /// Gets the component _data which is copied thread save.
        /// </summary>
        /// <value>The component _data which is copied thread save.</value>
        public float[][] SafeComponentData
        {
            get
            {
                lock (this.dataSync)
                {
                    // Clone copies only the outer array, so the channel arrays are shared with
                    // this instance. They are only written inside the lock, before an update
                    // completes.
                    return (float[][])this.componentData.Clone();
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the sample.
        /// Host limitation according to PR 155600.
        /// </summary>
        /// <value>The size of the sample.</value>
        public int SampleSize
        {
            get { return this.sampleSize; }
            set { this.sampleSize = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has set up up a PseudoColorByDyeHue lookup table.
        /// </summary>
        /// <value>
        /// A value of <c>true</c> means PseudoColorByDyeHue.
        /// A value of <c>false</c> means PseudoColorByDyeAllMatched, which is not where is intent to use histogram.
        /// </value>
        public bool IsHueModeSet
        {
            get { return this.isHueModeSet; }
            set { this.isHueModeSet = value; }
        }

        /// <summary>
        /// Gets or sets if specified fixed min max values should be used for float images histograms
        /// </summary>
        /// <value>
        /// If true fixed values will be used to calculate the histogram.
        /// </value>
        public bool UseFixFloatImageMinMaxValues
        {
            get { return this.useFixFloatImageMinMaxValues; }
            set { this.useFixFloatImageMinMaxValues = value; }
        }

        /// <summary>
        /// Gets or sets fixed min value that should be used for float image histogram calculation
        /// </summary>
        public double FixFloatImageMinValue
        {
            get { return this.fixFloatImageMinValue; }
            set { this.fixFloatImageMinValue = value; }
        }

        /// <summary>
        /// Gets or sets fixed max value that should be used for float image histogram calculation
        /// </summary>
        public double FixFloatImageMaxValue
        {
            get { return this.fixFloatImageMaxValue; }
            set { this.fixFloatImageMaxValue = value; }
        }

        /// <summary>
        /// Gets or sets the max possible range high value for this histogram.
        /// </summary>
        /// <value>
        /// The max possible range high value for this histogram.
        /// </value>
        public double MaxRangeHigh
        {
            get { return this.maxRangeHigh; }
            set { this.maxRangeHigh = value; }
        }

        /// <summary>
        /// Gets the component low value.
        /// </summary>
        /// <value>
        /// The component low value.
        /// </value>
        protected double ComponentLowValue
        {
            get { return this.componentLowValue; }
        }

        /// <summary>
        /// Gets the component high value.
        /// </summary>
        /// <value>
        /// The component high value.
        /// </value>
        protected double ComponentHighValue
        {
            get { return this.componentHighValue; }
        }

        /// <summary>
        /// Berechnet das Histogramm des aktuellen <see cref="ImageAccessor"/>. Übernimmt dabei ggfs. die Größe des
        /// Bildes auf dieses Steuerelement.
        /// </summary>
        /// <param name="imageAccessor">Die neuen Bilddaten</param>
        /// <param name="rangeLow">Die normierte untere Grenze.</param>
        /// <param name="rangeHigh">Die normierte obere Grenze.</param>
        /// <param name="componentLowValue">
        /// The component separation low value. Can be a bit depth as in 8 bit having 0-255 or 12 bits 0-4096
        /// or a normalized value corresponding to the client selected bit depth.
        /// </param>
        /// <param name="componentHighValue">
        /// The component separation high value.
        /// </param>
        public void Update(ImageAccessor imageAccessor, double rangeLow, double rangeHigh, double componentLowValue, double componentHighValue)
        {
            this.Update(imageAccessor, rangeLow, rangeHigh, componentLowValue, componentHighValue, false);
        }

        /// <summary>
        /// Berechnet das Histogramm des aktuellen <see cref="ImageAccessor"/>. Übernimmt dabei ggfs. die Größe des
        /// Bildes auf dieses Steuerelement.
        /// </summary>
        /// <param name="imageAccessor">Die neuen Bilddaten</param>
        /// <param name="rangeLow">Die normierte untere Grenze.</param>
        /// <param name="rangeHigh">Die normierte obere Grenze.</param>
        /// <param name="componentLowValue">
        /// The component separation low value. Can be a bit depth as in 8 bit having 0-255 or 12 bits 0-4096
        /// or a normalized value corresponding to the client selected bit depth.
        /// </param>
        /// <param name="componentHighValue">
        /// The component separation high value.
        /// </param>
        /// <param name="lockPixelValueRange">
        /// Optional. If <see cref="true"/>, <paramref name="componentLowValue"/> and <paramref name="componentHighValue"/>
        /// will be keeped. If <see cref="false"/>, <paramref name="componentLowValue"/> and <paramref name="componentHighValue"/>
        /// will be set to the values of the actual <paramref name="imageAccessor"/> to show in the histogram.
        /// </param>
        /// <remarks>
        /// The component values are used to scale the pixel values for a different color, e.g. RGB 0-255.
        /// So the pixel values can be shown in a kind of a more normalized way.
        /// </remarks>
        public void Update(ImageAccessor imageAccessor, double rangeLow, double rangeHigh, double componentLowValue, double componentHighValue, bool lockPixelValueRange)
        {
            this.Update(imageAccessor, rangeLow, rangeHigh, componentLowValue, componentHighValue, lockPixelValueRange, true);
        }

        /// <summary>
        /// Berechnet das Histogramm des aktuellen <see cref="ImageAccessor"/>. Übernimmt dabei ggfs. die Größe des
        /// Bildes auf dieses Steuerelement.
        /// </summary>
        /// <param name="imageAccessor">Die neuen Bilddaten</param>
        /// <param name="rangeLow">Die normierte untere Grenze.</param>
        /// <param name="rangeHigh">Die normierte obere Grenze.</param>
        /// <param name="componentLowValue">
        /// The component separation low value. Can be a bit depth as in 8 bit having 0-255 or 12 bits 0-4096
        /// or a normalized value corresponding to the client selected bit depth.
        /// </param>
        /// <param name="componentHighValue">
        /// The component separation high value.
        /// </param>
        /// <param name="lockPixelValueRange">
        /// Optional. If <see cref="true"/>, <paramref name="componentLowValue"/> and <paramref name="componentHighValue"/>
        /// will be keeped. If <see cref="false"/>, <paramref name="componentLowValue"/> and <paramref name="componentHighValue"/>
        /// will be set to the values of the actual <paramref name="imageAccessor"/> to show in the histogram.
        /// </param>
        /// <param name="useMask">A value indicating whether the mask should be used to exclude invalid pixels.</param>
        /// <remarks>
        /// The component values are used to scale the pixel values for a different color, e.g. RGB 0-255.
        /// So the pixel values can be shown in a kind of a more normalized way.
        /// </remarks>
        public void Update(ImageAccessor imageAccessor, double rangeLow, double rangeHigh, double componentLowValue, double componentHighValue, bool lockPixelValueRange, bool useMask)
        {
            this.rangeLow = rangeLow;
            this.rangeHigh = rangeHigh;
            this.componentLowValue = componentLowValue;
            this.componentHighValue = componentHighValue;

            // Range and component fields are updated even on this early return, but bins and
            // updateCompleted are left as they were.
            if (imageAccessor == null || imageAccessor.FirstPixelSubBlock == null)
            {
                return;
            }

            // KOS-24033 get clone, because of KOS-23615 and comparison "newBounds.IntersectsWith(AccessorBounds)"
            SubsetBounds bounds = imageAccessor.Bounds.Clone();

            TimingSection timingSection = new TimingSection(this, 1, "Update Histogram for ImageAccessor", "Imaging");
            lock (this.dataSync)
            {
                // Always clean existing bins and never modify the bin object itself. Probably disposed on the Presentation side
                this.intensityData = new float[BinCount];
                this.componentData = new float[1][];
                this.componentData[0] = this.intensityData;

                // SampleSize caps the copied region per axis. With the default 200, at most
                // 200*200 = 40000 pixels are read, taken from the region's start.
                int width = Math.Min(bounds.SizeX, this.SampleSize);
                int height = Math.Min(bounds.SizeY, this.SampleSize);

                int numberOfPixels = width * height;

                // A zero-sized region returns with freshly emptied bins and updateCompleted
                // unchanged.
                if (numberOfPixels <= 0)
                {
                    return;
                }

                PixelType pixelType = imageAccessor.PixelType;

                int originalBytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);

                bool isColor = false;
                bool isFloat = false;
                switch (pixelType)
                {
                    case PixelType.Bgr24:
                    case PixelType.Bgr48:
                    case PixelType.Bgra32:
                        isColor = true;
                        break;
                    case PixelType.Gray32Float:
                    case PixelType.Gray64ComplexFloat:
                        isFloat = true;
                        break;
                    case PixelType.Bgr96Float:
                    case PixelType.Bgr192ComplexFloat:
                        isFloat = true;
                        isColor = true;
                        break;
                }

                this.isColor = isColor;
                this.isFloat = isFloat;

                // Copying as Bgr24 drops alpha during the copy. That is why the byte count per
                // pixel is forced to 3 for the buffer and stride.
                if (pixelType == PixelType.Bgra32)
                {
                    // alpha channel is not needed for histogramm calculation
                    pixelType = PixelType.Bgr24;
                    originalBytesPerPixel = 3;
                }

                // on first update, we shall check how many bins we need
                if (isColor)
                {
                    // This resizes only when going from grey to colour. The arrays were just
                    // recreated above, so a colour image always gets three empty channel arrays.
                    if (this.componentData.Length < 3)
                    {
                        this.componentData = new float[3][];
                        this.componentData[0] = new float[BinCount];
                        this.componentData[1] = new float[BinCount];
                        this.componentData[2] = new float[BinCount];
                    }
                }
                else if (this.componentData.Length > 1)
                {
                    // switch from color to gray: release unnecessary memory
                    this.componentData = new float[1][];
                    this.componentData[0] = this.intensityData;
                }

                // The extremes start at the opposite sentinels so the Math.Max/Math.Min merge
                // after filling takes the first real values. If no pixel passes, they stay at
                // double.MinValue and double.MaxValue.
                this.maxComponentValueWithNonZeroFrequency = double.MinValue;
                this.minComponentValueWithNonZeroFrequency = double.MaxValue;

                // The buffer is packed with no row padding, which the flat pixel index used by the
                // fill and mask lookup relies on.
                int stride = width * originalBytesPerPixel;
                Byte[] pixels = new Byte[stride * height];
                // The mask matches the sampled width and height, so pixel index i maps to mask
                // position (i % width, i / width).
                BitonalMask mask = useMask ? BitonalMaskFactory.CreateInBitmapRepresentation(width, height) : null;

                if (mask != null)
                {
                    mask.ModifyAsBitmapRepresentation((maskData, strideMask) => imageAccessor.CopyPixelsAndMaskToArray(
                                bounds, Int32Rect.Empty,
                                pixels, stride, 0, pixelType, new Int32Rect(0, 0, width, height), Int32Rect.Empty, null, BoundsOrigin.Absolute,
                                maskData, strideMask,
                                CancellationToken.None));
                }
                else
                {
                    imageAccessor.CopyPixelsToArray(bounds, Int32Rect.Empty, pixels, stride, 0, pixelType, new Int32Rect(0, 0, width, height), Int32Rect.Empty, null, BoundsOrigin.Absolute);
                }

                // The callback runs after the copy and before binning, so it may rewrite values in
                // place and the histogram reflects the transformed data.
                if (this.transformPixels != null)
                {
                    this.transformPixels(pixels, pixelType);
                }

                if (mask != null)
                {
                    this.FillIntensityBinsWithMask(pixels, numberOfPixels, pixelType, lockPixelValueRange, true, pixelIndex =>
                    {
                        // This split relies on the pixel buffer having exactly mask.Width pixels
                        // per row.
                        int x = pixelIndex % mask.Width;
                        int y = pixelIndex / mask.Width;

                        return mask.GetPixel(x, y);
                    });
                }
                else
                {
                    this.FillIntensityBins(pixels, numberOfPixels, pixelType, lockPixelValueRange, true);
                }

                // Normalize Colorhistogram
                double max = 0;

                // One maximum is taken across all channels so their relative heights stay
                // comparable. If the tallest bin holds 400, factor is 0.0025 and a bin of 100
                // becomes 0.25.
                for (int componentIndex = 0; componentIndex < this.componentData.Length; componentIndex++)
                {
                    float[] data = this.componentData[componentIndex];
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i] > max)
                        {
                            max = data[i];
                        }
                    }
                }

                double factor = 0;
                // An all-empty histogram leaves factor 0, and the bins stay at 0 instead of
                // dividing by zero.
                if (max != 0)
                {
                    factor = 1.0 / max;
                    for (int componentIndex = 0; componentIndex < this.componentData.Length; componentIndex++)
                    {
                        float[] normaliedChannelData = this.componentData[componentIndex];
                        for (int i = 0; i < normaliedChannelData.Length; i++)
                        {
                            normaliedChannelData[i] = (float)(normaliedChannelData[i] * factor);
                        }
                    }
                }

                // This is the pixel count expressed in normalised units. 40000 sampled pixels with
                // a peak of 400 give 100. With no counts it is 0.
                this.componentDataSum = (float)(numberOfPixels * factor);

                // Update Intensity Histogram
                if (this.intensityData != this.componentData[0])
                {
                    float[] intensityData = this.intensityData;
                    double intensityMax = 0;
                    for (int i = 0; i < intensityData.Length; i++)
                    {
                        if (intensityData[i] > intensityMax)
                        {
                            intensityMax = intensityData[i];
                        }
                    }

                    double intensityFactor = 0;
                    if (intensityMax != 0)
                    {
                        intensityFactor = 1.0 / intensityMax;
                        for (int i = 0; i < intensityData.Length; i++)
                        {
                            intensityData[i] = (float)(intensityData[i] * intensityFactor);
                        }
                    }

                    // The intensity bins of a colour image are normalised against their own peak,
                    // not the shared channel peak.
                    this.intensityDataSum = (float)(numberOfPixels * intensityFactor);
                }

                if (isFloat)
                {
                    // Post-fill scaling for display: factor = 255 / (max - min) and offset = -min.
                    // With values in -2..3, domain is 5, factor 51 and offset 2, so value 0 maps
                    // to (0+2)*51 = 102.
                    double domain = this.maxComponentValueWithNonZeroFrequency - this.minComponentValueWithNonZeroFrequency;
                    double off = -this.minComponentValueWithNonZeroFrequency;

                    // When min equals max and is non-zero, domain 2 and offset 1 give factor
                    // 127.5, so value v maps to (v+1)*127.5.
                    if (domain == 0 && off != 0)
                    {
                        domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                        off = 1;
                    }
                    else if (domain == 0)
                    {
                        // When min and max are both 0, domain 255 gives factor 1 and offset 0, so
                        // 0 maps to 0.
                        domain = this.intensityData.Length - 1; // all values are 0 -> all pixels will be mapped to bin 0%
                    }

                    // Factor and offset are written only for float types. Integer images keep
                    // whatever an earlier update left there.
                    this.factor = (this.intensityData.Length - 1) / domain;
                    this.offset = off;
                }

                this.updateCompleted = true;
            }   // lock

            timingSection.Stop();
        }

        /// <summary>
        /// Updates the instance form the histogram values of the <see cref="ImageAccessorCollection"/>
        /// </summary>
        /// <param name="histogram0">the intensity histogram.</param>
        /// <param name="histogram1">The first channel histogram.</param>
        /// <param name="histogram2">The second channel histogram.</param>
        /// <param name="rangeLow">The low range.</param>
        /// <param name="rangeHigh">The high range.</param>
        /// <param name="componentLowValue">The component low value.</param>
        /// <param name="componentHighValue">The component high value.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        public void UpdateFromArray(UInt32[] histogram0, UInt32[] histogram1, UInt32[] histogram2, double rangeLow, double rangeHigh, double componentLowValue, double componentHighValue, PixelType pixelType)
        {
            this.rangeLow = rangeLow;
            this.rangeHigh = rangeHigh;
            this.componentLowValue = componentLowValue;
            this.componentHighValue = componentHighValue;

            // Anything other than exactly 256 bins is ignored. The range fields have already been
            // updated by then.
            if (histogram0 == null || histogram0.Length != BinCount)
            {
                return;
            }

            this.isColor = false;
            this.isFloat = false;
            switch (pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgra32:
                    this.isColor = true;
                    break;
                case PixelType.Gray32Float:
                case PixelType.Gray64ComplexFloat:
                    this.isFloat = true;
                    break;
                case PixelType.Bgr96Float:
                case PixelType.Bgr192ComplexFloat:
                    this.isFloat = true;
                    this.isColor = true;
                    break;
            }

            lock (this.dataSync)
            {
                // Always clean existing bins and never modify the bin object itself. Probably disposed on the Presentation side
                this.intensityData = new float[BinCount];

                if (this.isColor)
                {
                    this.componentData = new float[3][];
                    this.componentData[0] = new float[BinCount];
                    this.componentData[1] = new float[BinCount];
                    this.componentData[2] = new float[BinCount];

                    float[] channel0 = this.componentData[0];
                    float[] channel1 = this.componentData[1];
                    float[] channel2 = this.componentData[2];
                    float[] intensity = this.intensityData;

                    for (int i = 0; i < BinCount; i++)
                    {
                        // For colour input, histogram1 and histogram2 must also hold at least 256
                        // entries.
                        channel0[i] = histogram0[i];
                        channel1[i] = histogram1[i];
                        channel2[i] = histogram2[i];
                        // The intensity bins take the counts of histogram0, the same source as
                        // channel 0.
                        intensity[i] = histogram0[i];
                    }
                }
                else
                {
                    this.componentData = new float[1][];
                    this.componentData[0] = this.intensityData;

                    float[] channel0 = this.componentData[0];
                    for (int i = 0; i < BinCount; i++)
                    {
                        channel0[i] = histogram0[i];
                    }
                }

                UInt32 maxHisto, minHisto;
                // Unlike the pixel paths, these extremes are bin counts, not pixel values. For
                // counts {0, 5, 2}, min is 2 and max is 5.
                GetMinMaxNonZeroFrequency(histogram0, out minHisto, out maxHisto);

                // With fixed float limits, those limits replace the count-derived extremes.
                if (this.isFloat && this.useFixFloatImageMinMaxValues)
                {
                    this.minComponentValueWithNonZeroFrequency = this.fixFloatImageMinValue;
                    this.maxComponentValueWithNonZeroFrequency = this.fixFloatImageMaxValue;
                }
                else
                {
                    this.maxComponentValueWithNonZeroFrequency = maxHisto;
                    this.minComponentValueWithNonZeroFrequency = minHisto;
                }

                // Normalize Colorhistogram
                double max = 0;
                double sum = 0;
                for (int componentIndex = 0; componentIndex < this.componentData.Length; componentIndex++)
                {
                    float[] data = this.componentData[componentIndex];
                    for (int i = 0; i < data.Length; i++)
                    {
                        sum += data[i];
                        if (data[i] > max)
                        {
                            max = data[i];
                        }
                    }
                }

                // The total is averaged per channel. Three channels of 1000 counts each give 1000.
                sum /= this.componentData.Length;

                double factor = 0;
                if (max != 0)
                {
                    factor = 1.0 / max;
                    for (int componentIndex = 0; componentIndex < this.componentData.Length; componentIndex++)
                    {
                        float[] normaliedChannelData = this.componentData[componentIndex];
                        for (int i = 0; i < normaliedChannelData.Length; i++)
                        {
                            normaliedChannelData[i] = (float)(normaliedChannelData[i] * factor);
                        }
                    }
                }

                // The channel-averaged count is expressed in normalised units. 1000 counts with a
                // peak of 50 give 20.
                this.componentDataSum = (float)(sum * factor);

                // Update Intensity Histogram
                if (this.intensityData != this.componentData[0])
                {
                    float[] intensityData = this.intensityData;
                    double intensityMax = 0;
                    double intensityFrequencyCount = 0;
                    for (int i = 0; i < intensityData.Length; i++)
                    {
                        intensityFrequencyCount += intensityData[i];

                        if (intensityData[i] > intensityMax)
                        {
                            intensityMax = intensityData[i];
                        }
                    }

                    double intensityFactor = 0;
                    if (intensityMax != 0)
                    {
                        intensityFactor = 1.0 / intensityMax;
                        for (int i = 0; i < intensityData.Length; i++)
                        {
                            intensityData[i] = (float)(intensityData[i] * intensityFactor);
                        }
                    }

                    // This uses the counts actually held in the intensity bins, not a pixel count.
                    this.intensityDataSum = (float)(intensityFrequencyCount * intensityFactor);
                }

                if (this.isFloat)
                {
                    double domain = this.maxComponentValueWithNonZeroFrequency - this.minComponentValueWithNonZeroFrequency;
                    double off = -this.minComponentValueWithNonZeroFrequency;

                    if (domain == 0 && off != 0)
                    {
                        domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                        off = 1;
                    }
                    else if (domain == 0)
                    {
                        domain = this.intensityData.Length - 1;     // all values are 0 -> all pixels will be mapped to bin 0%
                    }

                    this.factor = (this.intensityData.Length - 1) / domain;
                    this.offset = off;
                }

                this.updateCompleted = true;
            }   // lock
        }

        /// <summary>
        /// Berechnet die Histogramme mehrere ImageAccessor. Übernimmt dabei ggfs. die Größe des
        /// Bildes auf dieses Steuerelement.
        /// </summary>
        /// <param name="imageAccessorCollection">Die neuen Bilddaten</param>
        /// <param name="rangeLow">Die normierte untere Grenze.</param>
        /// <param name="rangeHigh">Die normierte obere Grenze.</param>
        /// <param name="componentLowValue">
        /// The component separation low value. Can be a bit depth as in 8 bit having 0-255 or 12 bits 0-4096
        /// or a normalized value corresponding to the client selected bit depth.
        /// </param>
        /// <param name="componentHighValue">
        /// The component separation high value.
        /// </param>
        /// <param name="allowSubSampling">A value indicating if subsampling is allowed if the amount of <paramref name="imageAccessorCollection"/>
        /// is greater than the max value.</param>
        /// <param name="refillBins">if refill bins should be allowed.</param>
        /// <param name="useMask">A value indicating whether the mask should be used to exclude invalid pixels.</param>
        /// <param name="accessorsValidated">A value indicating whether nothig has to be checked in the <paramref name="accessorsValidated"/> argument.</param>
        public void Update(ImageAccessorCollection imageAccessorCollection, double rangeLow, double rangeHigh, double componentLowValue, double componentHighValue, bool allowSubSampling, bool refillBins = true, bool useMask = true, bool accessorsValidated = false)
        {
            // Accessors without sub-blocks are dropped first. A null collection throws in that
            // filter, so the null test below only matters when validation is skipped.
            if (!accessorsValidated)
            {
                imageAccessorCollection = GetImageAccessorCollectionSubsetContainingSubBlocks(imageAccessorCollection);
            }

            if (imageAccessorCollection == null || imageAccessorCollection.Count < 1)
            {
                return;
            }

            TimingSection timingSection = new TimingSection(this, 1, "Update Histogram for ImageAccessor collection", "Imaging");
            lock (this.dataSync)
            {
                // When refillBins is false the existing bins are kept. The fill calls then get
                // fillBins = false and only update the value extremes.
                if (this.intensityData == null | refillBins)
                {
                    this.intensityData = new float[BinCount];
                    this.componentData = new float[1][];
                    this.componentData[0] = this.intensityData;
                }

                // pixelType is the same for all ImageAccessor of the ImageAccessorCollection
                PixelType pixelType = imageAccessorCollection[0].PixelType;

                // bytesPerPixel is the same for all ImageAccessor of the ImageAccessorCollection
                int originalBytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);

                bool isColor = false;
                bool isFloat = false;
                switch (pixelType)
                {
                    case PixelType.Bgr24:
                    case PixelType.Bgr48:
                    case PixelType.Bgra32:
                        isColor = true;
                        break;
                    case PixelType.Gray32Float:
                    case PixelType.Gray64ComplexFloat:
                        isFloat = true;
                        break;
                    case PixelType.Bgr96Float:
                    case PixelType.Bgr192ComplexFloat:
                        isFloat = true;
                        isColor = true;
                        break;
                }

                this.isColor = isColor;
                this.isFloat = isFloat;

                PixelType accessorPixelType = pixelType;
                if (pixelType == PixelType.Bgra32)
                {
                    // alpha channel is not needed for histogramm calculation
                    pixelType = PixelType.Bgr24;
                    originalBytesPerPixel = 3;
                }

                if (refillBins)
                {
                    // on first update, we shall check how many bins we need
                    if (isColor)
                    {
                        if (this.componentData.Length < 3)
                        {
                            this.componentData = new float[3][];
                            this.componentData[0] = new float[BinCount];
                            this.componentData[1] = new float[BinCount];
                            this.componentData[2] = new float[BinCount];
                        }
                    }
                    else if (this.componentData.Length > 1)
                    {
                        // switch from color to gray: release unnecessary memory
                        this.componentData = new float[1][];
                        this.componentData[0] = this.intensityData;
                    }
                }

                this.rangeLow = rangeLow;
                this.rangeHigh = rangeHigh;
                this.componentLowValue = componentLowValue;
                this.componentHighValue = componentHighValue;

                Byte[] pixels = null;
                Byte[] maskData = null;
                BitonalMask mask = null;

                // The extremes are reset once before the loop, so the merge inside each fill
                // gathers them over all processed images.
                this.maxComponentValueWithNonZeroFrequency = double.MinValue;
                this.minComponentValueWithNonZeroFrequency = double.MaxValue;

                // number of ImageAccessor in collection may extend in future, so we can't rely on maximum we had in the past
                if (allowSubSampling && imageAccessorCollection.Count > MaxImageAccessorCount)
                {
                    ImageAccessorCollection newImageAccessorCollection = new ImageAccessorCollection();
                    // 199 is MaxImageAccessorCount - 1, so i = 0 picks the first accessor and i =
                    // 199 picks the last. For 401 accessors the step is 400/199 ≈ 2.01, and the
                    // last index is (int)(400 + 0.5) = 400.
                    double subsamplingFactor = (imageAccessorCollection.Count - 1) / (double)199;
                    for (int i = 0; i < MaxImageAccessorCount; i++)
                    {
                        // Adding 0.5 before the cast rounds to the nearest index rather than
                        // truncating.
                        int index = (int)((i * subsamplingFactor) + 0.5);
                        newImageAccessorCollection.Add(imageAccessorCollection[index]);
                    }

                    imageAccessorCollection = newImageAccessorCollection;
                }

                int pixelCount = 0;

                Stopwatch stopwatch = Stopwatch.StartNew();

                foreach (var imageAccessor in imageAccessorCollection)
                {
                    // After one second of processing, the remaining accessors are skipped. The
                    // histogram then covers only those already binned, and the update still counts
                    // as completed.
                    if (stopwatch.Elapsed.TotalSeconds > MaxExecutionDuration)
                    {
                        break;
                    }

                    if (imageAccessor.PixelType == accessorPixelType)
                    {
                        int width = Math.Min(imageAccessor.Bounds.SizeX, this.SampleSize);
                        int height = Math.Min(imageAccessor.Bounds.SizeY, this.SampleSize);

                        pixelCount = width * height;

                        //// Optimization: if there is no pixel skip it
                        if (pixelCount > 0)
                        {
                            int stride = width * originalBytesPerPixel;
                            int requiredSizeP = stride * height;
                            // The pixel buffer is reused and only grows, so a smaller accessor
                            // reads just the leading part of it.
                            if (pixels == null || requiredSizeP > pixels.Length)
                            {
                                pixels = new Byte[requiredSizeP];
                            }

                            if (useMask)
                            {
                                // The mask stores one bit per pixel, with rows rounded up to whole
                                // bytes. Width 200 gives 25 bytes per row, and width 201 gives 26.
                                int strideMask = (width + 7) / 8;
                                int requiredSizeM = strideMask * height;
                                if (maskData == null || requiredSizeM > maskData.Length)
                                {
                                    maskData = new Byte[requiredSizeM];
                                }
                                else
                                {
                                    // A reused mask buffer is cleared over the used length, so
                                    // bits from an earlier accessor do not carry over.
                                    Array.Clear(maskData, 0, requiredSizeM);
                                }

                                mask = BitonalMaskFactory.CreateInBitmapRepresentation(width, height, strideMask, maskData);

                                mask.ModifyAsBitmapRepresentation((bitonalMaskData, bitonalMaskDataStride) => imageAccessor.CopyPixelsAndMaskToArray(
                                            imageAccessor.Bounds, Int32Rect.Empty,
                                            pixels, stride, 0, pixelType, new Int32Rect(0, 0, width, height), Int32Rect.Empty, null, BoundsOrigin.Absolute,
                                            bitonalMaskData, bitonalMaskDataStride,
                                            CancellationToken.None));
                            }
                            else
                            {
                                imageAccessor.CopyPixelsToArray(imageAccessor.Bounds, Int32Rect.Empty, pixels, stride, 0, pixelType, new Int32Rect(0, 0, width, height), Int32Rect.Empty, null, BoundsOrigin.Absolute);
                            }

                            if (mask != null)
                            {
                                // The value range is locked here, so float accessors bin against
                                // the caller's component range instead of resetting it for each
                                // image.
                                this.FillIntensityBinsWithMask(pixels, pixelCount, pixelType, true, refillBins, pixelIndex =>
                                {
                                    int x = pixelIndex % mask.Width;
                                    int y = pixelIndex / mask.Width;

                                    return mask.GetPixel(x, y);
                                });
                            }
                            else
                            {
                                this.FillIntensityBins(pixels, pixelCount, pixelType, true, refillBins);
                            }
                        }
                    }
                }

                // Normalisation is skipped when bins were not refilled, leaving earlier normalised
                // values untouched.
                if (refillBins)
                {
                    // Normalize Colorhistogram
                    double max = 0;

                    for (int componentIndex = 0; componentIndex < this.componentData.Length; componentIndex++)
                    {
                        float[] data = this.componentData[componentIndex];
                        for (int i = 0; i < data.Length; i++)
                        {
                            if (data[i] > max)
                            {
                                max = data[i];
                            }
                        }
                    }

                    double factor = 0;
                    if (max != 0)
                    {
                        factor = 1.0 / max;
                        for (int componentIndex = 0; componentIndex < this.componentData.Length; componentIndex++)
                        {
                            float[] normaliedChannelData = this.componentData[componentIndex];
                            for (int i = 0; i < normaliedChannelData.Length; i++)
                            {
                                normaliedChannelData[i] = (float)(normaliedChannelData[i] * factor);
                            }
                        }
                    }

                    this.componentDataSum = (float)(pixelCount * factor);

                    // Update Intensity Histogram
                    if (this.intensityData != this.componentData[0])
                    {
                        float[] intensityData = this.intensityData;
                        double intensityMax = 0;
                        for (int i = 0; i < intensityData.Length; i++)
                        {
                            if (intensityData[i] > intensityMax)
                            {
                                intensityMax = intensityData[i];
                            }
                        }

                        double intensityFactor = 0;
                        if (intensityMax != 0)
                        {
                            intensityFactor = 1.0 / intensityMax;
                            for (int i = 0; i < intensityData.Length; i++)
                            {
                                intensityData[i] = (float)(intensityData[i] * intensityFactor);
                            }
                        }

                        this.intensityDataSum = (float)(pixelCount * intensityFactor);
                    }
                }

                if (isFloat)
                {
                    double domain = this.maxComponentValueWithNonZeroFrequency - this.minComponentValueWithNonZeroFrequency;
                    double off = -this.minComponentValueWithNonZeroFrequency;

                    if (domain == 0 && off != 0)
                    {
                        domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                        off = 1;
                    }
                    else if (domain == 0)
                    {
                        domain = this.intensityData.Length - 1; // all values are 0 -> all pixels will be mapped to bin 0%
                    }

                    this.factor = (this.intensityData.Length - 1) / domain;
                    this.offset = off;
                }

                this.updateCompleted = true;
            }   // lock

            timingSection.Stop();
        }

        /// <summary>
        /// Updates the instance form the histogram values of the <see cref="ImageAccessorCollection"/>
        /// </summary>
        /// <param name="histogram0">the intensity histogram.</param>
        /// <param name="histogram1">The first channel histogram.</param>
        /// <param name="histogram2">The second channel histogram.</param>
        /// <param name="rangeLow">The low range.</param>
        /// <param name="rangeHigh">The high range.</param>
        /// <param name="componentLowValue">The component low value.</param>
        /// <param name="componentHighValue">The component high value.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="minComponentValueWithNonZeroFrequency">min component value with non zero frequency.</param>
        /// <param name="maxComponentValueWithNonZeroFrequency">max component value with non zero frequency.</param>
        protected void UpdateFromArray(UInt32[] histogram0, UInt32[] histogram1, UInt32[] histogram2, double rangeLow, double rangeHigh, double componentLowValue, double componentHighValue, PixelType pixelType, double minComponentValueWithNonZeroFrequency, double maxComponentValueWithNonZeroFrequency)
        {
            // The base call computes float factor and offset from its own extremes. The values set
            // here replace only the reported extremes afterwards.
            this.UpdateFromArray(histogram0, histogram1, histogram2, rangeLow, rangeHigh, componentLowValue, componentHighValue, pixelType);

            this.minComponentValueWithNonZeroFrequency = minComponentValueWithNonZeroFrequency;
            this.maxComponentValueWithNonZeroFrequency = maxComponentValueWithNonZeroFrequency;
        }

        /// <summary>
        /// Fills the bin.
        /// </summary>
        /// <param name="pixels">The pixels.</param>
        /// <param name="pixelCount">The pixel count.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="lockPixelValueRange">if to lock pixel value range.</param>
        /// <param name="fillBins">if to fill the bins.</param>
        protected virtual unsafe void FillIntensityBins(Byte[] pixels, int pixelCount, PixelType pixelType, bool lockPixelValueRange, bool fillBins)
        {
            bool isInteger = PixelHelper.GetIsInteger(pixelType);

            double subRange = 1;
            if (isInteger)
            {
                // This is the number of integer pixel values per bin. Full range 0..1 over 0..255
                // gives 1*256/256 = 1, one value per bin. Over 0..4095 it gives 4096/256 = 16
                // values per bin. A window of 0..0.25 over 0..255 gives 0.25, so each value
                // spreads over 4 bins.
                subRange = (this.rangeHigh - this.rangeLow) * (this.componentHighValue - this.componentLowValue + 1) / BinCount;
            }

            // A zero window (rangeHigh equal to rangeLow) would make the multiplier infinite.
            // Falling back to 1 maps one value per bin.
            if (subRange.IsZero())
            {
                subRange = 1;
            }

            // This is the reciprocal used as the index multiplier. It is 1/16 for 0..4095 and 4
            // for a quarter window of 8-bit data. Non-integer types keep 1.
            double numberOfSubRangesPerBin = 1 / subRange;
            double actualRangeLow = this.RangeLowValue;
            double actualRangeHigh = this.RangeHighValue;
            // Despite the names, frequency and maxFrequency hold the smallest and largest pixel
            // values seen, not counts. They start at the opposite extremes so the first pixel
            // replaces both.
            double frequency = double.MaxValue;
            double maxFrequency = double.MinValue;

            switch (pixelType)
            {
                case PixelType.Gray8:
                    {
                        // Optimization: normie case is RangeLowValue=0 and numberOfSubRangesPerBin=1 in that case we can skip costly and unlikely tests
                        // We should provide a special method for default values, so no further test would be required, but there is no call from Presentation yet.
                        if (numberOfSubRangesPerBin == 1 && actualRangeLow == 0)
                        {
                            for (int i = 0; i < pixelCount; i++)
                            {
                                Byte value = pixels[i];
                                if (value < frequency)
                                {
                                    frequency = value;
                                }

                                if (value > maxFrequency)
                                {
                                    maxFrequency = value;
                                }

                                // Values above the window are excluded, but the extremes already
                                // include them.
                                if (fillBins && value <= actualRangeHigh)
                                {
                                    int index = value;
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.intensityData[index]++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < pixelCount; i++)
                            {
                                Byte value = pixels[i];
                                if (value < frequency)
                                {
                                    frequency = value;
                                }

                                if (value > maxFrequency)
                                {
                                    maxFrequency = value;
                                }

                                if (fillBins && value <= actualRangeHigh && value >= actualRangeLow)
                                {
                                    // Values are shifted to the window start before scaling. With
                                    // the window starting at 64 and a multiplier of 4, value 70
                                    // lands in bin (70-64)*4 = 24. Anything that scales past bin
                                    // 255 is dropped by the bound check.
                                    int index = (int)((value - actualRangeLow) * numberOfSubRangesPerBin);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.intensityData[index]++;
                                    }
                                }
                            }

                            // With more than one bin per value, only one bin in every
                            // numberOfSubRangesPerBin receives counts. The gaps between them are
                            // filled afterwards.
                            if (fillBins && numberOfSubRangesPerBin > 1)
                            {
                                CompleteUpsampledIntensityBins(this.intensityData, numberOfSubRangesPerBin, (int)actualRangeLow);
                            }
                        }

                        break;
                    }

                case PixelType.Gray16:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            UInt16* ptrGray16 = (UInt16*)pin;
                            for (int i = 0; i < pixelCount; i++)
                            {
                                UInt16 value = *ptrGray16;
                                if (value < frequency)
                                {
                                    frequency = value;
                                }

                                if (value > maxFrequency)
                                {
                                    maxFrequency = value;
                                }

                                if (fillBins && value <= actualRangeHigh && value >= actualRangeLow)
                                {
                                    int index = (int)((value - actualRangeLow) * numberOfSubRangesPerBin);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.intensityData[index]++;
                                    }
                                }

                                // The pointer advances once per pixel, so the element read stays
                                // in step with i.
                                ptrGray16++;
                            }
                        }

                        break;
                    }

                case PixelType.Bgr24:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Bgr24Pixel* ptrBgr = (Bgr24Pixel*)pin;

                            // Optimization: normie case is RangeLowValue=0 and numberOfSubRangesPerBin=1 in that case we can skip costly and unlikely tests
                            // We should provide a special method for default values, so no further test would be required, but there is no call from Presentation yet.
                            if (numberOfSubRangesPerBin == 1 && actualRangeLow == 0)
                            {
                                for (int i = 0; i < pixelCount; i++)
                                {
                                    Byte red = ptrBgr[i].Red;
                                    Byte green = ptrBgr[i].Green;
                                    Byte blue = ptrBgr[i].Blue;

                                    // for simplicity convert to HLS, grayscale has Saturation = 0
                                    Byte intensity = (Byte)((red + green + blue) / 3);

                                    if (blue < frequency)
                                    {
                                        frequency = blue;
                                    }

                                    if (green < frequency)
                                    {
                                        frequency = green;
                                    }

                                    if (red < frequency)
                                    {
                                        frequency = red;
                                    }

                                    if (blue > maxFrequency)
                                    {
                                        maxFrequency = blue;
                                    }

                                    if (green > maxFrequency)
                                    {
                                        maxFrequency = green;
                                    }

                                    if (red > maxFrequency)
                                    {
                                        maxFrequency = red;
                                    }

                                    if (fillBins)
                                    {
                                        // In this path the upper limit is still honoured. No lower
                                        // test is needed because the window starts at 0.
                                        if (blue <= actualRangeHigh)
                                        {
                                            int index = blue;
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[0][index]++;
                                            }
                                        }

                                        if (green <= actualRangeHigh)
                                        {
                                            int index = green;
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[1][index]++;
                                            }
                                        }

                                        if (red <= actualRangeHigh)
                                        {
                                            int index = red;
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[2][index]++;
                                            }
                                        }

                                        if (intensity <= actualRangeHigh)
                                        {
                                            int index = intensity;
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.intensityData[index]++;
                                            }
                                        }
                                    } // if fillBins
                                } // for i
                            } // if normie case
                            else
                            {
                                for (int i = 0; i < pixelCount; i++)
                                {
                                    Byte red = ptrBgr[i].Red;
                                    Byte green = ptrBgr[i].Green;
                                    Byte blue = ptrBgr[i].Blue;

                                    // for simplicity convert to HLS, grayscale has Saturation = 0
                                    Byte intensity = (Byte)((red + green + blue) / 3);

                                    if (blue < frequency)
                                    {
                                        frequency = blue;
                                    }

                                    if (green < frequency)
                                    {
                                        frequency = green;
                                    }

                                    if (red < frequency)
                                    {
                                        frequency = red;
                                    }

                                    if (blue > maxFrequency)
                                    {
                                        maxFrequency = blue;
                                    }

                                    if (green > maxFrequency)
                                    {
                                        maxFrequency = green;
                                    }

                                    if (red > maxFrequency)
                                    {
                                        maxFrequency = red;
                                    }

                                    if (fillBins)
                                    {
                                        if (blue <= actualRangeHigh && blue >= actualRangeLow)
                                        {
                                            int index = (int)((blue - actualRangeLow) * numberOfSubRangesPerBin);
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[0][index]++;
                                            }
                                        }

                                        if (green <= actualRangeHigh && green >= actualRangeLow)
                                        {
                                            int index = (int)((green - actualRangeLow) * numberOfSubRangesPerBin);
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[1][index]++;
                                            }
                                        }

                                        if (red <= actualRangeHigh && red >= actualRangeLow)
                                        {
                                            int index = (int)((red - actualRangeLow) * numberOfSubRangesPerBin);
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[2][index]++;
                                            }
                                        }

                                        if (intensity <= actualRangeHigh && intensity >= actualRangeLow)
                                        {
                                            int index = (int)((intensity - actualRangeLow) * numberOfSubRangesPerBin);
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.intensityData[index]++;
                                            }
                                        }
                                    } // fillBins
                                } // for i

                                // Upsampling gaps are filled per channel and for intensity, each
                                // from its own counts.
                                if (fillBins && numberOfSubRangesPerBin > 1)
                                {
                                    // The window start is truncated to an int and used as the
                                    // first original value of the interpolation.
                                    CompleteUpsampledIntensityBins(this.componentData[0], numberOfSubRangesPerBin, (int)actualRangeLow);
                                    CompleteUpsampledIntensityBins(this.componentData[1], numberOfSubRangesPerBin, (int)actualRangeLow);
                                    CompleteUpsampledIntensityBins(this.componentData[2], numberOfSubRangesPerBin, (int)actualRangeLow);
                                    CompleteUpsampledIntensityBins(this.intensityData, numberOfSubRangesPerBin, (int)actualRangeLow);
                                }
                            }
                        }

                        break;
                    }

                case PixelType.Bgr48:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Bgr48Pixel* ptrBgr = (Bgr48Pixel*)pin;
                            for (int i = 0; i < pixelCount; i++)
                            {
                                UInt16 red = ptrBgr[i].Red;
                                UInt16 green = ptrBgr[i].Green;
                                UInt16 blue = ptrBgr[i].Blue;

                                // for simplicity convert to HLS, grayscale has Saturation = 0
                                UInt16 intensity = (UInt16)((red + green + blue) / 3);

                                if (blue < frequency)
                                {
                                    frequency = blue;
                                }

                                if (green < frequency)
                                {
                                    frequency = green;
                                }

                                if (red < frequency)
                                {
                                    frequency = red;
                                }

                                if (blue > maxFrequency)
                                {
                                    maxFrequency = blue;
                                }

                                if (green > maxFrequency)
                                {
                                    maxFrequency = green;
                                }

                                if (red > maxFrequency)
                                {
                                    maxFrequency = red;
                                }

                                if (fillBins)
                                {
                                    if (blue <= actualRangeHigh && blue >= actualRangeLow)
                                    {
                                        int index = (int)((blue - actualRangeLow) * numberOfSubRangesPerBin);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[0][index]++;
                                        }
                                    }

                                    if (green <= actualRangeHigh && green >= actualRangeLow)
                                    {
                                        int index = (int)((green - actualRangeLow) * numberOfSubRangesPerBin);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[1][index]++;
                                        }
                                    }

                                    if (red <= actualRangeHigh && red >= actualRangeLow)
                                    {
                                        int index = (int)((red - actualRangeLow) * numberOfSubRangesPerBin);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[2][index]++;
                                        }
                                    }

                                    if (intensity <= actualRangeHigh && intensity >= actualRangeLow)
                                    {
                                        int index = (int)((intensity - actualRangeLow) * numberOfSubRangesPerBin);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.intensityData[index]++;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    }

                case PixelType.Gray32Float:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            float* ptrGray32 = (float*)pin;

                            // first run to find min and max pixel value - needed to calculate histogram correctly
                            for (int i = 0; i < pixelCount; i++)
                            {
                                float intensity = ptrGray32[i];

                                // NaN and infinities are left out of the min/max pass, so they
                                // cannot stretch the range used for scaling.
                                if (!FloatIsValid(intensity))
                                {
                                    continue;
                                }

                                if (intensity < frequency)
                                {
                                    frequency = intensity;
                                }

                                if (intensity > maxFrequency)
                                {
                                    maxFrequency = intensity;
                                }
                            }

                            if (fillBins)
                            {
                                // set component range based on image content for this image only
                                if (!lockPixelValueRange)
                                {
                                    // Within this case the content range replaces the caller's
                                    // component range only when bins are filled. The other float
                                    // cases below replace it regardless of fillBins.
                                    this.componentLowValue = frequency;
                                    this.componentHighValue = maxFrequency;
                                }

                                // Fixed limits are applied after the content range, so they take
                                // precedence whenever they are enabled.
                                if (this.useFixFloatImageMinMaxValues)
                                {
                                    this.componentLowValue = this.fixFloatImageMinValue;
                                    this.componentHighValue = this.fixFloatImageMaxValue;
                                }

                                // now calculate the histogram, falling back to [0.0,1.0] value range if image is constant with nonzero value
                                double domain = this.RangeHighValue - this.RangeLowValue;
                                double off = -this.RangeLowValue;

                                // If the whole image has one non-zero value c and the window is
                                // full, domain is 0. The index then becomes (c + 1) * 127.5.
                                if (domain == 0 && off != 0)
                                {
                                    domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                                    off = 1;
                                }
                                else if (domain == 0)
                                {
                                    // If every value is 0, domain 255 gives factor 1, so value 0
                                    // maps to bin 0.
                                    domain = this.intensityData.Length - 1; // all pixels are 0 => all pixels will be mapped to bin 0%
                                }

                                double factor = (this.intensityData.Length - 1) / domain;

                                for (int i = 0; i < pixelCount; i++)
                                {
                                    // The float index is (value + off) * factor. With a component
                                    // range of 0..10 over a full window, factor = 255/10 = 25.5,
                                    // so 4.0 goes to bin 102. Values outside the window give
                                    // negative or >255 indices and are dropped.
                                    int index = (int)((ptrGray32[i] + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.intensityData[index]++;
                                    }
                                }
                            }
                        }

                        break;
                    }

                case PixelType.Bgr96Float:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Bgr96FloatPixel* ptrBgr = (Bgr96FloatPixel*)pin;

                            for (int i = 0; i < pixelCount; i++)
                            {
                                Bgr96FloatPixel bgr = ptrBgr[i];

                                // ignore alpha: not accessible from framework
                                float red = bgr.Red;
                                float green = bgr.Green;
                                float blue = bgr.Blue;

                                if (FloatIsValid(blue))
                                {
                                    if (blue < frequency)
                                    {
                                        frequency = blue;
                                    }

                                    if (blue > maxFrequency)
                                    {
                                        maxFrequency = blue;
                                    }
                                }

                                if (FloatIsValid(green))
                                {
                                    if (green < frequency)
                                    {
                                        frequency = green;
                                    }

                                    if (green > maxFrequency)
                                    {
                                        maxFrequency = green;
                                    }
                                }

                                if (FloatIsValid(red))
                                {
                                    if (red < frequency)
                                    {
                                        frequency = red;
                                    }

                                    if (red > maxFrequency)
                                    {
                                        maxFrequency = red;
                                    }
                                }
                            }

                            // This runs before the fillBins test. A range-only pass therefore
                            // still moves componentLowValue and componentHighValue to the image
                            // content.
                            if (!lockPixelValueRange)
                            {
                                this.componentLowValue = frequency;
                                this.componentHighValue = maxFrequency;
                            }

                            if (this.useFixFloatImageMinMaxValues)
                            {
                                this.componentLowValue = this.fixFloatImageMinValue;
                                this.componentHighValue = this.fixFloatImageMaxValue;
                            }

                            if (fillBins)
                            {
                                // now calculate the histogram, falling back to [0.0,1.0] value range if image is constant with nonzero value
                                double domain = this.RangeHighValue - this.RangeLowValue;
                                double off = -this.RangeLowValue;

                                if (domain == 0 && off != 0)
                                {
                                    domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                                    off = 1;
                                }
                                else if (domain == 0)
                                {
                                    domain = this.intensityData.Length - 1; // all values are 0 -> all pixels will be mapped to bin 0%
                                }

                                double factor = (this.intensityData.Length - 1) / domain;

                                for (int i = 0; i < pixelCount; i++)
                                {
                                    Bgr96FloatPixel bgr = ptrBgr[i];

                                    // ignore alpha: not accessible from framework
                                    float red = bgr.Red;
                                    float green = bgr.Green;
                                    float blue = bgr.Blue;

                                    // for simplicity convert to HLS, grayscale has Saturation = 0
                                    float intensity = (red + green + blue) / 3;    // weighting for color sensitivity, no gamma

                                    int index = (int)((blue + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.componentData[0][index]++;
                                    }

                                    index = (int)((green + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.componentData[1][index]++;
                                    }

                                    index = (int)((red + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.componentData[2][index]++;
                                    }

                                    index = (int)((intensity + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.intensityData[index]++;
                                    }
                                }
                            } // fillBins
                        }

                        break;
                    }

                case PixelType.Gray64ComplexFloat:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Gray64ComplexFloatPixel* ptrGray64 = (Gray64ComplexFloatPixel*)pin;

                            // first run to find min and max pixel value - needed to calculate histogram correctly
                            for (int i = 0; i < pixelCount; i++)
                            {
                                // A complex pixel counts toward the range only if both its parts
                                // are finite.
                                if (!FloatIsValid(ptrGray64[i].Real) || !FloatIsValid(ptrGray64[i].Imaginary))
                                {
                                    continue;
                                }

                                // Complex pixels are binned by magnitude, so the range and bins
                                // describe |z| and never go below 0.
                                float intensity = ptrGray64[i].Abs();
                                if (intensity < frequency)
                                {
                                    frequency = intensity;
                                }

                                if (intensity > maxFrequency)
                                {
                                    maxFrequency = intensity;
                                }
                            }

                            // set component range based on image content for this image only
                            if (!lockPixelValueRange)
                            {
                                this.componentLowValue = frequency;
                                this.componentHighValue = maxFrequency;
                            }

                            if (this.useFixFloatImageMinMaxValues)
                            {
                                this.componentLowValue = this.fixFloatImageMinValue;
                                this.componentHighValue = this.fixFloatImageMaxValue;
                            }

                            if (fillBins)
                            {
                                // now calculate the histogram, falling back to [0.0,1.0] value range if image is constant with nonzero value
                                double domain = this.RangeHighValue - this.RangeLowValue;
                                double off = -this.RangeLowValue;

                                if (domain == 0 && off != 0)
                                {
                                    domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                                    off = 1;
                                }
                                else if (domain == 0)
                                {
                                    domain = this.intensityData.Length - 1; // all pixels are 0 => all pixels will be mapped to bin 0%
                                }

                                double factor = (this.intensityData.Length - 1) / domain;

                                for (int i = 0; i < pixelCount; i++)
                                {
                                    int index = (int)((ptrGray64[i].Abs() + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.intensityData[index]++;
                                    }
                                }
                            }
                        }

                        break;
                    }

                case PixelType.Bgr192ComplexFloat:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Bgr192ComplexFloatPixel* ptrBgr = (Bgr192ComplexFloatPixel*)pin;

                            for (int i = 0; i < pixelCount; i++)
                            {
                                Bgr192ComplexFloatPixel bgr = ptrBgr[i];

                                // ignore alpha: not accessible from framework
                                if (!FloatIsValid(bgr.RealBlue) || !FloatIsValid(bgr.ImaginaryBlue)
                                    || !FloatIsValid(bgr.RealGreen) || !FloatIsValid(bgr.ImaginaryGreen)
                                    || !FloatIsValid(bgr.RealRed) || !FloatIsValid(bgr.ImaginaryRed))
                                {
                                    continue;
                                }

                                // The range is taken over per-channel magnitudes, matching what is
                                // binned below.
                                Bgr96FloatPixel abs = bgr.Abs();

                                float red = abs.Red;
                                float green = abs.Green;
                                float blue = abs.Blue;

                                if (blue < frequency)
                                {
                                    frequency = blue;
                                }

                                if (green < frequency)
                                {
                                    frequency = green;
                                }

                                if (red < frequency)
                                {
                                    frequency = red;
                                }

                                if (blue > maxFrequency)
                                {
                                    maxFrequency = blue;
                                }

                                if (green > maxFrequency)
                                {
                                    maxFrequency = green;
                                }

                                if (red > maxFrequency)
                                {
                                    maxFrequency = red;
                                }
                            }

                            if (!lockPixelValueRange)
                            {
                                this.componentLowValue = frequency;
                                this.componentHighValue = maxFrequency;
                            }

                            if (this.useFixFloatImageMinMaxValues)
                            {
                                this.componentLowValue = this.fixFloatImageMinValue;
                                this.componentHighValue = this.fixFloatImageMaxValue;
                            }

                            if (fillBins)
                            {
                                // now calculate the histogram, falling back to [0.0,1.0] value range if image is constant with nonzero value
                                double domain = this.RangeHighValue - this.RangeLowValue;
                                double off = -this.RangeLowValue;

                                if (domain == 0 && off != 0)
                                {
                                    domain = 2; // all values same but not 0 => all pixels will be mapped to bin 100%
                                    off = 1;
                                }
                                else if (domain == 0)
                                {
                                    domain = this.intensityData.Length - 1; // all values are 0 -> all pixels will be mapped to bin 0%
                                }

                                double factor = (this.intensityData.Length - 1) / domain;

                                for (int i = 0; i < pixelCount; i++)
                                {
                                    Bgr96FloatPixel abs = ptrBgr[i].Abs();

                                    // ignore alpha: not accessible from framework
                                    float red = abs.Red;
                                    float green = abs.Green;
                                    float blue = abs.Blue;

                                    // for simplicity convert to HLS, grayscale has Saturation = 0 >> luminosity
                                    float intensity = (red + green + blue) / 3; //// weighting for color sensitivity, no gamma

                                    int index = (int)((blue + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.componentData[0][index]++;
                                    }

                                    index = (int)((green + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.componentData[1][index]++;
                                    }

                                    index = (int)((red + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.componentData[2][index]++;
                                    }

                                    index = (int)((intensity + off) * factor);
                                    if (index >= 0 && index < BinCount)
                                    {
                                        this.intensityData[index]++;
                                    }
                                }
                            } // fillBins
                        }

                        break;
                    }
            }

            // With fixed float limits, the reported extremes are those limits rather than the
            // observed values.
            if (this.isFloat && this.useFixFloatImageMinMaxValues)
            {
                this.maxComponentValueWithNonZeroFrequency = this.fixFloatImageMaxValue;
                this.minComponentValueWithNonZeroFrequency = this.fixFloatImageMinValue;
            }
            else
            {
                // Merging with the current field lets a multi-image update accumulate extremes
                // across images. Callers reset the field to the sentinels before the first image.
                this.maxComponentValueWithNonZeroFrequency = Math.Max(maxFrequency, this.maxComponentValueWithNonZeroFrequency);
                this.minComponentValueWithNonZeroFrequency = Math.Min(frequency, this.minComponentValueWithNonZeroFrequency);
            }
        }

        /// <summary>
        /// Fills the bin with mask.
        /// </summary>
        /// <param name="pixels">The pixels.</param>
        /// <param name="pixelCount">The pixel count.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="lockPixelValueRange">if to lock pixel value range.</param>
        /// <param name="fillBins">if to fill the bins.</param>
        /// <param name="isPixelValid">Valid stencil mask</param>
        protected virtual unsafe void FillIntensityBinsWithMask(Byte[] pixels, int pixelCount, PixelType pixelType, bool lockPixelValueRange, bool fillBins, Func<int, bool> isPixelValid)
        {
            bool isInteger = PixelHelper.GetIsInteger(pixelType);

            double subRange = 1;
            double range = 1;
            if (isInteger)
            {
                range = this.componentHighValue - this.componentLowValue;

                // This form equals window width times (range + 1) / 256, so
                // numberOfSubRangesPerBin = range / subRange gives the same multiplier as the
                // unmasked path. For 0..255 at full window, 255*256/256 = 255 and 255/255 = 1. For
                // 0..4095, 4095*4096/256 = 65520 and 4095/65520 = 1/16.
                subRange = ((this.rangeHigh * range) - (this.rangeLow * range)) * (this.componentHighValue - this.componentLowValue + 1) / BinCount;
            }

            if (subRange.IsZero())
            {
                subRange = range;
            }

            // For non-integer types range and subRange both stay 1, so the multiplier is 1.
            double numberOfSubRangesPerBin = range / subRange;
            double actualRangeLow = this.RangeLowValue;
            double actualRangeHigh = this.RangeHighValue;
            double frequency = double.MaxValue;
            double maxFrequency = double.MinValue;

            switch (pixelType)
            {
                case PixelType.Gray8:
                    {
                        // Optimization: normie case is RangeLowValue=0 and numberOfSubRangesPerBin=1 in that case we can skip costly and unlikely tests
                        // We should provide a special method for default values, so no further test would be required, but there is no call from Presentation yet.
                        if (numberOfSubRangesPerBin == 1 && actualRangeLow == 0)
                        {
                            for (int i = 0; i < pixelCount; i++)
                            {
                                if (isPixelValid.Invoke(i))
                                {
                                    Byte value = pixels[i];
                                    if (value < frequency)
                                    {
                                        frequency = value;
                                    }

                                    if (value > maxFrequency)
                                    {
                                        maxFrequency = value;
                                    }

                                    // In this fast path only the upper limit is checked, because
                                    // the window starts at 0.
                                    if (fillBins && value <= actualRangeHigh)
                                    {
                                        int index = value;
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.intensityData[index]++;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < pixelCount; i++)
                            {
                                if (isPixelValid.Invoke(i))
                                {
                                    Byte value = pixels[i];
                                    if (value < frequency)
                                    {
                                        frequency = value;
                                    }

                                    if (value > maxFrequency)
                                    {
                                        maxFrequency = value;
                                    }

                                    if (fillBins && value <= actualRangeHigh && value >= actualRangeLow)
                                    {
                                        int index = (int)((value - actualRangeLow) * numberOfSubRangesPerBin);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.intensityData[index]++;
                                        }
                                    }
                                }
                            }

                            if (fillBins && numberOfSubRangesPerBin > 1)
                            {
                                CompleteUpsampledIntensityBins(this.intensityData, numberOfSubRangesPerBin, (int)actualRangeLow);
                            }
                        }

                        break;
                    }

                case PixelType.Gray16:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            UInt16* ptrGray16 = (UInt16*)pin;
                            for (int i = 0; i < pixelCount; i++)
                            {
                                if (isPixelValid.Invoke(i))
                                {
                                    // Unlike the other cases, this case reads through the running
                                    // pointer rather than by index i. That is why the increment
                                    // below sits outside the validity test.
                                    UInt16 value = *ptrGray16;
                                    if (value < frequency)
                                    {
                                        frequency = value;
                                    }

                                    if (value > maxFrequency)
                                    {
                                        maxFrequency = value;
                                    }

                                    if (fillBins && value <= actualRangeHigh && value >= actualRangeLow)
                                    {
                                        int index = (int)((value - actualRangeLow) * numberOfSubRangesPerBin);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.intensityData[index]++;
                                        }
                                    }
                                }

                                // The pointer also advances for masked-out pixels. Otherwise later
                                // pixels would be read at the wrong offset relative to the mask
                                // index.
                                ptrGray16++;
                            }
                        }

                        break;
                    }

                case PixelType.Bgr24:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Bgr24Pixel* ptrBgr = (Bgr24Pixel*)pin;

                            // Optimization: normie case is RangeLowValue=0 and numberOfSubRangesPerBin=1 in that case we can skip costly and unlikely tests
                            // We should provide a special method for default values, so no further test would be required, but there is no call from Presentation yet.
                            if (numberOfSubRangesPerBin == 1 && actualRangeLow == 0)
                            {
                                for (int i = 0; i < pixelCount; i++)
                                {
                                    if (isPixelValid.Invoke(i))
                                    {
                                        Byte red = ptrBgr[i].Red;
                                        Byte green = ptrBgr[i].Green;
                                        Byte blue = ptrBgr[i].Blue;

                                        // for simplicity convert to HLS, grayscale has Saturation = 0
                                        Byte intensity = (Byte)((red + green + blue) / 3);

                                        if (blue < frequency)
                                        {
                                            frequency = blue;
                                        }

                                        if (green < frequency)
                                        {
                                            frequency = green;
                                        }

                                        if (red < frequency)
                                        {
                                            frequency = red;
                                        }

                                        if (blue > maxFrequency)
                                        {
                                            maxFrequency = blue;
                                        }

                                        if (green > maxFrequency)
                                        {
                                            maxFrequency = green;
                                        }

                                        if (red > maxFrequency)
                                        {
                                            maxFrequency = red;
                                        }

                                        if (fillBins)
                                        {
                                            if (blue <= actualRangeHigh)
                                            {
                                                int index = blue;
                                                if (index >= 0 && index < BinCount)
                                                {
                                                    this.componentData[0][index]++;
                                                }
                                            }

                                            if (green <= actualRangeHigh)
                                            {
                                                int index = green;
                                                if (index >= 0 && index < BinCount)
                                                {
                                                    this.componentData[1][index]++;
                                                }
                                            }

                                            if (red <= actualRangeHigh)
                                            {
                                                int index = red;
                                                if (index >= 0 && index < BinCount)
                                                {
                                                    this.componentData[2][index]++;
                                                }
                                            }

                                            if (intensity <= actualRangeHigh)
                                            {
                                                int index = intensity;
                                                if (index >= 0 && index < BinCount)
                                                {
                                                    this.intensityData[index]++;
                                                }
                                            }
                                        } // fillBins
                                    }
                                } // for i
                            } // normie case
                            else
                            {
                                for (int i = 0; i < pixelCount; i++)
                                {
                                    if (isPixelValid.Invoke(i))
                                    {
                                        Byte red = ptrBgr[i].Red;
                                        Byte green = ptrBgr[i].Green;
                                        Byte blue = ptrBgr[i].Blue;

                                        // for simplicity convert to HLS, grayscale has Saturation = 0
                                        Byte intensity = (Byte)((red + green + blue) / 3);

                                        if (blue < frequency)
                                        {
                                            frequency = blue;
                                        }

                                        if (green < frequency)
                                        {
                                            frequency = green;
                                        }

                                        if (red < frequency)
                                        {
                                            frequency = red;
                                        }

                                        if (blue > maxFrequency)
                                        {
                                            maxFrequency = blue;
                                        }

                                        if (green > maxFrequency)
                                        {
                                            maxFrequency = green;
                                        }

                                        if (red > maxFrequency)
                                        {
                                            maxFrequency = red;
                                        }

                                        if (fillBins)
                                        {
                                            if (blue <= actualRangeHigh && blue >= actualRangeLow)
                                            {
                                                int index = (int)((blue - actualRangeLow) * numberOfSubRangesPerBin);
                                                if (index >= 0 && index < BinCount)
                                                {
                                                    this.componentData[0][index]++;
                                                }
                                            }

                                            if (green <= actualRangeHigh && green >= actualRangeLow)
                                            {
                                                int index = (int)((green - actualRangeLow) * numberOfSubRangesPerBin);
                                                if (index >= 0 && index < BinCount)
                                                {
                                                    this.componentData[1][index]++;
                                                }
                                            }

                                            if (red <= actualRangeHigh && red >= actualRangeLow)
                                            {
                                                int index = (int)((red - actualRangeLow) * numberOfSubRangesPerBin);
                                                if (index >= 0 && index < BinCount)
                                                {
                                                    this.componentData[2][index]++;
                                                }
                                            }

                                            if (intensity <= actualRangeHigh && intensity >= actualRangeLow)
                                            {
                                                int index = (int)((intensity - actualRangeLow) * numberOfSubRangesPerBin);
                                                if (index >= 0 && index < BinCount)
                                                {
                                                    this.intensityData[index]++;
                                                }
                                            }
                                        } // fillBins
                                    }
                                } // for i

                                if (fillBins && numberOfSubRangesPerBin > 1)
                                {
                                    CompleteUpsampledIntensityBins(this.componentData[0], numberOfSubRangesPerBin, (int)actualRangeLow);
                                    CompleteUpsampledIntensityBins(this.componentData[1], numberOfSubRangesPerBin, (int)actualRangeLow);
                                    CompleteUpsampledIntensityBins(this.componentData[2], numberOfSubRangesPerBin, (int)actualRangeLow);
                                    CompleteUpsampledIntensityBins(this.intensityData, numberOfSubRangesPerBin, (int)actualRangeLow);
                                }
                            }
                        }

                        break;
                    }

                case PixelType.Bgr48:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Bgr48Pixel* ptrBgr = (Bgr48Pixel*)pin;
                            for (int i = 0; i < pixelCount; i++)
                            {
                                if (isPixelValid.Invoke(i))
                                {
                                    UInt16 red = ptrBgr[i].Red;
                                    UInt16 green = ptrBgr[i].Green;
                                    UInt16 blue = ptrBgr[i].Blue;

                                    // for simplicity convert to HLS, grayscale has Saturation = 0
                                    UInt16 intensity = (UInt16)((red + green + blue) / 3);

                                    if (blue < frequency)
                                    {
                                        frequency = blue;
                                    }

                                    if (green < frequency)
                                    {
                                        frequency = green;
                                    }

                                    if (red < frequency)
                                    {
                                        frequency = red;
                                    }

                                    if (blue > maxFrequency)
                                    {
                                        maxFrequency = blue;
                                    }

                                    if (green > maxFrequency)
                                    {
                                        maxFrequency = green;
                                    }

                                    if (red > maxFrequency)
                                    {
                                        maxFrequency = red;
                                    }

                                    if (fillBins)
                                    {
                                        if (blue <= actualRangeHigh && blue >= actualRangeLow)
                                        {
                                            int index = (int)((blue - actualRangeLow) * numberOfSubRangesPerBin);
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[0][index]++;
                                            }
                                        }

                                        if (green <= actualRangeHigh && green >= actualRangeLow)
                                        {
                                            int index = (int)((green - actualRangeLow) * numberOfSubRangesPerBin);
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[1][index]++;
                                            }
                                        }

                                        if (red <= actualRangeHigh && red >= actualRangeLow)
                                        {
                                            int index = (int)((red - actualRangeLow) * numberOfSubRangesPerBin);
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.componentData[2][index]++;
                                            }
                                        }

                                        if (intensity <= actualRangeHigh && intensity >= actualRangeLow)
                                        {
                                            int index = (int)((intensity - actualRangeLow) * numberOfSubRangesPerBin);
                                            if (index >= 0 && index < BinCount)
                                            {
                                                this.intensityData[index]++;
                                            }
                                        }
                                    } // fillBins
                                }
                            }
                        }

                        break;
                    }

                case PixelType.Gray32Float:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            float* ptrGray32 = (float*)pin;

                            // first run to find min and max pixel value - needed to calculate histogram correctly
                            for (int i = 0; i < pixelCount; i++)
                            {
                                // Masked-out and non-finite pixels are both left out of the range.
                                if (isPixelValid.Invoke(i))
                                {
                                    float intensity = ptrGray32[i];
                                    if (FloatIsValid(intensity))
                                    {
                                        if (intensity < frequency)
                                        {
                                            frequency = intensity;
                                        }

                                        if (intensity > maxFrequency)
                                        {
                                            maxFrequency = intensity;
                                        }
                                    }
                                }
                            }

                            if (fillBins)
                            {
                                // set component range based on image content for this image only
                                if (!lockPixelValueRange)
                                {
                                    this.componentLowValue = frequency;
                                    this.componentHighValue = maxFrequency;
                                }

                                if (this.useFixFloatImageMinMaxValues)
                                {
                                    this.componentLowValue = this.fixFloatImageMinValue;
                                    this.componentHighValue = this.fixFloatImageMaxValue;
                                }

                                // now calculate the histogram, falling back to [0.0,1.0] value range if image is constant with nonzero value
                                double domain = this.RangeHighValue - this.RangeLowValue;
                                double off = -this.RangeLowValue;

                                if (domain == 0 && off != 0)
                                {
                                    domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                                    off = 1;
                                }
                                else if (domain == 0)
                                {
                                    domain = this.intensityData.Length - 1; // all pixels are 0 => all pixels will be mapped to bin 0%
                                }

                                double factor = (this.intensityData.Length - 1) / domain;

                                for (int i = 0; i < pixelCount; i++)
                                {
                                    // The binning pass tests the mask only, so a non-finite value
                                    // depends on the bounds check being out of range.
                                    if (isPixelValid.Invoke(i))
                                    {
                                        int index = (int)((ptrGray32[i] + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.intensityData[index]++;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    }

                case PixelType.Bgr96Float:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Bgr96FloatPixel* ptrBgr = (Bgr96FloatPixel*)pin;

                            for (int i = 0; i < pixelCount; i++)
                            {
                                if (isPixelValid.Invoke(i))
                                {
                                    Bgr96FloatPixel bgr = ptrBgr[i];

                                    // ignore alpha: not accessible from framework
                                    float red = bgr.Red;
                                    float green = bgr.Green;
                                    float blue = bgr.Blue;

                                    if (FloatIsValid(blue))
                                    {
                                        if (blue < frequency)
                                        {
                                            frequency = blue;
                                        }

                                        if (blue > maxFrequency)
                                        {
                                            maxFrequency = blue;
                                        }
                                    }

                                    if (FloatIsValid(green))
                                    {
                                        if (green < frequency)
                                        {
                                            frequency = green;
                                        }

                                        if (green > maxFrequency)
                                        {
                                            maxFrequency = green;
                                        }
                                    }

                                    if (FloatIsValid(red))
                                    {
                                        if (red < frequency)
                                        {
                                            frequency = red;
                                        }

                                        if (red > maxFrequency)
                                        {
                                            maxFrequency = red;
                                        }
                                    }
                                }
                            }

                            if (!lockPixelValueRange)
                            {
                                this.componentLowValue = frequency;
                                this.componentHighValue = maxFrequency;
                            }

                            if (this.useFixFloatImageMinMaxValues)
                            {
                                this.componentLowValue = this.fixFloatImageMinValue;
                                this.componentHighValue = this.fixFloatImageMaxValue;
                            }

                            if (fillBins)
                            {
                                // now calculate the histogram, falling back to [0.0,1.0] value range if image is constant with nonzero value
                                double domain = this.RangeHighValue - this.RangeLowValue;
                                double off = -this.RangeLowValue;

                                if (domain == 0 && off != 0)
                                {
                                    domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                                    off = 1;
                                }
                                else if (domain == 0)
                                {
                                    domain = this.intensityData.Length - 1; // all values are 0 -> all pixels will be mapped to bin 0%
                                }

                                double factor = (this.intensityData.Length - 1) / domain;

                                for (int i = 0; i < pixelCount; i++)
                                {
                                    if (isPixelValid.Invoke(i))
                                    {
                                        Bgr96FloatPixel bgr = ptrBgr[i];

                                        // ignore alpha: not accessible from framework
                                        float red = bgr.Red;
                                        float green = bgr.Green;
                                        float blue = bgr.Blue;

                                        // for simplicity convert to HLS, grayscale has Saturation = 0
                                        float intensity = (red + green + blue) / 3; // weighting for color sensitivity, no gamma

                                        int index = (int)((blue + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[0][index]++;
                                        }

                                        index = (int)((green + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[1][index]++;
                                        }

                                        index = (int)((red + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[2][index]++;
                                        }

                                        index = (int)((intensity + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.intensityData[index]++;
                                        }
                                    }
                                }
                            } // fillBins
                        }

                        break;
                    }

                case PixelType.Gray64ComplexFloat:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Gray64ComplexFloatPixel* ptrGray64 = (Gray64ComplexFloatPixel*)pin;

                            // first run to find min and max pixel value - needed to calculate histogram correctly
                            for (int i = 0; i < pixelCount; i++)
                            {
                                // The mask is tested first, so the magnitude is never computed for
                                // excluded pixels.
                                if (isPixelValid.Invoke(i) && FloatIsValid(ptrGray64[i].Real) && FloatIsValid(ptrGray64[i].Imaginary))
                                {
                                    float intensity = ptrGray64[i].Abs();
                                    if (intensity < frequency)
                                    {
                                        frequency = intensity;
                                    }

                                    if (intensity > maxFrequency)
                                    {
                                        maxFrequency = intensity;
                                    }
                                }
                            }

                            if (!lockPixelValueRange)
                            {
                                this.componentLowValue = frequency;
                                this.componentHighValue = maxFrequency;
                            }

                            if (this.useFixFloatImageMinMaxValues)
                            {
                                this.componentLowValue = this.fixFloatImageMinValue;
                                this.componentHighValue = this.fixFloatImageMaxValue;
                            }

                            if (fillBins)
                            {
                                // now calculate the histogram, falling back to [0.0,1.0] value range if image is constant with nonzero value
                                double domain = this.RangeHighValue - this.RangeLowValue;
                                double off = -this.RangeLowValue;

                                if (domain == 0 && off != 0)
                                {
                                    domain = 2;     // all values same but not 0 => all pixels will be mapped to bin 100%
                                    off = 1;
                                }
                                else if (domain == 0)
                                {
                                    domain = this.intensityData.Length - 1; // all pixels are 0 => all pixels will be mapped to bin 0%
                                }

                                double factor = (this.intensityData.Length - 1) / domain;

                                for (int i = 0; i < pixelCount; i++)
                                {
                                    if (isPixelValid.Invoke(i))
                                    {
                                        int index = (int)((ptrGray64[i].Abs() + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.intensityData[index]++;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    }

                case PixelType.Bgr192ComplexFloat:
                    {
                        fixed (Byte* pin = pixels)
                        {
                            Bgr192ComplexFloatPixel* ptrBgr = (Bgr192ComplexFloatPixel*)pin;

                            for (int i = 0; i < pixelCount; i++)
                            {
                                Bgr192ComplexFloatPixel bgr = ptrBgr[i];

                                // The mask and all six complex parts must pass before the pixel
                                // adds to the range.
                                if (isPixelValid.Invoke(i) && FloatIsValid(bgr.RealBlue) && FloatIsValid(bgr.ImaginaryBlue)
                                    && FloatIsValid(bgr.RealGreen) && FloatIsValid(bgr.ImaginaryGreen)
                                    && FloatIsValid(bgr.RealRed) && FloatIsValid(bgr.ImaginaryRed))
                                {
                                    // ignore alpha: not accessible from framework
                                    Bgr96FloatPixel abs = bgr.Abs();

                                    float red = abs.Red;
                                    float green = abs.Green;
                                    float blue = abs.Blue;

                                    if (blue < frequency)
                                    {
                                        frequency = blue;
                                    }

                                    if (green < frequency)
                                    {
                                        frequency = green;
                                    }

                                    if (red < frequency)
                                    {
                                        frequency = red;
                                    }

                                    if (blue > maxFrequency)
                                    {
                                        maxFrequency = blue;
                                    }

                                    if (green > maxFrequency)
                                    {
                                        maxFrequency = green;
                                    }

                                    if (red > maxFrequency)
                                    {
                                        maxFrequency = red;
                                    }
                                }
                            }

                            if (!lockPixelValueRange)
                            {
                                this.componentLowValue = frequency;
                                this.componentHighValue = maxFrequency;
                            }

                            if (this.useFixFloatImageMinMaxValues)
                            {
                                this.componentLowValue = this.fixFloatImageMinValue;
                                this.componentHighValue = this.fixFloatImageMaxValue;
                            }

                            if (fillBins)
                            {
                                // now calculate the histogram, falling back to [0.0,1.0] value range if image is constant with nonzero value
                                double domain = this.RangeHighValue - this.RangeLowValue;
                                double off = -this.RangeLowValue;

                                if (domain == 0 && off != 0)
                                {
                                    domain = 2; // all values same but not 0 => all pixels will be mapped to bin 100%
                                    off = 1;
                                }
                                else if (domain == 0)
                                {
                                    domain = this.intensityData.Length - 1; // all values are 0 -> all pixels will be mapped to bin 0%
                                }

                                double factor = (this.intensityData.Length - 1) / domain;

                                for (int i = 0; i < pixelCount; i++)
                                {
                                    // Only the mask is checked while binning. Finiteness was
                                    // checked only when finding the range.
                                    if (isPixelValid.Invoke(i))
                                    {
                                        Bgr96FloatPixel abs = ptrBgr[i].Abs();

                                        // ignore alpha: not accessible from framework
                                        float red = abs.Red;
                                        float green = abs.Green;
                                        float blue = abs.Blue;

                                        // for simplicity convert to HLS, grayscale has Saturation = 0 >> luminosity
                                        float intensity = (red + green + blue) / 3; //// weighting for color sensitivity, no gamma

                                        int index = (int)((blue + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[0][index]++;
                                        }

                                        index = (int)((green + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[1][index]++;
                                        }

                                        index = (int)((red + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.componentData[2][index]++;
                                        }

                                        index = (int)((intensity + off) * factor);
                                        if (index >= 0 && index < BinCount)
                                        {
                                            this.intensityData[index]++;
                                        }
                                    }
                                }
                            } // fillBins
                        }

                        break;
                    }
            }

            if (this.isFloat && this.useFixFloatImageMinMaxValues)
            {
                this.maxComponentValueWithNonZeroFrequency = this.fixFloatImageMaxValue;
                this.minComponentValueWithNonZeroFrequency = this.fixFloatImageMinValue;
            }
            else
            {
                this.maxComponentValueWithNonZeroFrequency = Math.Max(maxFrequency, this.maxComponentValueWithNonZeroFrequency);
                this.minComponentValueWithNonZeroFrequency = Math.Min(frequency, this.minComponentValueWithNonZeroFrequency);
            }
        }

        /// <summary>
        /// The result is never null. It keeps only accessors that report at least one sub-block,
        /// and may be empty.
        /// </summary>
        private static ImageAccessorCollection GetImageAccessorCollectionSubsetContainingSubBlocks(ImageAccessorCollection imageAccessorCollection)
        {
            ImageAccessorCollection newImageAccessorCollection = new ImageAccessorCollection();
            foreach (ImageAccessor imageAccessor in imageAccessorCollection)
            {
                ImageSubBlockCollection subBlocks = imageAccessor.GetSubBlocks();
                if (subBlocks != null && subBlocks.Count > 0)
                {
                    newImageAccessorCollection.Add(imageAccessor);
                }
            }

            return newImageAccessorCollection;
        }

        /// <summary>
        /// Post-processes a 1D array of bin counts resulting from an upsampled monochrome image,
        /// beginning at a specific <paramref name="startValue"/> of the original image, with
        /// integer values <paramref name="startValue"/> to <c>bins.Length - 1</c>.
        /// </summary>
        /// <param name="bins">Resulting bins from an upsampled subsampling.</param>
        /// <param name="binScale">
        /// Number of bins per original image pixel value. If a pixel value x in the original image is mapped
        /// to the interval 5..7 in the upsampled image, this number is 3 (5.0..5.9999 −> 5, 6.0..6.9999 −> 6 etc.).
        /// </param>
        /// <param name="startValue">Start value of the upsampling, i.e. the lowest original (not upsampled) pixel value</param>
        /// <remarks>
        /// After filling a histogram with bins of one color channel (or gray) from an upsampled image, the range of pixel values
        /// in the original image space which are not covered (mapped to upsampled bins) due to zero bin count has to be detected
        /// and filled with an approximation.
        /// </remarks>
        private static void CompleteUpsampledIntensityBins(float[] bins, double binScale, int startValue)
        {
            // An infinite scale could not be rounded and cast to an index. The bins are left as
            // filled.
            if (double.IsInfinity(binScale))
            {
                return;
            }

            int nextStart = startValue + 1;

            UInt32 startIndex = 0;
            // Each original pixel value covers binScale bins. With binScale = 3 and startValue =
            // 0, the first step gives endIndex 3. Bins 1 and 2 are then interpolated linearly
            // between bins[0] and bins[3], and the next span runs from 3 to 6.
            uint endIndex = (UInt32)Math.Round((nextStart - startValue) * binScale);

            while (startIndex < bins.Length)
            {
                if (startIndex + 1 < endIndex)
                {
                    // => Interpolation
                    var denominator = endIndex - startIndex;
                    for (UInt32 i = startIndex + 1; i < endIndex; i++)
                    {
                        if (i >= bins.Length)
                        {
                            break;
                        }

                        // When the span end lies beyond the last bin there is no right neighbour
                        // to interpolate towards. The rest of the span copies the left bin
                        // instead.
                        if (endIndex < bins.Length)
                        {
                            bins[i] = ((float)(endIndex - i) * bins[startIndex] + (float)(i - startIndex) * bins[endIndex]) / denominator;
                        }
                        else
                        {
                            bins[i] = bins[startIndex];
                        }
                    }
                }

                startIndex = endIndex;
                // nextStart advances by one original value per step, so spans are rounded
                // multiples of binScale. With binScale = 2.5 the span ends fall at 3, 5, 8, 10,
                // which alternates gaps of one and two bins. The loop ends once startIndex reaches
                // bins.Length.
                endIndex = (UInt32)Math.Round((++nextStart - startValue) * binScale);
            }
        }

        /// <summary>
        /// Gets the minimum and maximum non zero frequency where histo[0] corresponds to a very dark
        /// minimum intensity whereas the last element histogram contains the number of values with the highest intensity.
        /// </summary>
        /// <param name="histo">image or channel histogram (Y) or color component (BGR)</param>
        /// <param name="minHisto">minimum frequency</param>
        /// <param name="maxHisto">maximum frequency</param>
        private static void GetMinMaxNonZeroFrequency(UInt32[] histo, out UInt32 minHisto, out UInt32 maxHisto)
        {
            UInt32 minFoundHisto = UInt32.MaxValue;
            UInt32 maxFoundHisto = 0;
            var iterations = histo.Length;
            for (int i = 0; i < iterations; i++)
            {
                UInt32 value = histo[i];

                // Empty bins are ignored. If every bin is 0, min stays UInt32.MaxValue and max
                // stays 0.
                if (value == 0)
                {
                    continue;
                }

                if (value < minFoundHisto)
                {
                    minFoundHisto = value;
                }

                if (maxFoundHisto < value)
                {
                    maxFoundHisto = value;
                }
            }

            minHisto = minFoundHisto;
            maxHisto = maxFoundHisto;
        }

        /// <summary>
        /// Returns true if the float does not indicate a special value!
        /// </summary>
        /// <param name="f">the float</param>
        /// <returns>true if not +-infinity or NaN</returns>
        private static bool FloatIsValid(float f)
        {
            // NaN and ±infinity are excluded. Every finite value, including denormals, counts as
            // valid.
            return !(float.IsInfinity(f) || float.IsNaN(f));
        }
    }
}
