using System.Runtime.InteropServices;
using calnera.ImageAbstraction;

namespace calnera.processing.rgb;

internal class NativeMethods
{
    private const string DLLName = "ProcessingITK";
    /// <summary>
    /// These numbers must match the color mode values the native routine expects.
    /// </summary>
    public const int AIC_COLORMODE_VALUES = 0; // Normal gamma, brightness, contrast
    public const int AIC_COLORMODE_GRADIATIONCURVE = 1; // Use gradiation curve instead of gamma, brightness, contrast

    /// <summary>
    ///     Holds the settings for a single channel of an image.
    /// </summary>
    /// <remarks>
    ///     The values of the attributes corresponds to the values as they are specified in ImageViewer.exe.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct aic_channel_settings_t
    {
        /// <summary>
        ///     The gamma value for pixel mapping - Values: [0.44 ... 7.0]
        /// </summary>
        public float gamma;

        /// <summary>
        ///     The brigthness value for pixel mapping - Values: [-1.0 ... 1.0]
        /// </summary>
        public float brightness;

        /// <summary>
        ///     The contrast value of the channel - Values: [-1.0 ... 1.0]
        /// </summary>
        public float contrast;

        /// <summary>
        /// The input value range the mapping is applied to.
        /// </summary>
        public double rangeMin;
        public double rangeMax;

        /// <summary>
        ///     The color mode which will be used for pixel mapping. Values: [get from <see cref="ColorMode" />]
        /// </summary>
        public ColorMode colorMode; // int

        /// <summary>
        /// The name pointer is passed as a raw byte pointer together with its length.
        /// UseChannelSettings always passes no name.
        /// </summary>
        public int nameLength;
        public unsafe byte* name;
        public int gradientLength;
        public unsafe GradientPoint* gradient;
        public int gammaCurveLength;
        public unsafe aic_gamma_curve_point_t* gammaCurve;
    }

    /// <summary>
    ///     Changes how pixels are mapped
    /// </summary>
    public enum ColorMode
    {
        /// <summary>
        ///     The gamma, brightness and contrast values will be used
        /// </summary>
        Values = AIC_COLORMODE_VALUES,

        /// <summary>
        ///     The gradiation curve points will be used
        /// </summary>
        GradationCurve = AIC_COLORMODE_GRADIATIONCURVE
    }

    /// <summary>
    /// The layout must match the native curve point struct, because arrays of it are passed by
    /// pointer.
    /// </summary>
    public struct aic_gamma_curve_point_t
    {
        public float pos; // [0 ... 1] 
        public float value; // [0 ... 1]
    }

    /// <summary>
    /// Returns the native status code. The source and target buffers must stay pinned and large
    /// enough for count pixels for the whole call.
    /// </summary>
    [DllImport(DLLName, CharSet = CharSet.Unicode)]
    public static extern unsafe int ChannelSettings_Apply(ref aic_channel_settings_t settings, void* source,
        int pixelType, int count, void* target, RgbMode rgbMode, float opacity);

    /// <summary>
    /// Builds the native struct and pins the curve and gradient arrays while func runs. The
    /// pointers inside are valid only during that call and must not be kept afterwards.
    /// </summary>
    public static unsafe int UseChannelSettings(ChannelSettings settings, Func<aic_channel_settings_t, int> func)
    {
        var nativeSettings = new aic_channel_settings_t
        {
            brightness = settings.Brightness,
            colorMode = settings.UseGradationCurve
                ? ColorMode.GradationCurve
                : ColorMode.Values,
            contrast = settings.Contrast,
            gamma = settings.Gamma,
            rangeMin = settings.RangeMin,
            rangeMax = settings.RangeMax,
            nameLength = 0,
            name = null
        };

        // Default handles are not allocated, so the finally block frees only the handles that were
        // actually pinned.
        var curvePointsHandle = new GCHandle();
        var gradientHandle = new GCHandle();

        var curvePoints = settings.GradationCurvePoints;
        var gradient = settings.Gradient?.ControlPoints;

        try
        {
            // When there are no curve points, the curve pointer stays null and its length stays 0.
            if (curvePoints != null)
            {
                // Pinning stops the garbage collector from moving the array while native code
                // reads it through the pointer.
                curvePointsHandle = GCHandle.Alloc(curvePoints, GCHandleType.Pinned);
                nativeSettings.gammaCurve = (aic_gamma_curve_point_t*)curvePointsHandle.AddrOfPinnedObject().ToPointer();
                nativeSettings.gammaCurveLength = curvePoints.Length;
            }

            if (gradient != null)
            {
                gradientHandle = GCHandle.Alloc(gradient, GCHandleType.Pinned);
                nativeSettings.gradient = (GradientPoint*) gradientHandle.AddrOfPinnedObject().ToPointer();
                nativeSettings.gradientLength = gradient.Length;
            }
            
            {
                // The struct is passed by value, so its pointers refer to the arrays pinned above.
                return func(nativeSettings);
            }
        }
        finally
        {
            if (curvePointsHandle.IsAllocated)
                curvePointsHandle.Free();
            if(gradientHandle.IsAllocated)
                gradientHandle.Free();
            // Keeps the arrays reachable until the handles have been freed.
            GC.KeepAlive(curvePoints);
            GC.KeepAlive(gradient);
        }
    }
}
