namespace Zenlelio.Micro.Imaging
{
    #region Using Directives

    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Microsoft.Extensions.Logging;
    using Zenlelio.Micro.Algorithm;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Imaging.View;
    using Zenlelio.Micro.Instrumentation.Diagnostics;
    using Zenlelio.Micro.IO.Object;
    using Zenlelio.Micro.Utilities;

    #endregion

    //------------------------------------------------------------------------------
    /// <summary>
    /// Value min/max is mapped to low/high of display range.
    /// </summary>
    public class DataMapping : BindableObject, IXPersistable
    {
        #region Constants

        /// <summary>Initial value of <see cref="Low"/> property.</summary>
        public const double DefaultLow = 0.0;

        /// <summary>Initial value of <see cref="High"/> property.</summary>
        public const double DefaultHigh = 1.0;

        /// <summary>Initial value of <see cref="Gamma"/> property.</summary>
        public const double DefaultGamma = 1.0;

        /// <summary>Initial value of <see cref="LowerBestFitThreshold"/> property.</summary>
        public const double DefaultLowerBestFitThreshold = 2.0;

        /// <summary>Initial value of <see cref="UpperBestFitThreshold"/> property.</summary>
        public const double DefaultUpperBestFitThreshold = 0.01;

        /// <summary>Initial value of <see cref="AutoApplyMode"/> property.</summary>
        private const AutoMappingMode DefaultAutoMode = AutoMappingMode.MinMax;

        /// <summary>Number of bins of histograms.</summary>
        private const int BinCount = 256;
        #endregion 
        #region Fields

        /// <summary>Logger of this class.</summary>
        private static readonly ILogger Log = new Zenlelio.Micro.Diagnostics.Logger(typeof(DataMapping));

        /// <summary>Backing field for property <see cref="Low"/>.</summary>
        private double low;

        /// <summary>Backing field for property <see cref="High"/>.</summary>
        private double high;

        /// <summary>Backing field for property <see cref="Gamma"/>.</summary>
        private double gamma;

        /// <summary>Backing field for property <see cref="Brightness"/>.</summary>
        private double brightness;

        /// <summary>Backing field for property <see cref="Contrast"/>.</summary>
        private double contrast;

        /// <summary>Pixel-component to value transformation table.</summary>
        private object transformationTable;

        /// <summary>current accessor for the Data mapping</summary>
        private ImageAccessor currentImageAccessor;

        /// <summary>Backing field for property <see cref="Histogram"/>.</summary>
        private ChannelHistogram histogram;

        /// <summary>Backing field for property <see cref="FullRangeHistogram"/>.</summary>
        private ChannelHistogram fullRangeHistogram;

        /// <summary>Backingfield for property <see cref="HistogramForAllT"/>.</summary>
        private ChannelHistogram histogramForAllT;

        /// <summary>Backingfield for property <see cref="HistogramForAllZ"/>.</summary>
        private ChannelHistogram histogramForAllZ;

        /// <summary>Backingfield for property <see cref="HistogramForAllTAndZ"/>.</summary>
        private ChannelHistogram histogramForAllTAndZ;

        /// <summary>Backing field for property <see cref="ComponentLowValue"/>.</summary>
        private double componentLowValue = 0;

        /// <summary>Backing field for property <see cref="ComponentHighValue"/>.</summary>
        private double componentHighValue = 255;

        /// <summary>Backing field for property <see cref="HistogramRangeLow"/>.</summary>
        private double histogramRangeLow = 0;

        /// <summary>Backing field for property <see cref="HistogramRangeHigh"/>.</summary>
        private double histogramRangeHigh = 1;

        /// <summary>Backing field for property <see cref="MaxRangeHigh"/>.</summary>
        private double maxRangeHigh = 1;

        /// <summary>Backing field for histogramValid- flag.</summary>
        private bool histogramValid;

        /// <summary>Backing field for fullRangeHistogramValid- flag.</summary>
        private bool fullRangeHistogramValid;

        /// <summary>Backing field for property <see cref="AutoApplyMode"/>.</summary>
        private AutoMappingMode autoApplyMode = AutoMappingMode.MinMax;

        /// <summary>Backing field for property <see cref="IsAutoApplyEnabled"/>.</summary>
        private bool isAutoApplyEnabled;

        /// <summary>Backing field for property <see cref="SplinePoints"/>.</summary>
        private PointCollection splinePoints;

        /// <summary>Backing field for property <see cref="IsSplineMode"/>.</summary>
        private bool isSplineMode;

        /// <summary>Backing field for property RampPoints.</summary>
        private IXStorage rampPoints;

        /// <summary> Backing field for property Factor. </summary>
        private double factor = 1.0;

        /// <summary> Backing field for property Offset. </summary>
        private double offset = 0;

        /// <summary>Backing field for property <see cref="BitCountRange"/>.</summary>
        private int bitCountRange = 8;

        /// <summary>Backing field for property <see cref="PixelComponent"/>.</summary>
        private int pixelComponent = -1;

        /// <summary>Backing field for property MinComponentValueWithNonZeroFrequency.</summary>
        private double minComponentValueWithNonZeroFrequency;

        /// <summary>Backing field foru MaxComponentValueWithNonZeroFrequency.</summary>
        private double maxComponentValueWithNonZeroFrequency;

        /// <summary>Backing field for property PixelType.</summary>
        private PixelType pixelType;

        /// <summary>  Backing field for bit count- pixel type consistency checking flag. </summary>
        private bool isBitDepthPixelTypeConsistencyChecked;

        /// <summary> Backing field for property LowerBestFitThreshold. </summary>
        private double lowerBestFitThreshold = DefaultLowerBestFitThreshold;

        /// <summary> Backing field for property UpperBestFitThreshold. </summary>
        private double upperBestFitThreshold = DefaultUpperBestFitThreshold;

        /// <summary>Backing field for AutoApplyModeTimer.</summary>
        private DispatcherTimer autoApplyTimer;

        /// <summary>Backing field for IsMinMaxExecuting.</summary>
        private bool isMinMaxExecuting;

        /// <summary>Backing field for IsBestFitTaskExecuting.</summary>
        private bool isBestFitExecuting;

        /// <summary>Backing field for IsResetTaskExecuting.</summary>
        private bool isResetExecuting;

        private bool isColorNaNMode = false;
        private Bgr24Pixel colorNaN;

        private bool useFixFloatImageMinMaxValues = false;
        private double fixFloatImageMinValue = 0;
        private double fixFloatImageMaxValue = 10;
        #endregion Fields
        #region Public

        public DataMapping() : this(DefaultLow, DefaultHigh, DefaultGamma)
        {
            this.isColorNaNMode = false;
            this.colorNaN = new Bgr24Pixel(0, 0, 0);
            useFixFloatImageMinMaxValues = false;
            fixFloatImageMinValue = 0;
            fixFloatImageMaxValue = 10;
        }

        public bool IsColorNaNMode
        {
            get => isColorNaNMode;
            set => isColorNaNMode = value;
        }

        /// <summary> Initializes a new instance of the DataMapping class. </summary>
        /// <param name="low">Low.</param>
        /// <param name="high">High.</param>
        /// <param name="gamma">Gamma.</param>
        public DataMapping(double low, double high, double gamma)
        {
            this.low = low;
            this.high = high;
            this.gamma = gamma;
            SynchronizeBrightnessAndContrast();
        }

        public Bgr24Pixel ColorNaN
        {
            get => colorNaN;
            set
            {
                colorNaN = value;
            }
        }

        public bool UseFixFloatImageMinMaxValues
        {
            get => useFixFloatImageMinMaxValues;
            set
            {
                useFixFloatImageMinMaxValues = value;
            }
        }

        public double FixFloatImageMinValue
        {
            get => fixFloatImageMinValue;
            set
            {
                fixFloatImageMinValue = value;
            }
        }

        public double FixFloatImageMaxValue
        {
            get => fixFloatImageMaxValue;
            set
            {
                fixFloatImageMaxValue = value;
            }
        }
        #endregion Public
        #region Properties
        
        /// <summary>
        /// Gets or sets the spline user points.
        /// </summary>
        /// <value>The spline user points.</value>
        /// <remarks>
        /// </remarks>
        public PointCollection SplinePoints
        {
            get
            {
                return splinePoints;
            }

            set
            {
                if (value == null && splinePoints == null)
                {
                    return;
                }

                SetSplinePoints(value);
                this.UpdateMappingForSplinePoints();
                OnPropertyChanged("SplinePoints");
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the spline mapping mode is active.
        /// </summary>
        /// <value>Active spline mode.</value>
        /// <remarks>
        /// </remarks>
        public bool IsSplineMode
        {
            get
            {
                return isSplineMode;
            }

            set
            {
                if (isSplineMode != value)
                {
                    isSplineMode = value;
                    if (isSplineMode)
                    {
                        CreateMappingTableForSplinePoints();
                    }
                    else
                    {
                        // Dropping the table sends the Get*TransformationTable methods back to the
                        // cached low/high/gamma tables.
                        transformationTable = null;
                    }

                    OnPropertyChanged("IsSplineMode");
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the low-high-gamma values are set to linear values.
        /// </summary>
        /// <value>Value indicating whether the low-high-gamma values are set to linear values.</value>
        /// <remarks>
        /// </remarks>
        public bool IsLinear
        {
            get
            {
                // Any explicit table, whether spline, range indicator or set externally, counts as
                // non-linear even when low, high and gamma are at their defaults.
                if (transformationTable != null)
                {
                    return false;
                }

                // Low and high must be within 0.01 of 0 and 1. In spline mode linearity also needs
                // no spline points; otherwise it also needs gamma within 0.01 of 1.
                if (Math.Abs(low) < 0.01 &&
                    Math.Abs(1.0d - high) < 0.01)
                {
                    if (isSplineMode)
                    {
                        if (SplinePoints == null || SplinePoints.Count == 0)
                        {
                            return true;
                        }
                    }

                    if (!isSplineMode && Math.Abs(1.0d - gamma) < 0.01)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the value of a pixel-component representing a high display value
        /// in the range [0, componentHighValue].
        /// As soon as componentHighValue is set, HighValue is recalculated.
        /// </summary>
        /// <value>The upper bound of the valid pixel values.</value>
        /// <remarks>
        /// </remarks>
        public double ComponentHighValue
        {
            get
            {
                return componentHighValue;
            }

            set
            {
                if (componentHighValue != value)
                {
                    componentHighValue = value;

                    OnPropertyChanged("ComponentHighValue");
                    OnPropertyChanged("HighValue");
                    OnPropertyChanged("LowValue");

                    this.UpdateMappingForSplinePoints();

                    this.InvalidateHistogram();
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of a pixel-component representing a low display value
        /// in the range [0, componentHighValue].
        /// As soon as componentLowValue is set, LowValue is recalculated.
        /// </summary>
        /// <value>The lower bound of the valid pixel values.</value>
        /// <remarks>
        /// </remarks>
        public double ComponentLowValue
        {
            get
            {
                return componentLowValue;
            }

            set
            {
                if (componentLowValue != value)
                {
                    componentLowValue = value;

                    OnPropertyChanged("ComponentLowValue");
                    OnPropertyChanged("HighValue");
                    OnPropertyChanged("LowValue");

                    this.UpdateMappingForSplinePoints();

                    this.InvalidateHistogram();
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of bits needed to represent the entire rang of values.
        /// </summary>
        /// <value>Bit count range.</value>
        /// <remarks>
        /// </remarks>
        public int BitCountRange
        {
            get
            {
                return bitCountRange;
            }

            private set
            {
                if (bitCountRange != value)
                {
                    bitCountRange = value;

                    OnThisPropertyChanged("BitCountRange");

                    this.InvalidateHistogram();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of a logical pixel range indicating no saturation.
        /// </summary>
        /// <value>The pixel value to represent low saturation.</value>
        /// <remarks>
        /// </remarks>
        public double Low
        {
            get
            {
                return low;
            }

            set
            {
                if (low != value)
                {
                    low = value;

                    // Brightness and contrast are derived from low and high. Change events fire
                    // only for the values that actually moved, which keeps bound sliders from
                    // echoing back.
                    var oldBrightness = brightness;
                    var oldContrast = contrast;
                    SynchronizeBrightnessAndContrast();

                    OnPropertyChanged("Low");
                    if (brightness != oldBrightness)
                    {
                        OnPropertyChanged("Brightness");
                    }

                    if (contrast != oldContrast)
                    {
                        OnPropertyChanged("Contrast");
                    }

                    // In spline mode the table must be rebuilt for the new low. Otherwise it is
                    // dropped so that the cached low/high/gamma tables are used.
                    if (isSplineMode)
                    {
                        CreateMappingTableForSplinePoints();
                    }
                    else
                    {
                        transformationTable = null;
                    }

                    OnPropertyChanged("LowValue");
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of a logical pixel range indicating no saturation.
        /// </summary>
        /// <value>The pixel value to revoke the assumption of high saturation.</value>
        /// <remarks>
        /// </remarks>
        public double High
        {
            get
            {
                return high;
            }

            set
            {
                if (high != value)
                {
                    high = value;

                    var oldBrightness = brightness;
                    var oldContrast = contrast;
                    SynchronizeBrightnessAndContrast();

                    OnThisPropertyChanged("High");
                    if (brightness != oldBrightness)
                    {
                        OnPropertyChanged("Brightness");
                    }

                    if (contrast != oldContrast)
                    {
                        OnPropertyChanged("Contrast");
                    }

                    if (isSplineMode)
                    {
                        CreateMappingTableForSplinePoints();
                    }
                    else
                    {
                        transformationTable = null;
                    }

                    OnPropertyChanged("HighValue");
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of a pixel-component indicating no saturation.
        /// </summary>
        /// <value>The pixel component value to represent low saturation.</value>
        /// <remarks>
        /// </remarks>
        public double LowValue
        {
            get
            {
                // With a component low of zero, the value is scaled by componentHighValue alone.
                // Otherwise low is interpolated across the component range. Example: low 0.5 over
                // [100, 300] gives 200.
                if (componentLowValue != 0)
                {
                    return low * (componentHighValue - componentLowValue) + componentLowValue;
                }
                else
                {
                  return low * componentHighValue;
                }
            }

            set
            {
                if (componentLowValue != 0)
                {
                    double div = (componentHighValue - componentLowValue);
                    // A zero-width component range cannot be inverted, so low collapses to 0.
                    Low = div != 0 ? (value - componentLowValue) / div : 0;
                }
                else
                {
                    // With both component bounds at zero nothing can be derived, and low is left
                    // unchanged.
                    if (componentHighValue != 0)
                    {
                        Low = value / componentHighValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of a pixel-component indicating no saturation.
        /// </summary>
        /// <value>The pixel component value to revoke the assumption of high saturation.</value>
        /// <remarks>
        /// </remarks>
        public double HighValue
        {
            get
            {
                if (componentLowValue != 0)
                {
                    return high * (componentHighValue - componentLowValue) + componentLowValue;
                }
                else
                {
                    return high * componentHighValue;
                }
            }

            set
            {
                if (componentLowValue != 0)
                {
                    double div = (componentHighValue - componentLowValue);
                    High = div != 0 ? (value - componentLowValue) / div : 0;
                }
                else
                {
                    if (componentHighValue != 0)
                    {
                        High = value / componentHighValue;
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of a logical pixel range indicating that mapping
        /// should be linear. A linear mapping would have a slope of exactly 1 and
        /// thus using values above 1 should be avoided. However because of certain
        /// combinations of low and high where floating point precision is not
        /// high enough, a slope of 1.004 is maximally possbile for the 8bit case: (255 / 255.004).
        /// Another problem is that because low can be negative and approx. equal
        /// to -high, the fraction low/high can be infinity. For this reason
        /// affineGamma is truncated to maxRangeHigh (1.004).
        /// </summary>
        public double MaxRangeHigh
        {
            get
            {
                return maxRangeHigh;
            }

            private set
            {
                if (maxRangeHigh != value)
                {
                    maxRangeHigh = value;

                    OnPropertyChanged("MaxRangeHigh");

                    this.InvalidateHistogram();
                }
            }
        }

        /// <summary>
        /// Gets or sets information about multiple occurrencies of pixels (over tiles, layers)
        /// with the index value zero or channel background or frame background referring to a background bitmap of a transparency of a channel.
        /// </summary>
        /// <value>Transparency information.</value>
        /// <remarks>
        /// </remarks>
        public TransparencyInfo TransparencyInfo { get; set; }

        /// <summary>
        /// Gets or sets the mode defining how the low high values shall be
        /// chosen when AutoApplyMode is performed.
        /// </summary>
        /// <value>The auto apply mode (bestFit or minMax).</value>
        /// <remarks>
        /// </remarks>
        public AutoMappingMode AutoApplyMode
        {
            get
            {
                return autoApplyMode;
            }

            set
            {
                if (autoApplyMode != value)
                {
                    autoApplyMode = value;
                    RealizeAutoApplyMode();
                    OnPropertyChanged("AutoApplyMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the low high values
        /// should be determined automatically.
        /// </summary>
        /// <value>A flag indicating whether the low high values should be determined automatically.</value>
        /// <remarks>
        /// Set IsAutoApplyEnabled true to get histogram information for mapping values.
        /// </remarks>
        public bool IsAutoApplyEnabled
        {
            get
            {
                return isAutoApplyEnabled;
            }

            set
            {
                // Trigger updating image acc. histogram
                if (isAutoApplyEnabled != value)
                {
                    isAutoApplyEnabled = value;
                    OnPropertyChanged("IsAutoApplyEnabled");
                }

                // to forward low high remap
                // when value changed or call with same value
                if (isAutoApplyEnabled)
                {
                    RealizeAutoApplyMode();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the gamma exponent used in the power law mapping function applied after low high mapping.
        /// </summary>
        /// <value>The gamma value for mapping.</value>
        /// <remarks>
        /// </remarks>
        public double Gamma
        {
            get
            {
                return gamma;
            }

            set
            {
                if (gamma != value)
                {
                    gamma = value;
                    OnPropertyChanged("Gamma");
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of brightness in percent as needed in the GUI.
        /// </summary>
        /// <value>The brightness value for mapping between -100 and + 100.</value>
        /// <remarks>
        /// </remarks>
        public double Brightness
        {
            get
            {
                return brightness;
            }

            set
            {
                if (brightness != value)
                {
                    brightness = value;
                    // Setting brightness recomputes low and high through the backing fields, so
                    // the Low setter (and its resync of brightness) is not re-entered.
                    var oldLow = low;
                    var oldHigh = high;
                    SynchronizeLowAndHigh();

                    if (isSplineMode)
                    {
                        CreateMappingTableForSplinePoints();
                    }
                    else
                    {
                        transformationTable = null;
                    }

                    OnPropertyChanged("Brightness");
                    if (low != oldLow)
                    {
                        OnPropertyChanged("Low");
                        OnPropertyChanged("LowValue");
                    }

                    if (high != oldHigh)
                    {
                        OnPropertyChanged("High");
                        OnPropertyChanged("HighValue");
                    }

                    SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of contrast in percent as needed in the GUI.
        /// </summary>
        /// <value>The value for brightness between -1000 and +4330 on the NI system.</value>
        /// <remarks>
        /// Unfortunately we got taking the slider values from the GUI.
        /// Result of the contrast value calculation will be between 0 and 100.
        /// Coefficient 10 corrects the result to scale it into the range 0 to 1000,
        /// only for values greater then 0, because the potentiometer scales up to
        /// values greater than 1000. 
        /// The rule for negative values is that the low high difference will increase.
        /// 0 means no contrast (high - low = 1)
        /// There is a shadow equation to calculate the low high values from brightness contrast
        /// </remarks>
        public double Contrast
        {
            get
            {
                return contrast;
            }

            set
            {
                if (contrast != value)
                {
                    contrast = value;
                    var oldLow = low;
                    var oldHigh = high;
                    SynchronizeLowAndHigh();

                    if (isSplineMode)
                    {
                        CreateMappingTableForSplinePoints();
                    }
                    else
                    {
                        transformationTable = null;
                    }

                    OnPropertyChanged("Contrast");
                    if (low != oldLow)
                    {
                        OnPropertyChanged("Low");
                        OnPropertyChanged("LowValue");
                    }

                    if (high != oldHigh)
                    {
                        OnPropertyChanged("High");
                        OnPropertyChanged("HighValue");
                    }

                    SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the desired percentage of pixel count
        /// below low at height zero.
        /// </summary>
        /// <value>The threshold value.</value>
        /// <remarks>
        /// </remarks>
        public double LowerBestFitThreshold
        {
            get
            {
                return lowerBestFitThreshold;
            }

            set
            {
                if (lowerBestFitThreshold != value)
                {
                    lowerBestFitThreshold = value;
                    OnPropertyChanged("LowerBestFitThreshold");
                    if (IsAutoApplyEnabled && AutoApplyMode == AutoMappingMode.BestFit)
                    {
                        SetBestFit();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the desired percentage of pixel count
        /// above high at height zero.
        /// </summary>
        /// <value>The threshold value.</value>
        /// <remarks>
        /// </remarks>
        public double UpperBestFitThreshold
        {
            get
            {
                return upperBestFitThreshold;
            }

            set
            {
                if (upperBestFitThreshold != value)
                {
                    upperBestFitThreshold = value;
                    OnPropertyChanged("UpperBestFitThreshold");
                    if (IsAutoApplyEnabled && AutoApplyMode == AutoMappingMode.BestFit)
                    {
                        SetBestFit();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the histogram of the assigned accessor.
        /// The histogram will not be updated on APIModel.CurrentImageAccessor changed.
        /// </summary>
        /// <value>The Histogram for the current DocumentImageAccessor.</value>
        /// <remarks>
        /// </remarks>
        public ChannelHistogram Histogram
        {
            get
            {
                if (histogram == null)
                {
                    histogram = CreateHistogram(histogramRangeLow, histogramRangeHigh, false);
                }
                else if (!histogramValid && currentImageAccessor != null)
                {
                    ImageAccessor imageAccessorForHistogram = GetImageAccessorForHistogram(currentImageAccessor);
                    histogram.Update(
                        imageAccessorForHistogram,
                        histogramRangeLow,
                        histogramRangeHigh,
                        componentLowValue,
                        componentHighValue);
                    
                    // Could not update histogram if thumbnail must be
                    // build before image is complete e.g. APIModel.CurrentImageAccessor = region
                    // histogram is invalid then, try again on next property request.
                    if (imageAccessorForHistogram != null)
                    {
                        histogramValid = true;
                    }
                }

                return histogram;
            }
        }

        /// <summary>
        /// Get a histogram independently calculated for the complete amplitude range of a current subset of the current image accessor.
        /// </summary>
        /// <value>Histogram.</value>
        /// <remarks>
        /// Is used for calculating the best fit mapping over the whole range.
        /// </remarks>
        public ChannelHistogram FullRangeHistogram
        {
            get
            {
                if (fullRangeHistogram == null || fullRangeHistogramValid == false)
                {
                    Tuple<double, double> tempRange = GetRangeForFullHistogram();
                    double tempTrimmedLowRange = tempRange.Item1;
                    double tempTrimmedHighRange = tempRange.Item2;
                    if (fullRangeHistogram == null)
                    {
                        fullRangeHistogram = CreateHistogram(tempTrimmedLowRange, tempTrimmedHighRange, true);
                        factor = fullRangeHistogram.Factor;
                        offset = fullRangeHistogram.Offset;
                    }
                    else
                    {
                        ImageAccessor imageAccessorForHistogram = GetImageAccessorForHistogram(currentImageAccessor);

                        fullRangeHistogram.Update(
                            imageAccessorForHistogram,
                            tempTrimmedLowRange,
                            tempTrimmedHighRange,
                            componentLowValue,
                            componentHighValue);

                        // Could not update full range histogram if thumbnail must be
                        // build before image is complete e.g. APIModel.CurrentImageAccessor = region
                        // full range histogram is invalid then, try again on next property request.
                        if (imageAccessorForHistogram != null)
                        {
                            fullRangeHistogramValid = true;
                        }
                    }
                }

                return fullRangeHistogram;
            }
        }

        /// <summary>
        /// Gets or sets the HistogramForAllT.
        /// </summary>
        /// <value>HistogramForAllT.</value>
        /// <remarks>
        /// </remarks>
        public ChannelHistogram HistogramForAllT
        {
            get
            {
                return histogramForAllT;
            }
        }

        /// <summary>
        /// Gets or sets the HistogramForAllZ.
        /// </summary>
        /// <value>HistogramForAllZ.</value>
        /// <remarks>
        /// </remarks>
        public ChannelHistogram HistogramForAllZ
        {
            get
            {
                return histogramForAllZ;
            }
        }

        /// <summary>
        /// Gets or sets the HistogramForAllTAndZ.
        /// </summary>
        /// <value>HistogramForAllTAndZ.</value>
        /// <remarks>
        /// </remarks>
        public ChannelHistogram HistogramForAllTAndZ
        {
            get
            {
                return histogramForAllTAndZ;
            }
        }

        /// <summary>
        /// Gets or sets the index defining the pixel-component where the lut will be applied;
        /// default is 0.
        /// GenericPixelAccessor.LutIndex will be set when applying dataMapping,
        /// initialized from PixelComponent to mapping for the accessing thread.
        /// </summary>
        /// <value>The pixel component used to apply the Lut (from shallow copy for each thread).</value>
        /// <remarks>
        /// </remarks>
        public int PixelComponent
        {
            get
            {
                return pixelComponent;
            }

            set
            {
                pixelComponent = value;
                OnPropertyChanged("PixelComponent");
            }
        }

        /// <summary> Gets the pixelType defining the valid range of a pixel. </summary>
        /// <value> The type of the pixel. </value>
        public PixelType PixelType
        {
            get
            {
                return pixelType;
            }
        }

        /// <summary> Gets or sets the factor. </summary>
        /// <value> The factor. </value>
        public double Factor
        {
            get
            {
                return factor;
            }

            set
            {
                factor = value;
            }
        }

        /// <summary> Gets or sets the offset. </summary>
        /// <value> The offset. </value>
        public double Offset
        {
            get
            {
                return offset;
            }

            set
            {
                offset = value;
            }
        }

        /// <summary> Gets a value indicating whether [use scaled mapping]. </summary>
        /// <value> true if [use scaled mapping], false if not. </value>
        public bool UseScaledMapping
        {
            get
            {
                double factor = Factor;

                if (DoubleUtility.IsZero(offset) && Math.Abs(factor - 1.0) < (1.0 / 256.0))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current image accessor exists.
        /// </summary>
        /// <value><c>true</c> if current image accessor exists; otherwise, <c>false</c>.</value>
        /// <remarks>This property is for unit test to get the current accessor for the data mapping check.</remarks>
        public bool CurrentImageAccessorExists => currentImageAccessor != null;

        /// <summary>
        /// Gets a value indicating whether the ResetMinMax is being executed.
        /// </summary>
        /// <value><c>true</c> if ResetMinMax is being executed; otherwise, <c>false</c>.</value>
        /// <remarks>After the execution has finished, the property IsMinMaxExecuting will be reset to <c>false</c>.</remarks>
        public bool IsMinMaxExecuting
        {
            get
            {
                return isMinMaxExecuting;
            }

            private set
            {
                if (isMinMaxExecuting != value)
                {
                    isMinMaxExecuting = value;
                    OnPropertyChanged("IsMinMaxExecuting");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ResetBestFit is being executed.
        /// </summary>
        /// <value><c>true</c> if ResetBestFit is being executed; otherwise, <c>false</c>.</value>
        /// <remarks>After the execution has finished, the property IsBestFitExecuting will be reset to <c>false</c>.</remarks>
        public bool IsBestFitExecuting
        {
            get
            {
                return isBestFitExecuting;
            }

            private set
            {
                if (isBestFitExecuting != value)
                {
                    isBestFitExecuting = value;
                    OnPropertyChanged("IsBestFitExecuting");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Reset is being executed.
        /// </summary>
        /// <value><c>true</c> if Reset is being executed; otherwise, <c>false</c>.</value>
        /// <remarks>After the execution has finished, the property IsResetExecuting will be reset to <c>false</c>.</remarks>
        public bool IsResetExecuting
        {
            get
            {
                return isResetExecuting;
            }

            private set
            {
                if (isResetExecuting != value)
                {
                    isResetExecuting = value;
                    OnPropertyChanged("IsResetExecuting");
                }
            }
        }

        /// <summary> Gets a value indicating whether the full range histogram is valid. </summary>
        /// <value> true if the full range histogram is valid, false if not. </value>
        /// <remarks> This property is for unit test to get whether the full range histogram is valid. </remarks>
        public bool FullRangeHistogramValid => fullRangeHistogramValid;

        internal string ImageDocumentNameForDebugging { get; set; }
        #endregion Properties

        #region Public methods

        /// <summary>
        /// Creates a reduced imageAccessor used for calculating the histogram.
        /// </summary>
        /// <param name="currentImageAccessor">Current accessor.</param>
        /// <returns>The ImageAccessor used for histogram calculation.</returns>
        /// <remarks>
        /// </remarks>
        public static ImageAccessor GetImageAccessorForHistogram(ImageAccessor currentImageAccessor)
        {
            if (currentImageAccessor == null)
            {
                return null;
            }

            SubsetBounds newBounds = currentImageAccessor.Bounds.Clone();
            ImageDimension[] dimArray = currentImageAccessor.Bounds.GetContainedDimensions(false);
            foreach (ImageDimension dim in dimArray)
            {
                // Every dimension except B is reduced to size 1, so the histogram comes from a
                // single plane of the current subset.
                if (dim != ImageDimension.B)
                {
                    newBounds.SetSize(dim, 1);
                }
            }

            // When there are several B positions, the bounds are taken from the sub-blocks found
            // within them, so the histogram uses blocks that actually exist.
            if (newBounds.SizeB > 1)
            {
                // Use the first subBlockStart that actually has subBlocks.
                ImageSubBlockCollection subBlocks = currentImageAccessor.GetSubBlocks(newBounds);
                SubsetBounds bounds = subBlocks.Bounds;

                newBounds = bounds.Clone();
            }

            ImageAccessor acc = currentImageAccessor.CreateAccessor(newBounds);

            return acc;
        }

        /// <summary>
        /// Returns a default gamma value appropriate for the specified pixel type.
        /// </summary>
        /// <param name="pixelType">Pixel type.</param>
        /// <returns>Value of default gamma.</returns>
        /// <remarks>
        /// </remarks>
        public static double GetDefaultGamma(PixelType pixelType)
        {
            if (PixelHelper.GetIsColor(pixelType))
            {
                return 0.45;
            }

            return 1.0;
        }

        /// <summary>
        /// Gets parameters required to set the low and high tolerance range indicators
        /// and the contrast saturation area corresponding to reference image.
        /// </summary>
        /// <param name="lowTolerance">Low value tolerance of peak range.</param>
        /// <param name="rangeHighValue">Display range limit at high end.</param>
        /// <param name="highTolerance">High value tolerance for contrast saturation.</param>
        /// <param name="use16Bit">Use 16 bit.</param>
        public void GetRangeIndicatorLowHighParameters(out int lowTolerance, out int rangeHighValue, out int highTolerance, out bool use16Bit)
        {
            // Try to determine a hardtop from camera sensor settings
            int hardTop = -1;
            // Detector limits are available only when this mapping is a ChannelSetting with a
            // channel.
            ChannelSetting channelSetting = this as ChannelSetting;

            if (channelSetting?.DimensionChannel?.HasDetectorSettings == true)
            {
                double detectorMaximum = channelSetting.DimensionChannel.DetectorSettings.PixelMaximum;

                if (!double.IsNaN(detectorMaximum) && detectorMaximum > 0.0)
                {
                    // The detector maximum is rounded to the nearest integer. Example: 4094.6
                    // becomes 4095.
                    hardTop = (int)(detectorMaximum + 0.5);
                }
            }

            switch (bitCountRange)
            {
                case 8:
                    {
                        lowTolerance = 1;
                        highTolerance = 1;
                        // For 8 bit the top highTolerance values are reserved for the
                        // high-saturation marker. Example: with a tolerance of 1, the range ends
                        // at 254.
                        rangeHighValue = 255 - highTolerance;

                        if (hardTop > 0 && hardTop < 255)
                        {
                            // A detector maximum below full scale lowers the saturation start, but
                            // never below lowTolerance + 1, so the low band and the high band
                            // cannot overlap.
                            rangeHighValue = Math.Max(hardTop - highTolerance, lowTolerance + 1);
                        }

                        use16Bit = (pixelType == PixelType.Gray16 || pixelType == PixelType.Bgr48);
                    }

                    break;

                default: // >8
                    {
                        lowTolerance = 15;
                        highTolerance = 15;
                        // For more than 8 bits the maximum is 2^bits - 1. Example: 12 bits gives
                        // 4095 and a rangeHighValue of 4080.
                        int maxValueForBitCountRange = (1 << bitCountRange) - 1;

                        rangeHighValue = Math.Max(lowTolerance + 1, maxValueForBitCountRange - highTolerance);

                        if (hardTop > 0 && hardTop < maxValueForBitCountRange)
                        {
                            rangeHighValue = Math.Max(hardTop - highTolerance, lowTolerance + 1);
                        }

                        use16Bit = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// Create range indicator table from assigned DataMapping LUT.
        /// </summary>
        /// <remarks>
        /// </remarks>
        public void CreateRangeIndicatorTable()
        {
            int lowTolerance;
            int rangeHighValue;
            int highTolerance;            
            bool use16Bit;
            GetRangeIndicatorLowHighParameters(out lowTolerance, out rangeHighValue, out highTolerance, out use16Bit);

            if (use16Bit)
            {
                // The cached table is cloned so that painting saturation markers never alters the
                // shared cache entry.
                ushort[] lut16 = Gray16TransformationTableCache.Instance.GetItem(low, high, gamma).Values.Clone() as ushort[];

                for (int i = 0; i < lowTolerance; i++)
                {
                    lut16[i] = 0;
                }

                // The 16-bit loop stops before rangeHighValue, while the 8-bit loop includes it.
                // The band that follows starts at the same index in each case.
                for (int i = lowTolerance; i < rangeHighValue; i++)
                {
                    // Mapped values below 257 are raised to 257 and values of 65279 or more are
                    // capped there. This keeps in-range pixels distinct from the pure 0 and 65535
                    // used for the out-of-range bands.
                    if (lut16[i] < 257)
                    {
                        lut16[i] = 257; // Make it visible as low saturation.
                    }
                    else if (lut16[i] >= 65279) // 65535 - 256
                    {
                        lut16[i] = 65279;   // Make it visible as high saturation (16bit mode doesn't know high tolerance).
                    }
                }

                for (int i = rangeHighValue; i < lut16.Length; i++)
                {
                    lut16[i] = 65535;
                }

                transformationTable = lut16;
            }
            else
            {
                // The byte table is cloned for the same reason as the 16-bit one: the cache entry
                // is shared.
                byte[] lut8 = Gray8TransformationTableCache.Instance.GetItem(low, high, gamma).Values.Clone() as byte[];

                for (int i = 0; i < lowTolerance; i++)
                {
                    lut8[i] = 0;
                }

                for (int i = lowTolerance; i <= rangeHighValue; i++)
                {
                    if (lut8[i] == 0)
                    {
                        lut8[i] = 1; // Make it visible as low saturation.
                    }
                    else if (lut8[i] > 256 - highTolerance - 1)
                    {
                        lut8[i] = 254;  // Make it visible as high saturation
                    }
                }

                for (int i = rangeHighValue + 1; i < lut8.Length; i++)
                {
                    lut8[i] = 255;
                }

                transformationTable = lut8;
            }
        }

        /// <summary>
        /// Sets new range of pixel values applying to the histogram
        /// (range can be much larger than the number of bins!)
        /// and updates the histogram only if rangeLow, rangeHigh changed.
        /// </summary>
        /// <param name="rangeLow">Low value.</param>
        /// <param name="rangeHigh">High value.</param>
        /// <param name="lockPixelValueRange">A value indicating whether the pixel value range should be locked.</param>
        /// <param name="forceUpdate">Refreshes histogram anyway</param>
        /// <remarks>
        /// This method is for GUI- use only!
        /// </remarks>
        public void SetHistogramRange(double rangeLow, double rangeHigh, bool lockPixelValueRange, bool forceUpdate)
        {
            // The histogram is rebuilt only when the range changes, unless forceUpdate is set.
            if (forceUpdate || histogramRangeLow != rangeLow || histogramRangeHigh != rangeHigh)
            {
                histogramRangeLow = rangeLow;
                histogramRangeHigh = rangeHigh;

                // The first call creates the histogram; later calls update the existing instance,
                // so holders of the reference see the new data.
                if (histogram == null)
                {
                    histogram = CreateHistogram(rangeLow, rangeHigh, false, lockPixelValueRange);
                }
                else
                {
                    ImageAccessor imageAccessorForHistogram = GetImageAccessorForHistogram(currentImageAccessor);

                    histogram.Update(
                        imageAccessorForHistogram,
                        rangeLow,
                        rangeHigh,
                        componentLowValue,
                        componentHighValue,
                        lockPixelValueRange);

                    // Could not update histogram if thumbnail must be
                    // build before image is complete e.g. APIModel.CurrentImageAccessor = region
                    // histogram is invalid then, try again on next property request.
                    if (imageAccessorForHistogram != null)
                    {
                        histogramValid = true;
                    }
                }

                OnPropertyChanged("HistogramRange");
            }
        }

        /// <summary>
        /// Sets new range of pixel values applying to the histogram
        /// (range can be much larger than the number of bins!),
        /// and updates the histogram only if rangeLow, rangeHigh changed.
        /// </summary>
        /// <param name="rangeLow">Low value.</param>
        /// <param name="rangeHigh">High value.</param>
        /// <remarks>
        /// </remarks>
        public void SetHistogramRange(double rangeLow, double rangeHigh)
        {
            this.SetHistogramRange(rangeLow, rangeHigh, false, false);
        }

        /// <summary>The value range the histogram covers; its changes are announced under this name.</summary>
        public (double Low, double High) HistogramRange => (this.histogramRangeLow, this.histogramRangeHigh);

        /// <summary>
        /// Resets valid range of pixel values applying to the histogram,
        /// and updates the histogram only if componentLowValue, componentHighValue changed.
        /// </summary>
        /// <param name="componentLowValue">New componentLow value.</param>
        /// <param name="componentHighValue">New componentHigh value.</param>
	    /// <param name="adjustLowHigh">Indicator if low and high has to be adjusted.</param>
        /// <remarks>
        /// </remarks>
        public void ResetValidPixelRange(double componentLowValue, double componentHighValue, bool adjustLowHigh)
        {
            // The old pixel values are captured before the component range changes, so low and
            // high can be re-expressed to keep the same pixel values afterwards.
            var oldLowValue = this.LowValue;
            var oldHighValue = this.HighValue;

            // Try to access the histogram only if the pixel range changed.
            if (!DoubleUtility.AreClose(this.componentLowValue, componentLowValue)
                || !DoubleUtility.AreClose(this.componentHighValue, componentHighValue))
            {
                this.componentLowValue = componentLowValue;
                this.componentHighValue = componentHighValue;

                if (adjustLowHigh)
                {
                    double diff = this.componentHighValue - this.componentLowValue;

                    // If the new component range is empty, low and high both collapse to 0.
                    if (diff != 0.0)
                    {
                        Low = (oldLowValue - this.componentLowValue) / diff;

                        var hlow = (oldHighValue - this.componentLowValue) / diff;
                        // The converted high is capped at MaxRangeHigh so that a narrower new
                        // component range cannot push high past the representable maximum.
                        High = hlow < MaxRangeHigh ? hlow : MaxRangeHigh;
                    }
                    else
                    {
                        Low = 0.0;
                        High = 0.0;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates normalized mapped value.
        /// </summary>
        /// <param name="value">Pixel Value to be mapped.</param>
        /// <returns>The mapped value; 0 below low and 1 above high.</returns>
        /// <remarks>
        /// Normalization via the low high spread .
        /// Clipping via low and high.
        /// </remarks>
        public double GetNormalizedMappedValue(double value)
        {
            double normalizer = componentHighValue - componentLowValue;
            // A component range of exactly 1 is treated as already normalised, so the value is
            // returned unchanged with no clipping against low or high.
            if (Math.Abs(normalizer - 1) < float.Epsilon)
            {
                return value;
            }

            double normalizedValue = (value - componentLowValue) / normalizer;
            if (normalizedValue < Low)
            {
                return 0.0;
            }

            if (normalizedValue > High)
            {
                return 1.0;
            }

            return (normalizedValue - Low) / (High - Low);
        }

        /// <summary>
        /// Invalidates the histogram and triggers to
        /// recreate the histogram on next getter access.
        /// </summary>
        /// <remarks>
        /// </remarks>
        public void InvalidateHistogram()
        {
            histogramValid = false;
            fullRangeHistogramValid = false;

            histogramForAllT = null;
            histogramForAllZ = null;

            if (currentImageAccessor != null)
            {
                ImageDimension[] containedDimensions = currentImageAccessor.Bounds.GetContainedDimensions(false);

                foreach (ImageDimension dim in containedDimensions)
                {
                    // The condition holds for every dimension, so any contained dimension clears
                    // the T-and-Z histogram on the first iteration.
                    if (dim != ImageDimension.Z
                      || dim != ImageDimension.T
                      || dim != ImageDimension.C)
                    {
                        histogramForAllTAndZ = null;
                        return;
                    }
                }

                return;
            }

            histogramForAllTAndZ = null;
            return;
        }

        /// <summary>
        /// Updates the factor and offset using the histogram's values
        /// and Returns true if they have been changed.
        /// </summary>
        /// <returns>True if mapping coefficients invalidated.</returns>
        /// <remarks>
        /// </remarks>
        public bool UpdateFactorAndOffset()
        {
            // Change is tested with a 1e-10 tolerance, so floating noise in the histogram's factor
            // and offset is not reported as a change.
            bool result =
                !DoubleUtility.AreClose(Factor, Histogram.Factor, 1.0E-10) || !DoubleUtility.AreClose(Offset, Histogram.Offset, 1.0E-10);

            Factor = Histogram.Factor;
            Offset = Histogram.Offset;
            minComponentValueWithNonZeroFrequency = Histogram.MinComponentValueWithNonZeroFrequency;
            maxComponentValueWithNonZeroFrequency = Histogram.MaxComponentValueWithNonZeroFrequency;

            return result;
        }

        /// <summary>
        /// Assigns the image accessor used for histogram calculation and auto mapping.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        public virtual void SetCurrentImageAccessor(ImageAccessor imageAccessor)
        {
            currentImageAccessor = imageAccessor;
            // The histogram is dropped, not just invalidated, so that it is rebuilt with the new
            // accessor's ranges.
            histogram = null;
            InvalidateHistogram();
            // Float initialisation follows the invalidation so that it builds a fresh full-range
            // histogram.
            InitializeForFloatImages();

            if (IsAutoApplyEnabled)
            {
                RealizeAutoApplyMode();
            }

            SetModified();
        }

        /// <summary>
        /// Resets low, high, gamma and spline settings.
        /// </summary>
        /// <param name="rangeLow">The new low value.</param>
        /// <param name="rangeHigh">The new high value.</param>
        public void Reset(double rangeLow, double rangeHigh)
        {
            IsResetExecuting = true;
            try
            {
                Low = rangeLow;
                High = rangeHigh;

                double defaultGamma = 1.0;
                if (currentImageAccessor != null)
                {
                    defaultGamma = GetDefaultGamma(currentImageAccessor.PixelType);
                }

                Gamma = defaultGamma;
                // Spline mode is turned off before the points are cleared, so clearing does not
                // rebuild a table.
                IsSplineMode = false;
                SplinePoints = null;
                ResetCore();
            }
            finally
            {
                IsResetExecuting = false;
            }
        }

        /// <summary>
        /// Resets low to zero and high to <see cref="MaxRangeHigh"/>.
        /// </summary>
        public void Reset()
        {
            this.Reset(0.0, MaxRangeHigh);
        }
        
        /// <summary>
        /// Resets lowerBestFitThreshold and upperBestFitThreshold
        /// to their default values.
        /// </summary>
        /// <remarks>
        /// </remarks>
        public void ResetThreshold()
        {
            lowerBestFitThreshold = DataMapping.DefaultLowerBestFitThreshold;
            upperBestFitThreshold = DataMapping.DefaultUpperBestFitThreshold;
        }

        /// <summary>
        /// Calculates LowerBestFitThreshold and UpperBestFitThreshold so that the
        /// corresponding image is fitted to a density without saturation.
        /// </summary>
        /// <remarks>
        /// </remarks>
        public void SetBestFit()
        {
            this.SetBestFit(this.FullRangeHistogram);
        }

        /// <summary>
        /// Calculates LowerBestFitThreshold and UpperBestFitThreshold so that the
        /// corresponding image is fitted to a density without saturation.
        /// </summary>
        /// <param name="histogram">Histogram.</param>
        /// <remarks>
        /// </remarks>
        public virtual void SetBestFit(ChannelHistogram histogram)
        {
            if (currentImageAccessor == null)
            {
                return;
            }

            if (currentImageAccessor.FirstPixelSubBlock == null)
            {
                return;
            }

            int componentCount = histogram.ComponentData.Length;
            if (componentCount < 1)
            {
                return;
            }

            IsBestFitExecuting = true;
            try
            {
                int binCount = histogram.ComponentData[0].Length;
                int minIndex = binCount - 1;
                int maxIndex = 0;
                // Thresholds are stored as percentages. Example: the default lower value of 2.0
                // becomes a fraction of 0.02 of all counted pixels.
                double lowerThreshold = lowerBestFitThreshold / 100.0;
                double upperThreshold = upperBestFitThreshold / 100.0;

                // sum of all values
                float allCount = 0f;
                for (int C = 0; C < componentCount; C++)
                {
                    float[] componentBins = histogram.ComponentData[C];
                    for (int bin = 0; bin < binCount; bin++)
                    {
                        allCount += componentBins[bin];
                    }
                }

                // the histogram is without offset-factor; have to reverse offset-factor to get low high available
                double availableComponentLowValue = componentLowValue;
                double availableComponentHighValue = componentHighValue;
                // For a float image under fixed min/max, when the histogram was not built with
                // those fixed values, the histogram's own range is used to re-normalise. The
                // result is written back through LowValue and HighValue below so that it stays in
                // pixel units.
                if (histogram.IsFloat && UseFixFloatImageMinMaxValues && !histogram.UseFixFloatImageMinMaxValues)
                {
                    availableComponentHighValue = histogram.RangeHighValue; // == histogramHigh
                    availableComponentLowValue = histogram.RangeLowValue;   // == histogramLow
                }

                // Low and high start as the normalised first and last occupied values, which is
                // also the result when a threshold is 0.
                double factor = 1.0 / (availableComponentHighValue - availableComponentLowValue);
                double low = factor * (histogram.MinComponentValueWithNonZeroFrequency - availableComponentLowValue);
                double high = factor * (histogram.MaxComponentValueWithNonZeroFrequency - availableComponentLowValue);

                // lowindex und hightindex zum Aufsuchen des ersten bzw letzten bins mit einem Wert ungleich 0
                // stepSize = average bin lengt
                double stepSize = (histogram.RangeHigh - histogram.RangeLow) / binCount;
                // The scan begins one bin before the first occupied bin, clamped to 0. It ends one
                // bin after the last occupied bin, clamped to 255, which assumes a histogram of at
                // most 256 bins.
                int lowIndex = Math.Max(0, (int)(((histogram.MinComponentValueWithNonZeroFrequency - availableComponentLowValue) * factor - histogram.RangeLow) / stepSize - 1));
                int highIndex = Math.Min(255, (int)(((histogram.MaxComponentValueWithNonZeroFrequency - availableComponentLowValue) * factor - histogram.RangeLow) / stepSize + 1));
                float count = 0f;
                float rest = 0f;

                double newLow = low;
                double newHigh = high;

                // single component
                if (componentCount == 1)
                {
                    float[] componentBins = histogram.ComponentData[0];

                    // low
                    if (lowerThreshold != 0)
                    {
                        var threshold = lowerThreshold * allCount;
                        // The scan accumulates counts upward until they pass the lower threshold.
                        // The first bin to cross becomes minIndex; if none crosses, minIndex stays
                        // at the last bin.
                        for (int bin = lowIndex; bin < binCount; bin++)
                        {
                            count = count + componentBins[bin];
                            if (count > threshold)
                            {
                                if (bin < minIndex)
                                {
                                    minIndex = bin;
                                    break;
                                }
                            }
                        }

                        // to avoid wrong low setting, the bin introduced floats should not bigger than the minBin
                        newLow = histogram.RangeLow + stepSize * minIndex;
                        // Within the crossing bin, the boundary is interpolated linearly by the
                        // fraction of the bin needed to reach the threshold. Example: a threshold
                        // of 100, 80 counted before the bin and 40 in the bin gives half a step.
                        if (componentBins[minIndex] != 0)
                        {
                            double countBeforeMinBin = count - componentBins[minIndex];
                            var scaleCount = (threshold - countBeforeMinBin) / componentBins[minIndex];
                            // If the bin starts below the first occupied value, interpolation
                            // covers only the part of the bin above that value, so newLow never
                            // falls below it.
                            if (newLow < low)
                            {
                                var newStepWidth = Math.Max(0, stepSize - (low - newLow));
                                newLow = scaleCount * newStepWidth + low;
                            }
                            else
                            {
                                newLow = newLow + (scaleCount * stepSize);
                            }
                        }
                    }
                    else
                    {
                        newLow = low;
                    }

                    // high
                    if (upperThreshold != 0)
                    {
                        var threshold = (double)upperThreshold * allCount;
                        // The scan accumulates from the top down until the upper threshold is
                        // passed, mirroring the lower search. maxIndex stays at 0 if nothing
                        // crosses.
                        for (int bin = highIndex; bin >= 0; bin--)
                        {
                            rest += componentBins[bin];
                            if (rest > (double)threshold)
                            {
                                if (bin > maxIndex)
                                {
                                    maxIndex = bin;
                                    break;
                                }
                            }
                        }

                        // to avoid wrong high setting, the bin introduced floats should not bigger than the maxBin
                        newHigh = histogram.RangeLow + (stepSize * (maxIndex + 1));
                        if (componentBins[maxIndex] != 0)
                        {
                            var countBeforeMaxBin = rest - componentBins[maxIndex];
                            var scaleCount = (threshold - countBeforeMaxBin) / componentBins[maxIndex];
                            // Mirroring the low case, if the bin ends above the last occupied
                            // value, interpolation is confined below that value.
                            if (newHigh > high)
                            {
                                var newStepWidth = Math.Max(0, stepSize - (newHigh - high));
                                newHigh = high - (scaleCount * newStepWidth);
                            }
                            else
                            {
                                newHigh = newHigh - (scaleCount * stepSize);
                            }
                        }
                    }
                    else
                    {
                        newHigh = high;
                    }
                }
                else // more than one component
                {
                    float sum = 0f;

                    // low 
                    if (lowerThreshold != 0)
                    {
                        var threshold = lowerThreshold * allCount;
                        for (int bin = lowIndex; bin < binCount; bin++)
                        {
                            // For several components, each bin's counts are summed across
                            // components before being compared, so one threshold applies to the
                            // combined histogram.
                            sum = 0f;
                            for (int C = 0; C < componentCount; C++)
                            {
                                sum = sum + histogram.ComponentData[C][bin];
                            }

                            count = count + sum;
                            if (count > threshold)
                            {
                                if (bin < minIndex)
                                {
                                    minIndex = bin;
                                    break;
                                }
                            }
                        }

                        // to avoid wrong low setting, the bin introduced floats should not bigger than the minBin
                        newLow = histogram.RangeLow + stepSize * minIndex;
                        // After the loop, sum holds the total for the crossing bin, or for the
                        // last bin scanned if the loop ran to the end.
                        if (sum != 0f)
                        {
                            double countBeforeMinBin = count - sum;
                            var scaleCount = (threshold - countBeforeMinBin) / (double)sum;
                            if (newLow < low)
                            {
                                var newStepWidth = Math.Max(0, stepSize - (low - newLow));
                                newLow = scaleCount * newStepWidth + low;
                            }
                            else
                            {
                                newLow = newLow + (scaleCount * stepSize);
                            }
                        }
                    }
                    else
                    {
                        newLow = low;
                    }

                    // high
                    if (upperThreshold != 0)
                    {
                        var threshold = (double)upperThreshold * allCount;
                        for (int bin = highIndex; bin >= 0; bin--)
                        {
                            sum = 0f;
                            for (int C = 0; C < componentCount; C++)
                            {
                                sum += histogram.ComponentData[C][bin];
                            }

                            rest += sum;
                            if (rest > threshold)
                            {
                                if (bin > maxIndex)
                                {
                                    maxIndex = bin;
                                    break;
                                }
                            }
                        }

                        // to avoid wrong high setting, the bin introduced floats should not bigger than the maxBin
                        newHigh = histogram.RangeLow + stepSize * (maxIndex + 1);
                        if (sum != 0f)
                        {
                            var countBeforeMaxBin = rest - sum;
                            var scaleCount = (threshold - countBeforeMaxBin) / sum;
                            if (newHigh > high)
                            {
                                var newStepWidth = Math.Max(0, stepSize - (newHigh - high));
                                newHigh = high - (scaleCount * newStepWidth);
                            }
                            else
                            {
                                newHigh = newHigh - (scaleCount * stepSize);
                            }
                        }
                    }
                    else
                    {
                        newHigh = high;
                    }
                }

                if (histogram.IsFloat && UseFixFloatImageMinMaxValues && !histogram.UseFixFloatImageMinMaxValues)
                {
                    LowValue = newLow * (availableComponentHighValue - availableComponentLowValue) + availableComponentLowValue;
                    HighValue = newHigh * (availableComponentHighValue - availableComponentLowValue) + availableComponentLowValue;
                }
                else
                {
                    Low = newLow;
                    High = newHigh;
                }
            }
            finally
            {
                IsBestFitExecuting = false;
            }
        }

        /// <summary>
        /// Sets low/high ranges to min/max of histogram used
        /// to have no saturation.
        /// </summary>
        /// <remarks>
        /// </remarks>
        public void SetMinMax()
        {
            this.SetMinMax(false);
        }

        /// <summary>
        /// Sets low/high ranges to min/max of histogram used
        /// to have no saturation.
        /// </summary>
        /// <param name="keepMinLowMaxHigh">Keep minimum low and maximum high.</param>
        /// <remarks>
        /// </remarks>
        public void SetMinMax(bool keepMinLowMaxHigh)
        {
            this.SetMinMax(this.FullRangeHistogram, keepMinLowMaxHigh);
        }

        /// <summary>
        /// Sets low/high ranges to min/max of histogram used
        /// to have no saturation.
        /// </summary>
        /// <param name="histogram">Histogram.</param>
        /// <param name="keepMinLowMaxHigh">Keep minimum low and maximum high.</param>
        /// <remarks>
        /// </remarks>
        public virtual void SetMinMax(ChannelHistogram histogram, bool keepMinLowMaxHigh)
        {
            if (currentImageAccessor == null)
            {
                return;
            }

            if (currentImageAccessor.FirstPixelSubBlock == null)
            {
                return;
            }

            IsMinMaxExecuting = true;
            try
            {
                double minRange = histogram.MinComponentValueWithNonZeroFrequency;
                double maxRange = histogram.MaxComponentValueWithNonZeroFrequency;

                double componentRange = componentHighValue - componentLowValue;
                // With an empty or inverted component range there is nothing to normalise, and low
                // and high are left as they are.
                if (componentRange > 0)
                {
                    double factor = 1 / componentRange;
                    double minLow = factor * (minRange - componentLowValue);
                    double maxHigh = factor * (maxRange - componentLowValue);

                    // keepMinLowMaxHigh only widens the current range to include the data; it
                    // never narrows it.
                    if (keepMinLowMaxHigh)
                    {
                        Low = Math.Min(Low, minLow);
                        High = Math.Max(High, maxHigh);
                    }
                    else
                    {
                        Low = minLow;
                        High = maxHigh;
                    }
                }
            }
            finally
            {
                IsMinMaxExecuting = false;
            }
        }

        /// <summary> Sets gamma to 0.45. </summary>
        /// <remarks> </remarks>
        public void SetGamma045()
        {
            Gamma = 0.45;
        }

        /// <summary> Allow set gamma to one. </summary>
        /// <remarks> </remarks>
        public void SetGamma1()
        {
            Gamma = 1.0;
        }

        /// <summary> Applies linear mapping </summary>
        /// <remarks> </remarks>
        public void SetLinear()
        {
            Gamma = 1;
            SplinePoints = null;
        }

        /// <summary>
        /// Changes newLowerBestFitThreshold property without refreshing the histogram.
        /// </summary>
        /// <param name="threshold">The new threshold.</param>
        /// <remarks>
        /// </remarks>
        public void SetLowerBestFitThreshold(double threshold)
        {
            lowerBestFitThreshold = threshold;
            OnPropertyChanged("LowerBestFitThreshold");
        }

        /// <summary>
        /// Changes newUpperBestFitThreshold property without refreshing the histogram.
        /// </summary>
        /// <param name="threshold">The new threshold.</param>
        /// <remarks>
        /// </remarks>
        public void SetUpperBestFitThreshold(double threshold)
        {
            upperBestFitThreshold = threshold;
            OnPropertyChanged("UpperBestFitThreshold");
        }

        /// <summary>
        /// Sets the new AutoApplyMode without refreshing the histogram.
        /// </summary>
        /// <param name="mappingMode">The mapping mode.</param>
        /// <remarks>Used by ToolAutoScanForm.</remarks>
        public void SetAutoApplyMode(AutoMappingMode mappingMode)
        {
            autoApplyMode = mappingMode;
            OnPropertyChanged("AutoApplyMode");
        }

        /// <summary>
        /// Sets an object per IXPersistable to the Transformation Table.
        /// </summary>
        /// <param name="table">Table to Transform gray values into ramp ponts.</param>
        public void SetTransformationTable(object table)
        {
            transformationTable = table;
        }

        /// <summary>
        /// Gets whether the transformationTable is to a byte[].
        /// </summary>
        /// <returns>True if it is byte[], otherwise false.</returns>
        public bool GetIsTransformationTableByte()
        {
            return transformationTable is byte[];
        }

        /// <summary>
        /// Gets whether the transformationTable is to a ushort[].
        /// </summary>
        /// <returns>True if it is ushort[], otherwise false.</returns>
        public bool GetIsTransformationTableUshort()
        {
            return transformationTable is ushort[];
        }

        /// <summary>
        /// Gets a "mapping table" (a 256 bytes array) from this DataMap
        /// Based on Mapping Attribute stored on serialization.
        /// May use table as-is if this is already a 256 byte table,
        /// or calculate a new table for currently applied
        /// parameters (Low/High/Gamma) or for currently defined
        /// spline curve points (RampPoints).
        /// </summary>
        /// <returns>Mapping Table (fixed 256 bytes).</returns>
        public byte[] GetByteToByteTransformationTable()
        {
            if (transformationTable is byte[])
            {
                return transformationTable as byte[];
            }

            return Gray8TransformationTableCache.Instance.GetItem(low, high, gamma).Values;
        }

        /// <summary> Gets a "mapping table" (a 256 bytes array) from this DataMap Based on Mapping
        /// Attribute stored on serialization. May use table as-is if this is already a 256 byte
        /// table, or calculate a new table for currently applied parameters (Low/High/Gamma) or for
        /// currently defined spline curve points (RampPoints), specially for float to byte values.
        /// </summary>
        /// <returns> Mapping Table (fixed 256 bytes). </returns>
        public byte[] GetFloatToByteTransformationTable()
        {
            if (transformationTable is byte[])
            {
                return transformationTable as byte[];
            }

            // The float path always uses a 0..1 table with gamma only. Low and high are applied
            // separately through the scaled black and white points.
            byte[] lut8 = Gray8TransformationTableCache.Instance.GetItem(0, 1, gamma).Values;
            return lut8;
        }

        /// <summary>
        /// Gets a "mapping table" (a 65536 ushorts array) from this DataMap
        /// Based on Mapping Attribute stored on serialization.
        /// May use table as-is if this is already a 65536 ushort table,
        /// or calculate a new table for currently applied
        /// parameters (Low/High/Gamma) or for currently defined
        /// spline curve points (RampPoints).
        /// </summary>
        /// <returns>Mapping Table (fixed 65536 ushorts).</returns>
        public ushort[] GetU16ToU16TransformationTable()
        {
            if (transformationTable is ushort[])
            {
                return transformationTable as ushort[];
            }

            return Gray16TransformationTableCache.Instance.GetItem(low, high, gamma).Values;
        }

        /// <summary>
        /// Initializes the BitCountRange property and MaxRangeHigh property
        /// based on new bit count and pixel type.
        /// </summary>
        /// <param name="bitCount">Number of bits needed to represent the entire rang of values.</param>
        /// <param name="pixelType">PixelType to reset to.</param>
        /// <param name="additionalDebugInfo">Additional debug information which will be added to a inconsistency error message.</param>
        /// <remarks>
        /// </remarks>
        public void InitializeRange(int bitCount, PixelType pixelType, string additionalDebugInfo = "")
        {
            if (PixelHelper.GetIsInteger(pixelType))
            {
                int pixelTypeBitCount = PixelHelper.GetComponentBitCount(pixelType);

                ComponentHighValue = PixelHelper.GetMaxValue(pixelType);

                // If the metadata claims more bits than the pixel type holds, a warning is logged
                // once per instance. An 8-bit type is then widened to the Gray16 maximum.
                if (bitCount > pixelTypeBitCount)
                {
                    if (!isBitDepthPixelTypeConsistencyChecked)
                    {
                        string debugInfo = string.Format(
                            "Metadata: Inconsistent bit depth and pixel type information in DimensionChannel. BitCount = {0}, ComponentBitCount = {1}, PixelType = {2}, AdditinalInfo = {3}",
                            bitCount,
                            pixelTypeBitCount,
                            pixelType.ToString(),
                            additionalDebugInfo);

                        // Extra channel identity is added to the warning only when this mapping is
                        // a ChannelSetting.
                        if (this is ChannelSetting)
                        {
                            ChannelSetting thisChannelSetting = (ChannelSetting)this;

                            if (thisChannelSetting.DimensionChannel == null)
                            {
                                debugInfo += string.Format(" Channel Id = {0}, Name = {1}, channelSetting.DimensionChannel = null", thisChannelSetting.Id, thisChannelSetting.Name);
                            }
                            else
                            {
                                debugInfo += string.Format(" Channel Id = {0}, Name = {1}, AcquisitionMode = {2}", thisChannelSetting.Id, thisChannelSetting.Name, thisChannelSetting.DimensionChannel.AcquisitionMode.ToString());
                            }
                        }

                        Log.Warn(debugInfo);
                        isBitDepthPixelTypeConsistencyChecked = true;
                    }

                    if (pixelTypeBitCount == 8)
                    {
                        // For converting an Gray8 Channel (ZEN created) to a Gray16 channel
                        this.ComponentHighValue = PixelHelper.GetMaxValue(PixelType.Gray16);
                    }
                }

                // MaxRangeHigh must be recomputed after ComponentHighValue is final, because it
                // depends on that value.
                MaxRangeHigh = GetMaxRangeHigh(bitCount, componentHighValue);
                BitCountRange = bitCount;
            }

            this.pixelType = pixelType;
        }

        /// <summary>
        /// Restores the state of the object from the specified storage.
        /// </summary>
        /// <param name="st">XML storage from where to read the state.</param>
        /// <remarks>
        /// </remarks>
        public void LoadFromXml(IXStorage st)
        {
            // Set low and high before gamma to avoid unncessary spline recalculation.
            // Queer: old zisraw image saved low high bounds as attribute values
            // from some earlier time. Eiter way won't do for low high frame
            // less then 255.
            if (st.HasAttribute("High"))
            {
                Low = st.GetAttributeValue("Low", low);
                High = st.GetAttributeValue("High", high);
                Gamma = st.GetAttributeValue("Gamma", gamma);
            }
            else
            {
                Low = st.GetElementValue("Low", low);
                High = st.GetElementValue("High", high);
                Gamma = st.GetElementValue("Gamma", gamma);
            }

            // needed for best fit mapping.
            double newLowerBestFitThreshold = st.GetElementValue("LowerBestFitThreshold", DefaultLowerBestFitThreshold);
            // The Set* helpers are used so that loading does not trigger best-fit or auto-apply
            // while the settings are only partly restored.
            SetLowerBestFitThreshold(newLowerBestFitThreshold);

            double newUpperBestFitThreshold = st.GetElementValue("UpperBestFitThreshold", DefaultUpperBestFitThreshold);
            SetUpperBestFitThreshold(newUpperBestFitThreshold);

            string autoApplyModeAsString = st.GetElementValue("AutoApplyMode", DefaultAutoMode.ToString());
            AutoMappingMode newAutoApplyMode = PropertyConverter.GetEnumFromString(autoApplyModeAsString, DefaultAutoMode);
            SetAutoApplyMode(newAutoApplyMode);

            // This goes through the property, so enabling it may start auto-apply as soon as an
            // image accessor is assigned.
            IsAutoApplyEnabled = st.GetElementValue("IsAutoApplyEnabled", isAutoApplyEnabled);

            BitCountRange = st.GetElementValue("BitCountRange", bitCountRange);

            pixelType = PropertyConverter.GetEnumFromString<PixelType>(st.GetElementValue("PixelType", PropertyConverter.GetInvariantStringFromEnum(pixelType)), pixelType);

            string mode = st.GetElementValue("Mode", string.Empty);
            if (mode == "Spline")
            {
                PointCollection emptyPoints = null;
                string points = st.GetElementValue("Points", string.Empty);
                // The points are assigned directly and IsSplineMode is set afterwards, so the
                // table is built once rather than per step.
                SetSplinePoints(PropertyConverter.GetPointCollectionFromInvariantString(points, emptyPoints));
                OnPropertyChanged("SplinePoints");
                IsSplineMode = true;
            }
            else if (mode == "Ramp")
            {
                rampPoints = st.GetElement("Points");
            }

            // Color NaN Handling
            this.IsColorNaNMode = st.GetElementValue("IsColorNaNMode", false);

            this.useFixFloatImageMinMaxValues = st.GetElementValue("UseFixFloatImageMinMaxValues", false);
            this.fixFloatImageMinValue = st.GetElementValue("FixFloatImageMinValue", 0.0);
            this.fixFloatImageMaxValue = st.GetElementValue("FixFloatImageMaxValue", 10.0);

            var loadedColorNaN = st.GetElementValue("ColorNaN", string.Empty);

            if (!string.IsNullOrWhiteSpace(loadedColorNaN))
            {
                var loadedColor =
                    PropertyConverter.GetColorFromString(
                        loadedColorNaN,
                        Colors.Black);
                this.ColorNaN = new Bgr24Pixel(loadedColor.B, loadedColor.G, loadedColor.R);
            }
            else
            {
                this.ColorNaN = new Bgr24Pixel(0, 0, 0);
            }

            LoadFromXmlCore(st);
        }

        /// <summary>
        /// Copies the state of the specified object's storage to this object.
        /// </summary>
        /// <param name="st">XML storage that is used to write the state.</param>
        /// <remarks>
        /// </remarks>
        public void SaveToXml(IXStorage st)
        {
            // Values equal to their defaults are omitted, and LoadFromXml falls back to the same
            // defaults, so a round trip restores them.
            if (low != DefaultLow)
            {
                st.SetElementValue("Low", low);
            }

            if (high != DefaultHigh)
            {
                st.SetElementValue("High", high);
            }

            if (gamma != DefaultGamma)
            {
                st.SetElementValue("Gamma", gamma);
            }

            if (isAutoApplyEnabled)
            {
                st.SetElementValue("IsAutoApplyEnabled", isAutoApplyEnabled);
            }

            if (autoApplyMode != DefaultAutoMode)
            {
                st.SetElementValue("AutoApplyMode", autoApplyMode.ToString());
            }

            if (this.lowerBestFitThreshold != DefaultLowerBestFitThreshold)
            {
                st.SetElementValue("LowerBestFitThreshold", this.lowerBestFitThreshold);
            }

            if (this.upperBestFitThreshold != DefaultUpperBestFitThreshold)
            {
                st.SetElementValue("UpperBestFitThreshold", this.upperBestFitThreshold);
            }

            // PixelType is written only together with BitCountRange, which is skipped when the bit
            // count is 0.
            if (this.bitCountRange != 0)
            {
                st.SetElementValue("BitCountRange", this.bitCountRange);
                st.SetElementValue("PixelType", PropertyConverter.GetInvariantStringFromEnum<PixelType>(pixelType));
            }

            if (isSplineMode)
            {
                st.SetElementValue("Mode", "Spline");
                if (splinePoints != null && splinePoints.Count > 0)
                {
                    string points = PropertyConverter.GetInvariantStringFromPointCollection(splinePoints);
                    st.SetElementValue("Points", points);
                }
            }
            else if (rampPoints != null)
            {
                st.SetElementValue("Mode", "Ramp");
                st.SetElement(rampPoints);
            }

            // Color NaN Handling
            if (this.IsColorNaNMode)
            {
                st.SetElementValue("IsColorNaNMode", this.IsColorNaNMode);
            }

            // Black is not saved; a missing ColorNaN loads back as black.
            if (this.colorNaN.Red != 0 || colorNaN.Green != 0 || this.colorNaN.Blue != 0)
            {
                st.SetElementValue(
                    "ColorNaN",
                    PropertyConverter.GetInvariantStringFromColor(
                        Color.FromArgb((byte)0, this.colorNaN.Red, this.colorNaN.Green, this.colorNaN.Blue)));
            }

            if (useFixFloatImageMinMaxValues)
            {
                st.SetElementValue("UseFixFloatImageMinMaxValues", useFixFloatImageMinMaxValues);
                st.SetElementValue("FixFloatImageMinValue", fixFloatImageMinValue);
                st.SetElementValue("FixFloatImageMaxValue", fixFloatImageMaxValue);
            }

            SaveToXmlCore(st);
        }

        /// <summary>
        /// Calculates a histogram for a given reference subset.
        /// </summary>
        /// <param name="referenceSubset">The reference dimensions describe which dimensions of the displayed images has to be constant.</param>
        /// <param name="document">The document. Needed to get access to document's dimensions.</param>
        /// <returns>
        /// The histogram for the specified reference subset. Will be null if document is null.
        /// If the calculation has been done already, the existing histogram will be returned.
        /// If referenceSubset = ReferenceDimensionalitySubset.Current2D, FullRangeHistogram will be returned.
        /// </returns>
        public ChannelHistogram GetHistogramForReferenceSubset(ReferenceDimensionalitySubset referenceSubset, ImageDocument document)
        {
            if (currentImageAccessor == null || document == null)
            {
                return null;
            }

            ImageDimension[] referenceDimension = null;
            // The reference histograms start from the single-plane bounds, and only T and/or Z are
            // widened to the whole document extent.
            SubsetBounds dimSubset = GetImageAccessorForHistogram(currentImageAccessor).Bounds.Clone();
            switch (referenceSubset)
            {
                case ReferenceDimensionalitySubset.AllT:
                    if (histogramForAllT == null)
                    {
                        referenceDimension = new ImageDimension[1];
                        referenceDimension[0] = ImageDimension.T;
                        dimSubset.StartT = document.Bounds.StartT;
                        dimSubset.SizeT = document.Bounds.SizeT;

                        histogramForAllT = CreateHistogramForReferenceDimensions(referenceDimension, dimSubset, document);
                    }

                    return histogramForAllT;
                case ReferenceDimensionalitySubset.AllZ:
                    if (histogramForAllZ == null)
                    {
                        referenceDimension = new ImageDimension[1];
                        referenceDimension[0] = ImageDimension.Z;
                        dimSubset.StartZ = document.Bounds.StartZ;
                        dimSubset.SizeZ = document.Bounds.SizeZ;

                        histogramForAllZ = CreateHistogramForReferenceDimensions(referenceDimension, dimSubset, document);
                    }

                    return histogramForAllZ;
                case ReferenceDimensionalitySubset.AllTAndZ:
                    if (histogramForAllTAndZ == null)
                    {
                        referenceDimension = new ImageDimension[2];
                        referenceDimension[0] = ImageDimension.T;
                        referenceDimension[1] = ImageDimension.Z;
                        dimSubset.StartT = document.Bounds.StartT;
                        dimSubset.SizeT = document.Bounds.SizeT;
                        dimSubset.StartZ = document.Bounds.StartZ;
                        dimSubset.SizeZ = document.Bounds.SizeZ;

                        histogramForAllTAndZ = CreateHistogramForReferenceDimensions(referenceDimension, dimSubset, document);
                    }

                    return histogramForAllTAndZ;
                case ReferenceDimensionalitySubset.Current2D:
                    return FullRangeHistogram;

                default:
                    return null;
            }
        }

        /// <summary>Creates a copy of this mapping.</summary>
        /// <returns>The copy.</returns>
        public DataMapping Clone()
        {
            DataMapping clone = new DataMapping();
            CopyDataMappingFieldsTo(clone);
            return clone;
        }

        /// <summary>
        /// Adjusts low and high to a new component bit count and pixel type.
        /// </summary>
        /// <param name="newComponentBitCount">The new component bit count.</param>
        /// <param name="newPixelType">The new pixel type.</param>
        public void AdjustLowAndHigh(int newComponentBitCount, PixelType newPixelType)
        {
            this.AdjustLowAndHigh(newComponentBitCount, newPixelType, false);
        }

        /// <summary>
        /// Adjusts low and high to a new component bit count and pixel type.
        /// </summary>
        /// <param name="componentBitCount">The component bit count.</param>
        /// <param name="pixelType">The pixel type.</param>
        /// <param name="invert">A value indicating whether the given values are the source instead of the target.</param>
        public void AdjustLowAndHigh(int componentBitCount, PixelType pixelType, bool invert)
        {
            if (!PixelHelper.GetIsInteger(pixelType))
            {
                return;
            }

            int newBitCount = componentBitCount;
            PixelType newPixelType = pixelType;
            int oldBitCount = BitCountRange;
            PixelType oldPixelType = this.pixelType;

            // A stored 8-bit type with more than 8 significant bits is treated as Gray16, matching
            // InitializeRange's widening.
            if (oldBitCount > 8 && PixelHelper.GetComponentBitCount(oldPixelType) <= 8)
            {
                oldPixelType = PixelType.Gray16;
            }

            if (oldBitCount == newBitCount && oldPixelType == newPixelType)
            {
                return;
            }

            // With invert set, the given type and bit count are treated as the source and the
            // current ones as the target.
            if (invert)
            {
                newBitCount = oldBitCount;
                newPixelType = oldPixelType;
                oldBitCount = componentBitCount;
                oldPixelType = pixelType;
            }

            double oldMaxValue = PixelHelper.GetMaxValue(oldPixelType);
            double newMaxValue = PixelHelper.GetMaxValue(newPixelType);
            // The scale converts a normalised value between a bit depth and a pixel-type maximum.
            // Example: 12 bits in Gray16 to 16 bits gives (65536/4096) × (65536/65536) = 16.
            double oldScale = (oldMaxValue + 1.0) / (1L << oldBitCount);
            double newScale = (1L << newBitCount) / (newMaxValue + 1.0);
            double scale = oldScale * newScale;

            High *= scale;
            Low *= scale;
        }

        /// <summary>Recreates the histogram on a worker thread.</summary>
        /// <returns>The running task.</returns>
        public Task UpdateHistogramAsync()
        {
            // This runs on a worker thread. The histogram field and the change event are set from
            // there.
            return Task.Factory.StartNew(UpdateHistogram);
        }

        /// <summary>Recreates the histogram.</summary>
        public void UpdateHistogram()
        {
            histogram = CreateHistogram(histogramRangeLow, histogramRangeHigh, false);
            OnPropertyChanged("HistogramRange");
        }

        /// <summary>Applies the auto mapping immediately if it is enabled.</summary>
        public void ForceSynchronousAutoApply()
        {
            if (IsAutoApplyEnabled)
            {
                RealizeAutoApplyModeNow();
            }
        }

        /// <summary>Gets the black and white points scaled by factor and offset.</summary>
        /// <param name="blackPt">The scaled black point.</param>
        /// <param name="whitePt">The scaled white point.</param>
        public void GetFloatScaledBlackAndWhitePoints(out float blackPt, out float whitePt)
        {
            // The black and white points are low and high in 0..255 display units, adjusted by the
            // histogram's factor and offset.
            double scaledOffset = -Offset;
            double scale = 255.0 / Factor;
            blackPt = (float)(Low * scale + scaledOffset);
            whitePt = (float)(High * scale + scaledOffset);
        }

        /// <summary>Gets offset and factor derived from the scaled black and white points.</summary>
        /// <param name="scaledOffset">The scaled offset.</param>
        /// <param name="scaledFactor">The scaled factor.</param>
        public void GetFloatScaledOffsetAndFactor(out float scaledOffset, out float scaledFactor)
        {
            float blackPt;
            float whitePt;
            GetFloatScaledBlackAndWhitePoints(out blackPt, out whitePt);
            scaledOffset = -blackPt;

            double range = whitePt - blackPt;
            // A zero span is replaced by a tiny one, so the factor is very large but finite
            // instead of infinite.
            if (range == 0)
            {
                range = 0.000001;
            }

            scaledFactor = (float)(255.0 / range);
        }

        /// <summary>
        /// Gets a subsample of 2D image accessors spread evenly over the reference dimensions.
        /// </summary>
        /// <param name="expectedImageAccessorCount">Count of all expectable image accessors.</param>
        /// <param name="desiredAccessorsCount">Count of accessors to pick.</param>
        /// <param name="referenceDimensions">The reference dimensions.</param>
        /// <param name="subBounds">The referenced sub sets.</param>
        /// <param name="document">Current document.</param>
        /// <returns>The picked image accessors.</returns>
        internal static ImageAccessorCollection GetImageAccessorsSplit2dSubsample(int expectedImageAccessorCount, int desiredAccessorsCount, ImageDimension[] referenceDimensions, SubsetBounds subBounds, ImageDocument document)
        {
            ImageAccessor fullAccessor = document.CreateAccessor();
            subBounds = SubsetBounds.GetEffectiveBounds(fullAccessor.Bounds, subBounds, BoundsOrigin.Absolute);
            // The indices are spread evenly over all planes, including the first and last. This
            // needs desiredAccessorsCount > 1. Example: 1000 planes and 200 picks gives a step of
            // about 5.02.
            double step = (double)(expectedImageAccessorCount - 1) / (double)(desiredAccessorsCount - 1);
            SubsetBounds searchSubsetBounds = subBounds.Clone();

            foreach (ImageDimension dim in referenceDimensions)
            {
                searchSubsetBounds.SetSize(dim, 1);
            }

            int referenceDimensionCount = referenceDimensions.Length;
            int[] dimensionFactors = new int[referenceDimensionCount];
            int[] dimensionStart = new int[referenceDimensionCount];

            ImageAccessor UpdateSearchSubsetBoundsAndGetValidAccessor(double idx)
            {
                double remaining = idx;
                for (int i = 0; i < referenceDimensionCount; i++)
                {
                    // The flat index is decomposed into per-dimension positions, with the last
                    // reference dimension varying fastest, using the strides computed below.
                    int position = (int)Math.Floor(remaining / dimensionFactors[i]);
                    searchSubsetBounds.SetStart(referenceDimensions[i], dimensionStart[i] + position);
                    remaining -= position * dimensionFactors[i];
                }

                ImageAccessor accessor = fullAccessor.CreateAccessor(searchSubsetBounds);
                if (accessor.GetAllSubBlocks().GetFirstMatch(searchSubsetBounds, null) != null)
                {
                    return accessor;
                }

                return null;
            }

            int dimensionFactor = 1;
            for (int i = referenceDimensionCount - 1; i >= 0; i--)
            {
                ImageDimension dim = referenceDimensions[i];
                dimensionFactors[i] = dimensionFactor;
                dimensionStart[i] = subBounds.GetStart(dim);
                dimensionFactor *= subBounds.GetSize(dim);
            }

            ImageAccessorCollection result = new ImageAccessorCollection();
            for (int i = 0; i < desiredAccessorsCount; i++)
            {
                double index = (int)(i * step + 0.5);
                ImageAccessor accessor = UpdateSearchSubsetBoundsAndGetValidAccessor(index);
                if (accessor != null)
                {
                    result.Add(accessor);
                }
                else if (i < desiredAccessorsCount - 1)
                {
                    bool found = false;
                    int nextIndex = (int)((i + 1) * step + 0.5);
                    for (index++; index < nextIndex; index++)
                    {
                        accessor = UpdateSearchSubsetBoundsAndGetValidAccessor(index);
                        if (accessor != null)
                        {
                            result.Add(accessor);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>Assigns the mapping values from this to another.</summary>
        /// <param name="other"> Another mapping.</param>
        internal void CopyDataMappingFieldsTo(DataMapping other)
        {
            // The backing fields are copied directly so that the copy fires no change
            // notifications and no auto-apply. Brightness and contrast are then re-derived, not
            // copied.
            other.low = low;
            other.high = high;
            other.gamma = gamma;

            // Color NaN Handling
            other.colorNaN = this.colorNaN;
            other.IsColorNaNMode = this.IsColorNaNMode;
            other.useFixFloatImageMinMaxValues = useFixFloatImageMinMaxValues;
            other.fixFloatImageMinValue = fixFloatImageMinValue;
            other.fixFloatImageMaxValue = fixFloatImageMaxValue;
            other.lowerBestFitThreshold = lowerBestFitThreshold;
            other.upperBestFitThreshold = upperBestFitThreshold;
            other.autoApplyMode = autoApplyMode;
            other.isAutoApplyEnabled = isAutoApplyEnabled;

            other.componentLowValue = componentLowValue;
            other.componentHighValue = componentHighValue;

            other.bitCountRange = bitCountRange;
            other.pixelType = pixelType;

            other.histogramRangeLow = histogramRangeLow;
            other.histogramRangeHigh = histogramRangeHigh;
            other.maxRangeHigh = maxRangeHigh;
            other.isSplineMode = isSplineMode;
            other.factor = factor; // Value of factor has to be copied if changed manually.
            other.offset = offset; // Value of offset has to be copied if changed manually.
            other.pixelComponent = pixelComponent; // leave this here due to sections
            other.minComponentValueWithNonZeroFrequency = minComponentValueWithNonZeroFrequency;
            other.maxComponentValueWithNonZeroFrequency = maxComponentValueWithNonZeroFrequency;

            other.SynchronizeBrightnessAndContrast();

            // Spline points are cloned, and the table is rebuilt for the copy rather than shared.
            if (splinePoints != null)
            {
                other.splinePoints = splinePoints.Clone();
                other.UpdateMappingForSplinePoints();
            }
            else
            {
                other.splinePoints = null;
                other.SetTransformationTable(null);
            }

            // Will be valid after Apply LUT.
            other.histogramValid = false;
            other.fullRangeHistogramValid = false;
        }

        #endregion Public methods
        #region Protected methods

        /// <summary>
        /// Writes further state of the object to the specified storage.
        /// </summary>
        /// <param name="st">XML storage from where to read the state.</param>
        /// <remarks>
        /// </remarks>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// Reads further state of the object from the specified storage.
        /// </summary>
        /// <param name="st">XML storage from where to read the state.</param>
        /// <remarks>
        /// </remarks>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// Resets further properties using derived classes.
        /// </summary>
        /// <remarks>
        /// </remarks>
        protected virtual void ResetCore()
        {
        }

        /// <summary>
        /// Creates the histogram for the currently available frames in use by AutoApplyMode.
        /// Derived classes can add stuff calling base.CreateHistogram().
        /// </summary>
        /// <param name="rangeLow">Low range.</param>
        /// <param name="rangeHigh">High range.</param>
        /// <param name="isFullRangeHistogram">Full range histogram.</param>
        /// <param name="lockPixelValueRange">A flag indicating whether the pixel value range should be locked.</param>
        /// <returns>The requested histogram.</returns>
        /// <remarks>
        /// </remarks>
        protected virtual ChannelHistogram CreateHistogram(double rangeLow, double rangeHigh, bool isFullRangeHistogram, bool lockPixelValueRange = false)
        {
            ChannelHistogram newHistogram = new ChannelHistogram();
            if (!isFullRangeHistogram)
            {
                newHistogram.UseFixFloatImageMinMaxValues = UseFixFloatImageMinMaxValues;
                newHistogram.FixFloatImageMinValue = FixFloatImageMinValue;
                newHistogram.FixFloatImageMaxValue = FixFloatImageMaxValue;
            }

            newHistogram.MaxRangeHigh = maxRangeHigh;

            ImageAccessor imageAccessorForHistogram = GetImageAccessorForHistogram(currentImageAccessor);
            newHistogram.Update(imageAccessorForHistogram, rangeLow, rangeHigh, componentLowValue, componentHighValue, lockPixelValueRange);

            // Could not update histogram if thumbnail must be
            // build before image is complete e.g. APIModel.CurrentImageAccessor = region
            // histogram is invalid then, try again on next property request.
            if (imageAccessorForHistogram != null)
            {
                // Float images take their component range from the occupied data range of the new
                // histogram.
                if (newHistogram.IsFloat)
                {
                    ComponentHighValue = newHistogram.MaxComponentValueWithNonZeroFrequency;
                    ComponentLowValue = newHistogram.MinComponentValueWithNonZeroFrequency;
                }

                if (isFullRangeHistogram)
                {
                    fullRangeHistogramValid = true;
                }
                else
                {
                    histogramValid = true;
                }
            }

            return newHistogram;
        }

        /// <summary>
        /// Sets histogramValid = true.
        /// </summary>
        /// <remarks>
        /// Derived classes can use this if they update the histogram in some other way, e.g. getting histogram
        /// calculated in external parallel thread.
        /// </remarks>
        protected void SetHistogramValid()
        {
            histogramValid = true;
        }
        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Returns the defined value by bitCountRange e.g.
        /// 256/256 for 8bit and 4096/65536 for 12bit in 16bit.
        /// </summary>
        /// <param name="componentBitCount">Bit count of pixel component.</param>
        /// <param name="componentHighValue">The value of a pixel-component representing a high display value.</param>
        /// <returns>Maximum value for range high.</returns>
        private static double GetMaxRangeHigh(int componentBitCount, double componentHighValue)
        {
            // Example: 8 bits with a component high of 255 gives 256/256 = 1; 12 bits with 65535
            // gives 4096/65536 = 0.0625.
            return (1L << componentBitCount) / (componentHighValue + 1);
        }

        /// <summary>
        /// Gets expected image accessors count.
        /// </summary>
        /// <param name="splitDimensions">Split dimensions.</param>
        /// <param name="subBounds">Sub bounds.</param>
        /// <returns>Count of expectable image accessors.</returns>
        private static int GetExpectedImageAccessorsCount(ImageDimension[] splitDimensions, SubsetBounds subBounds)
        {
            int expectedImageAccessorsCount = 1;
            foreach (ImageDimension dim in splitDimensions)
            {
                ImageDimensionRange dimensionRange = subBounds.GetRange(dim);
                expectedImageAccessorsCount *= dimensionRange.Size;
            }

            return expectedImageAccessorsCount;
        }

        /// <summary>
        /// Synchronizes the brightness and contrast.
        /// </summary>
        private void SynchronizeBrightnessAndContrast()
        {
            // Unfortunately we got taking the slider values from the GUI.
            // Unfortunately we got taking the slider values, too from the GUI.
            double newBrightness = this.Low - 0.5d + ((this.High - this.Low) / 2d);

            double pContrast;
            if (this.High == this.Low)
            {
                // Equal low and high would divide by zero, so the reciprocal is pinned to 1000,
                // which yields a contrast of 9990.
                pContrast = 1000d;
            }
            else
            {
                pContrast = 1d / (this.High - this.Low);
            }

            double newBrightness100 = 0 - (newBrightness * 100d);
            // Contrast is derived from the reciprocal of the low/high spread: a spread of 1 gives
            // 0, a wider spread gives a negative value down toward -100, and a narrower spread
            // gives ten times the reciprocal less one. Example: low 0.25, high 0.75 gives a spread
            // of 0.5, a reciprocal of 2 and a contrast of 10.
            double newContrast100110 = pContrast == 1 ? 0 : pContrast < 1 ? 0 - ((1 - pContrast) * 100d) : (pContrast - 1) * 10d;
            this.brightness = newBrightness100;
            this.contrast = newContrast100110;
        }

        /// <summary>
        /// Synchronizes the low and high.
        /// </summary>
        private void SynchronizeLowAndHigh()
        {
            double contrast = this.contrast;

            // A zero contrast is nudged to a tiny positive value, so it takes the positive branch
            // with a divider of about 1 and gives a spread of 1. The contrast == 0 branch below is
            // therefore never reached.
            if (contrast == 0)
            {
                contrast = 0.000001;
            }

            double contrastDividerLow;

            if (contrast == 0)
            {
                contrastDividerLow = 1;
            }
            else if (contrast < 0)
            {
                // For a negative contrast the divider shrinks below 1, so the spread of 1/divider
                // grows. Example: contrast -50 gives a divider of 0.5 and a spread of 2.
                contrastDividerLow = 1 + (contrast / 100);
            }
            else
            {
                // For a positive contrast the divider is contrast/10 + 1, which inverts the 10x
                // scaling in SynchronizeBrightnessAndContrast. Example: contrast 20 gives a
                // divider of 3 and a spread of 1/3.
                contrastDividerLow = (contrast / 10) + 1;
            }

            double brightness100 = 0 - (this.brightness / 100);
            // Low and high are placed symmetrically, 0.5/divider either side of 0.5 minus
            // brightness/100. This is the inverse of SynchronizeBrightnessAndContrast, so a round
            // trip reproduces low and high up to floating point.
            double newLow = 0.5d + brightness100 - (0.5d / contrastDividerLow);
            double newHigh = brightness100 + (0.5 * (1 + (1 / contrastDividerLow)));

            // The backing fields are written directly, so this never re-enters the Low and High
            // setters or their brightness/contrast resynchronisation.
            this.low = newLow;
            this.high = newHigh;
        }

        /// <summary>
        /// Creates the spline transformation table.
        /// </summary>
        /// <remarks>
        /// </remarks>
        private void CreateMappingTableForSplinePoints()
        {
            var time = new Zenlelio.Micro.Diagnostics.TimingSection(
                           this,
                           TimingSeverity.Spam,
                           "Spline..");

            double currentLowValue = LowValue;

            double splineCoefficient = 1.0;
            float un = (float)(High - Low);
            if (un != 0)
            {
                splineCoefficient = 1 / un;
            }

            // Create byte based mapping
            // - for gray(3) byte images
            // - for float images
            object splineTransformationObject = null;

            // Exact 8-bit and 16-bit ranges get full-resolution tables. Every other range,
            // including float data, gets a 256-entry table over 0..1 that ignores low and high.
            if (this.componentHighValue == 255 && !Histogram.IsFloat)
            {
                int componentCount = (int)this.componentHighValue + 1;
                byte[] splineTransformation = new byte[componentCount];

                // Low and high are rounded to table indices and clamped. Entries up to indexLow
                // are 0, entries from indexHigh are the maximum, and only the entries between are
                // interpolated.
                int indexLow = (int)((Low * this.componentHighValue) + 0.5);
                indexLow = (int)Math.Min(Math.Max(indexLow, 0), this.componentHighValue);
                int indexHigh = (int)((High * this.componentHighValue) + 0.5);
                indexHigh = (int)Math.Min(Math.Max(indexHigh, 0), this.componentHighValue);

                for (int index = 0; index <= indexLow; index++)
                {
                    splineTransformation[index] = 0;
                }

                for (int index = indexHigh; index < componentCount; index++)
                {
                    splineTransformation[index] = (byte)this.componentHighValue;
                }

                if (splinePoints == null || splinePoints.Count == 0)
                {
                    for (int i = indexLow + 1; i < indexHigh; i++)
                    {
                        // Without spline points, the ramp is linear from LowValue with slope
                        // 1/(high - low).
                        double newValue = splineCoefficient * (i - currentLowValue);
                        newValue = Math.Clamp(newValue, 0, this.componentHighValue);

                        splineTransformation[i] = (byte)(newValue + 0.5);
                    }
                }
                else
                {
                    double[][] splineCoefficients = Spline.GetSplineCoefficients(splinePoints, true);

                    if (this.componentHighValue != 0)
                    {
                        // With spline points the input is normalised to 0..1 so that the spline
                        // can be evaluated in normalised coordinates.
                        splineCoefficient /= this.componentHighValue;
                    }

                    for (int i = indexLow + 1; i < indexHigh; i++)
                    {
                        double tmpValue = splineCoefficient * (i - currentLowValue);
                        double calculatedValue = Spline.CalculateNormalizedSplineValue(tmpValue, splineCoefficients, splinePoints);
                        double newValue = calculatedValue * this.componentHighValue;
                        newValue = Math.Clamp(newValue, 0, this.componentHighValue);

                        splineTransformation[i] = (byte)(newValue + 0.5);
                    }
                }

                splineTransformationObject = splineTransformation;
            }
            else if (this.componentHighValue == 65535 && !Histogram.IsFloat)
            {
                // create a 16 bit transformation for linear gray16 and linear bgr48 plus float images
                int componentCount = (int)this.componentHighValue + 1;

                ushort[] splineTransformation = null;
                var transformationTableUshort = this.transformationTable as ushort[];

                if (transformationTableUshort != null &&
                    transformationTableUshort.Length == componentCount)
                {
                    // An existing 16-bit table of the right size is reused and overwritten in
                    // place. A caller still holding it would see it change.
                    splineTransformation = transformationTableUshort; // to reduce the garbage collector pressure
                }
                else
                {
                    splineTransformation = new ushort[componentCount];
                }

                int indexLow = (int)((Low * this.componentHighValue) + 0.5);
                indexLow = (int)Math.Min(Math.Max(indexLow, 0), this.componentHighValue);
                int indexHigh = (int)((High * this.componentHighValue) + 0.5);
                indexHigh = (int)Math.Min(Math.Max(indexHigh, 0), this.componentHighValue);

                for (int index = 0; index <= indexLow; index++)
                {
                    splineTransformation[index] = 0;
                }

                var componentHighValueAsUshort = (ushort)this.componentHighValue;
                for (int index = indexHigh; index < componentCount; index++)
                {
                    splineTransformation[index] = componentHighValueAsUshort;
                }

                if (splinePoints == null || splinePoints.Count == 0)
                {
                    for (int i = indexLow + 1; i < indexHigh; i++)
                    {
                        double newValue = splineCoefficient * (i - currentLowValue);
                        newValue = Math.Clamp(newValue, 0, this.componentHighValue);

                        splineTransformation[i] = (ushort)(newValue + 0.5);
                    }
                }
                else
                {
                    double[][] splineCoefficients = Spline.GetSplineCoefficients(splinePoints, true);

                    if (this.componentHighValue != 0)
                    {
                        splineCoefficient /= this.componentHighValue;
                    }

                    float currentLowValueFloat = (float)currentLowValue;
                    float splineCoefficientFloat = (float)splineCoefficient;
                    float componentHighValueFloat = (float)this.componentHighValue;

                    for (int i = indexLow + 1; i < indexHigh; i++)
                    {
                        float tmpValue = splineCoefficientFloat * (i - currentLowValueFloat);
                        float calculatedValue = (float)Spline.CalculateNormalizedSplineValue(tmpValue, splineCoefficients, splinePoints);
                        float newValue = calculatedValue * componentHighValueFloat;
                        newValue = Math.Clamp(newValue, 0f, componentHighValueFloat);

                        splineTransformation[i] = (ushort)(newValue + 0.5);
                    }
                }

                splineTransformationObject = splineTransformation;
            }
            else
            {
                var splineTransformation = new byte[DataMapping.BinCount];

                if (splinePoints == null || splinePoints.Count == 0)
                {
                    for (int bin = 0; bin <= 255; bin++)
                    {
                        splineTransformation[bin] = (byte)bin;
                    }
                }
                else
                {
                    double[][] splineCoefficients = Spline.GetSplineCoefficients(splinePoints, true);

                    // splineCoefficient -> stepSize for x-axis
                    splineCoefficient = 1.0 / 255.0; // Assume maxDoubleForByte = 255 here because a byte transformation table has to be built.

                    for (int bin = 0; bin <= 255; bin++)
                    {
                        double tmpValue = splineCoefficient * bin;
                        double calculatedValue = Spline.CalculateNormalizedSplineValue(tmpValue, splineCoefficients, splinePoints);
                        double newValue = calculatedValue * 255;
                        newValue = Math.Clamp(newValue, 0, 255);

                        splineTransformation[bin] = (byte)(newValue + 0.5);
                    }
                }

                splineTransformationObject = splineTransformation;
            }

            // Make a spline transformation table.
            this.SetTransformationTable(splineTransformationObject);

            time.Stop();
        }

        /// <summary> Realizes the auto apply mode. </summary>
        /// <remarks> </remarks>
        private void RealizeAutoApplyMode()
        {
            if (currentImageAccessor == null)
            {
                return;
            }

            // The debounce timer is created only on a WPF dispatcher thread. Elsewhere the mapping
            // is applied synchronously.
            if ((autoApplyTimer == null) &&
               (SynchronizationContext.Current is DispatcherSynchronizationContext))
            {
                autoApplyTimer = new DispatcherTimer();
                autoApplyTimer.Interval = TimeSpan.FromMilliseconds(500);  // if updating the histogram every time makes trouble
                autoApplyTimer.Tick += (s, e) => RealizeAutoApplyModeNow();
            }

            // when the property changed before then skip
            if ((autoApplyTimer != null) && (autoApplyTimer.Dispatcher.CheckAccess()) && (!autoApplyTimer.IsEnabled))
            {
                autoApplyTimer.Start();
            }
            else
            {
                RealizeAutoApplyModeNow();
            }
        }

        /// <summary> Realize the auto apply mode now. </summary>
        /// <remarks> </remarks>
        private void RealizeAutoApplyModeNow()
        {
            if (autoApplyTimer != null)
            {
                // A pending timer is stopped so that a direct call is not followed by a duplicate
                // run.
                if (autoApplyTimer.Dispatcher.CheckAccess())
                {
                    autoApplyTimer.IsEnabled = false;
                }
            }

            switch (autoApplyMode)
            {
                case AutoMappingMode.BestFit:
                    SetBestFit();
                    break;
                case AutoMappingMode.MinMax:
                    SetMinMax();
                    break;
            }
        }

        /// <summary>
        /// Updates the spline mapping.
        /// </summary>
        /// <remarks>
        /// </remarks>
        private void UpdateMappingForSplinePoints()
        {
            if (isSplineMode == false)
            {
                return;
            }

            CreateMappingTableForSplinePoints();
            SetModified();
        }

        /// <summary> Sets spline points that are used to create the transformation table. </summary>
        /// <param name="splinePoints"> The current spline points. </param>
        /// <remarks> </remarks>
        private void SetSplinePoints(PointCollection splinePoints)
        {
            if (splinePoints != null)
            {
                // A frozen copy is stored, so later edits to the caller's collection do not affect
                // the mapping.
                this.splinePoints = (PointCollection)splinePoints.GetAsFrozen();
            }
            else
            {
                this.splinePoints = null;
            }
        }

        /// <summary> Creates the histogram for the current reference dimension. </summary>
        /// <param name="referenceDimensions"> The current reference dimension. </param>
        /// <param name="subBounds"> The referenced sub sets. </param>
        /// <param name="document"> Current document.</param>
        /// <returns> The histogram, or null if document or reference dimensions are missing. </returns>
        private ChannelHistogram CreateHistogramForReferenceDimensions(ImageDimension[] referenceDimensions, SubsetBounds subBounds, ImageDocument document)
        {
            ChannelHistogram result = null;
            if (document != null && referenceDimensions != null)
            {
                int expectedImageAccessorsCount = GetExpectedImageAccessorsCount(referenceDimensions, subBounds);
                ImageAccessorCollection splittedAccessors = null;
                bool maybeInconsistent = false;
                // More than 200 planes are subsampled to 200. If fewer than 150 valid planes are
                // found, all planes are used, and only the subsampled result is flagged as
                // possibly inconsistent.
                if (expectedImageAccessorsCount > 200)
                {
                    splittedAccessors = GetImageAccessorsSplit2dSubsample(expectedImageAccessorsCount, 200, referenceDimensions, subBounds, document);
                    if (splittedAccessors.Count < 150)
                    {
                        splittedAccessors = document.CreateAccessor().Split2d(subBounds, referenceDimensions);
                    }
                    else
                    {
                        maybeInconsistent = true;
                    }
                }
                else
                {
                    splittedAccessors = document.CreateAccessor().Split2d(subBounds, referenceDimensions);
                }

                result = new ChannelHistogram();
                double rangeLow = 0;
                double rangeHigh = this.maxRangeHigh;
                result.Update(splittedAccessors, rangeLow, rangeHigh, this.componentLowValue, this.componentHighValue, true, true, true, maybeInconsistent);
            }

            return result;
        }

        /// <summary>
        /// The trimmed range tuple by calculating full range histogram from image accessor histogram.
        /// </summary>
        /// <returns>The calculated histogram's trimmedLowRange and trimmedHighRange.</returns>
        /// <remarks>
        /// This method does not create a new histogram.
        /// To create the histogram use the property FullRangeHistogram.
        /// </remarks>
        private Tuple<double, double> GetRangeForFullHistogram()
        {
            double lowRange = 0;
            double highRange = this.maxRangeHigh;

            // histogram <-> imageAccessor.Histogram needed to get low high. If histogram can't been gotten, we use box settings
            ChannelHistogram copyOfImageAccessorHistogram = Histogram;
            {
                if (copyOfImageAccessorHistogram != null)
                {
                    // The range is normalised from the occupied data of the display histogram.
                    // This divides by zero if the component range is empty.
                    double factor = 1.0 / (this.componentHighValue - this.componentLowValue);
                    lowRange = (copyOfImageAccessorHistogram.MinComponentValueWithNonZeroFrequency - this.componentLowValue) * factor;
                    highRange = (copyOfImageAccessorHistogram.MaxComponentValueWithNonZeroFrequency - this.componentLowValue) * factor;
                }
            }

            return new Tuple<double, double>(lowRange, highRange);
        }

        /// <summary>
        /// Initializes the DataMapping object (if float image data exists).
        /// </summary>
        private void InitializeForFloatImages()
        {
            if (currentImageAccessor != null)
            {
                if (PixelHelper.GetIsInteger(currentImageAccessor.PixelType) == false)
                {
                    // For float data the full-range histogram is built when none exists, or when
                    // it is stale and no fixed min/max applies. Building it also sets the
                    // component range and adopts its factor and offset.
                    if ((fullRangeHistogram == null) || (fullRangeHistogramValid == false && !UseFixFloatImageMinMaxValues))
                    {
                        ChannelHistogram localfullRangeHistogram = FullRangeHistogram;
                        factor = localfullRangeHistogram.Factor;
                        offset = localfullRangeHistogram.Offset;
                    }

                    if (PixelHelper.GetIsInteger(this.pixelType) && Log.IsDebugEnabled())
                    {
                        Log.DebugFormat("InitializeForFloatImages(): Pixel data is float, but integer pixel type is persisted in metadata.");
                    }
                }
            }
        }
        #endregion Private methods
    }
}
