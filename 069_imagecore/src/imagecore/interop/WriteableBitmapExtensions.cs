/*
 * Applies channel display settings (gamma, brightness, contrast, colour gradient or gradation
 * curve) to raw pixel arrays through native code, producing 32-bit BGRA pixels or a Bitmap. It
 * also builds gradients from palettes or intensity and colour pairs, renders gradients to bitmaps,
 * and manages the process-wide native engine instance. The Bitmap-returning Apply overloads
 * dispatch on the array's element type, convert into an int buffer through the generic Apply, then
 * block-copy into a locked Format32bppArgb bitmap. ImageCore holds one ImageCoreInstance:
 * Initialize creates it once, and Release disposes and clears it so a later Initialize can create
 * a new one. ErrorInfo records a native error's allowed and chosen resolutions and logs them.
 */
using System;
using System.Linq;
using calnera.ImageAbstraction;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace imagecore.interop
{
    public static partial class ChannelSettingsExtensions
    {
        /// <summary>
        /// Uses the gradation curve when UseGradationCurve is set, otherwise gamma, brightness and
        /// contrast; the other set of settings is ignored.
        /// </summary>
        public static unsafe float[] Transform(this ChannelSettings cs, float[] normalizedValues)
        {
                if (!cs.UseGradationCurve)
                {
                    return TransformIntensity(normalizedValues, cs.Gamma, cs.Brightness, cs.Contrast);
                }
                else
                {
                    return TransformCurve(normalizedValues, cs.GradationCurvePoints);
                }
        }

      
        /// <summary>
        /// Returns a new array of the input's length; with a null or empty curve it stays all zeros
        /// and no native call is made.
        /// </summary>
        public static unsafe float[] TransformCurve(float[] normalizedValues, PointF[] curve)
        {
            float[] result = new float[normalizedValues.Length];

            if (curve == null || curve.Length == 0)
                return result;

            // The PointF array is pinned and reinterpreted as the native curve point type, so its
            // memory layout must match that struct.
            fixed (PointF* cp = curve)
            {
                fixed (float* bufferIn = normalizedValues, bufferOut = result)
                {
                    var rc = NativeMethods.Curve_Transform((NativeMethods.aic_gamma_curve_point_t*)cp, curve.Length, bufferIn, normalizedValues.Length, bufferOut);
                    NativeMethods.Check(rc);
                }

            }

            return result;
        }

        /// <summary>
        /// Converts each source element to one 32-bit output pixel in the given RGB order. TSource
        /// decides the pixel type passed to native code, while TTarget only affects the size check.
        /// </summary>
        public static unsafe void Apply<TSource, TTarget>(this ChannelSettings cs, TSource[] srcBuffer, TTarget[] destBuffer, RgbMode rgbMode = RgbMode.BGRA, float opacity = 1f)
        {
            Type type = typeof(TSource);
            PixelType pixelType;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                    pixelType = PixelType.UnsignedInt8;
                    break;
                case TypeCode.UInt16:
                    pixelType = PixelType.UnsignedInt16;
                    break;
                case TypeCode.UInt32:
                    pixelType = PixelType.UnsignedInt32;
                    break;
                case TypeCode.Single:
                    pixelType = PixelType.Float32;
                    break;
                default:
                    throw new ArgumentException("invalid source type", nameof(srcBuffer));
            }

            // Each source element needs 4 bytes of destination: 100 ushort values need 400 bytes,
            // so an int[100] (4 x 100 = 400) passes and a byte[399] fails.
            if (System.Runtime.InteropServices.Marshal.SizeOf(typeof(TTarget)) * destBuffer.Length < srcBuffer.Length * 4) 
                throw new ArgumentException("Buffer is too small", nameof(destBuffer));

            // The fields come from GetChannelSettingFields, so only the active intensity or curve
            // data is included.
            NativeMethods.Check(NativeMethods.UseChannelSettings(cs, cs.GetChannelSettingFields(), (native) =>
            {
                // Both arrays are pinned only inside the callback, while the native struct is
                // available, and are freed in finally even if the native call throws.
                GCHandle handleSrc = GCHandle.Alloc(srcBuffer, GCHandleType.Pinned);
                GCHandle handleDest = GCHandle.Alloc(destBuffer, GCHandleType.Pinned);
                try
                {
                    var srcPointer = handleSrc.AddrOfPinnedObject().ToPointer();
                    var destPointer = handleDest.AddrOfPinnedObject().ToPointer();

                    return NativeMethods.ChannelSettings_Apply(ref native, srcPointer, (int)pixelType, srcBuffer.Length, destPointer, rgbMode, opacity);
                }
                finally
                {
                    handleSrc.Free();
                    handleDest.Free();
                }
            }));
        }

        /// <summary>
        /// Works on caller-owned unmanaged memory with no managed length checks; unlike the generic
        /// overload it passes all channel setting fields and uses full opacity.
        /// </summary>
        public static unsafe void Apply(this ChannelSettings cs, IntPtr srcBuffer, PixelType srcType, int srcLength, IntPtr destBuffer, RgbMode rgbMode)
        {
            NativeMethods.Check(NativeMethods.UseChannelSettings(cs, ChannelSettingFields.All, (native) =>
            {
                NativeMethods.aic_rc_t result = NativeMethods.ChannelSettings_Apply(ref native, (void*)srcBuffer, (int)srcType, srcLength, (void*)destBuffer, rgbMode, 1f);
                return result;
            }));
        }


      

        /// <summary>
        /// Dispatches on the runtime element type to Apply&lt;T&gt;; any element type other than
        /// byte, ushort, uint or float throws ArgumentException.
        /// </summary>
        public static System.Drawing.Bitmap Apply(this ChannelSettings cs, Array srcBuffer, int width, int height, float opacity)
        {
            if (null == srcBuffer)
                throw new ArgumentNullException(nameof(srcBuffer));
            switch (srcBuffer)
            {
                case byte[] byteArray: return cs.Apply(byteArray, width, height, opacity);
                case ushort[] shortArray: return cs.Apply(shortArray, width, height, opacity);
                case uint[] intArray: return cs.Apply(intArray, width, height, opacity);
                case float[] floatArray: return cs.Apply(floatArray, width, height, opacity);
                default: throw new ArgumentException("Unsupported element type in array.", nameof(srcBuffer));
            }
        }

        /// <summary>
        /// srcBuffer may be longer than width times height. The extra elements still pass to the
        /// engine, because the generic Apply uses the full array length, which is why destBuffer is
        /// sized from the source length and only width times height pixels are copied.
        /// </summary>
        public static unsafe System.Drawing.Bitmap Apply<T>(this ChannelSettings cs, T[] srcBuffer, int width, int height, float opacity)
        {
            if (null == srcBuffer)
                throw new ArgumentNullException(nameof(srcBuffer));
            if (width <= 0)
                throw new ArgumentOutOfRangeException(nameof(width), "Value must be greater than 0.");
            if (height <= 0)
                throw new ArgumentOutOfRangeException(nameof(height), "Value must be greater than 0.");
            // Example: width 3 and height 2 require at least 6 source elements.
            if (srcBuffer.Length < (width * height))
                throw new ArgumentOutOfRangeException(nameof(srcBuffer), "Source array is to small.");


            // One int per source element satisfies the 4-bytes-per-element check in the generic
            // Apply.
            int[] destBuffer = new int[srcBuffer.Length];
            cs.Apply(srcBuffer, destBuffer, RgbMode.BGRA, opacity);

            // Create Argb source bitmap:
            const System.Drawing.Imaging.PixelFormat destPixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            Bitmap result = new Bitmap(width, height, destPixelFormat);

            // Copy target bitmap:
            System.Drawing.Imaging.BitmapData bmpData = result.LockBits(new System.Drawing.Rectangle(0, 0, width, height),
                                                              System.Drawing.Imaging.ImageLockMode.WriteOnly,
                                                              result.PixelFormat);
            fixed (int* destPointer = destBuffer)
            {
                // For 32bpp ARGB the row stride is width x 4 bytes, so one contiguous copy fills
                // every row; width 3 and height 2 copy 24 bytes.
                Buffer.MemoryCopy(destPointer, bmpData.Scan0.ToPointer(), width * height * 4, width * height * 4);
            }
            result.UnlockBits(bmpData);
            return result;
        }

        /// <summary>
        /// Always includes gamma, brightness, contrast and colour, plus either the full curve or
        /// the intensity fields, depending on UseGradationCurve.
        /// </summary>
        private static ChannelSettingFields GetChannelSettingFields(this ChannelSettings cs)
        {
            return ChannelSettingFields.Gamma | ChannelSettingFields.Brightness | ChannelSettingFields.Contrast | ChannelSettingFields.Color
                | (cs.UseGradationCurve ? ChannelSettingFields.AllCurve : ChannelSettingFields.Intensities);
        }

        public static void InitFromPalette(this ChannelSettings cs, byte[] red, byte[] green, byte[] blue, float distanceFactor = 0.02f)
        {
            // The three channel arrays give one palette entry per index, so their lengths must
            // match.
            if ((red.Length != green.Length) || (red.Length != blue.Length))
                throw new ArgumentException("all inputs must have identical length");

            NativeMethods.aic_channel_settings_t native;
            unsafe
            {
                fixed (byte* pRed = red, pGreen = green, pBlue = blue)
                {
                    NativeMethods.Check(NativeMethods.Gradient_FromRGB(pRed, pGreen, pBlue, red.Length, distanceFactor, out native));
                }

                // Only the gradient is taken from the native result; the other settings of cs are
                // left as they were.
                cs.Gradient = native.ToChannelSettings().Gradient;
            }
        }

        public static void InitFromGradient(this ChannelSettings cs, double[] intensities, int[] colors)
        {
            // Null, empty or mismatched inputs leave cs unchanged without an error.
            if ((intensities == null) || (colors == null) || (intensities.Length == 0) || (intensities.Length != colors.Length))
                return;

            var gradientPoints = new GradientPoint[intensities.Length];
            if (intensities.Length == 1)
            {
                // A single entry becomes one control point centred at offset 0.5.
                gradientPoints[0] = new GradientPoint(System.Drawing.Color.FromArgb(colors[0]), 0.5f);
            }
            else
            {
                var minIntensity = intensities[0];
                // Offsets are scaled so the first intensity maps to 0 and the last to 1:
                // intensities 10, 20, 30 give offsets 0, 0.5 and 1.
                var normFactor = 1.0 / (intensities[intensities.Length - 1] - minIntensity);
                for (int i = 0; i < intensities.Length; i++)
                {
                    float offset = (float)((intensities[i] - minIntensity) * normFactor);
                    gradientPoints[i] = new GradientPoint(System.Drawing.Color.FromArgb(colors[i]), offset);
                }
            }


            cs.Gradient = new ColorGradient { ControlPoints = gradientPoints };
        }
    }

    public static class ColorGradientExtensions
    {
        /// <summary>
        /// Renders one gradient colour per position into a bitmap of the given size, filled row by
        /// row; positions must hold exactly width x height values.
        /// </summary>
        public static unsafe Bitmap ToBitmap(this ColorGradient gradient, float[] positions, System.Drawing.Size size)
        {
            if (positions == null)
                throw new ArgumentNullException(nameof(positions));
            if (positions.Length == 0)
                throw new ArgumentException("Invalid array length", nameof(positions));
            if (positions.Length != size.Width * size.Height)
                throw new ArgumentException("Invalid array length", nameof(positions));

            var colors = gradient.ToArgb(positions);

            Bitmap result = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            BitmapData data = result.LockBits(new Rectangle(0, 0, size.Width, size.Height), ImageLockMode.WriteOnly, result.PixelFormat);

            // colors[0] is addressed only after the non-empty check, and the int array is copied
            // as one contiguous block into the locked bitmap rows.
            fixed (int* pointer = &colors[0])
            {
                var ptr = data.Scan0;
                Buffer.MemoryCopy(pointer, ptr.ToPointer(), colors.Length * 4, colors.Length * 4);
            }
            result.UnlockBits(data);

            return result;
        }
    }
    /// <summary>
    /// Describes one native error: its code, the resolutions allowed, the chosen resolution and a
    /// details text.
    /// </summary>
    public class ErrorInfo
    {
        public const int FILE_WRITE_ERROR = 1001;
        public const int FILE_READ_ERROR = 1011;

        private int m_errorCode;
        private ErrorSolution m_possibleSolutions;
        private ErrorSolution m_solution;
        private string m_details;

        public ErrorInfo(int errorCode, ErrorSolution possibleSolutions, string details)
        {
            m_errorCode = errorCode;
            m_possibleSolutions = possibleSolutions;
            m_details = details;
        }

        public int ErrorCode => m_errorCode;

        public ErrorSolution PossibleSolutions => m_possibleSolutions;

        public ErrorSolution Solution
        {
            get => m_solution;
            set => m_solution = value;
        }

        public string Details => m_details;

        /// <summary>
        /// Picks the first allowed resolution in the order Recover, then Ignore, otherwise Fail;
        /// Retry is never chosen here. Example: allowed Ignore|Retry gives Ignore.
        /// </summary>
        public void SetDefaultSolution()
        {
            if ((PossibleSolutions & ErrorSolution.Recover) == ErrorSolution.Recover)
            {
                Solution = ErrorSolution.Recover;
                return;
            }
            if ((PossibleSolutions & ErrorSolution.Ignore) == ErrorSolution.Ignore)
            {
                Solution = ErrorSolution.Ignore;
                return;
            }
            Solution = ErrorSolution.Fail;
        }

        /// <summary>
        /// Any value other than the four listed is logged as UNDEFINED.
        /// </summary>
        public void LogError(Microsoft.Extensions.Logging.ILogger logger)
        {
            string sol;
            switch (Solution)
            {
                case ErrorSolution.Recover: sol = "RECOVER"; break;
                case ErrorSolution.Ignore: sol = "IGNORE"; break;
                case ErrorSolution.Fail: sol = "FAIL"; break;
                case ErrorSolution.Retry: sol = "RETRY"; break;
                default: sol = "UNDEFINED"; break;
            }

            logger.LogError("Handled ImageCore error: {code}. Detail: '{detail}' Resolution set to: {solution}", ErrorCode, Details, sol);
        }
    }
    /// <summary>
    /// Provides access to the c interface of imagecore.native
    /// </summary>
    /// <remarks>
    /// Can be used to control the lifetime of the internal instance of imagecore.native
    /// The actual instance is managed internally
    /// </remarks>
    public static class ImageCore
    {
        /// <summary>
        /// The single engine instance for the process; null before Initialize and after Release.
        /// </summary>
        static ImageCoreInstance m_instance;

        /// <summary>
        /// Returns DataCorePtr.Zero when no instance exists, so callers get a zero pointer instead
        /// of a null reference.
        /// </summary>
        public static calnera.browser.DataCorePtr DataCore => m_instance?.DataCore ?? calnera.browser.DataCorePtr.Zero;
        internal static ImageCoreInstance Instance => m_instance;

        public static string GetVersion()
        {
            return NativeMethods.ImageCore_GetVersion();
        }

        public static void Initialize()
        {
            Initialize(null, (IErrorHandler)null);
        }

        public static void Initialize(Microsoft.Extensions.Logging.ILogger logger, bool useDefaultErrorHandler=true)
        {
            // A DefaultErrorHandler is created only when a logger is given and
            // useDefaultErrorHandler is true; otherwise no handler is installed.
            IErrorHandler errorHandler = logger != null && useDefaultErrorHandler ? new errorhandler.DefaultErrorHandler(logger) : null;
            Initialize(logger, errorHandler);
        }

        public static void Initialize(Microsoft.Extensions.Logging.ILogger logger, IErrorHandler errorHandler)
        {
            // Later calls keep the existing instance, so a second logger or handler is ignored
            // until Release.
            if (m_instance == null)
            {
                m_instance = new ImageCoreInstance(logger, errorHandler);
            }
        }

        public static void Release()
        {
            m_instance?.Dispose();
            // Clearing the field lets a following Initialize create a fresh instance.
            m_instance = null;
        }
    }

    /// <summary>
    /// Owns one native engine handle plus the logger and error-handler callbacks registered on it.
    /// </summary>
    class ImageCoreInstance : IDisposable
    {
        private Microsoft.Extensions.Logging.ILogger m_logger;
        private calnera.browser.DataCorePtr m_dataCore;
        /// <summary>
        /// Held in a field so the delegate outlives its native registration; a local variable could
        /// be collected while native code still calls it.
        /// </summary>
        NativeMethods.aic_logger_t m_loggerFunc;

        private IErrorHandler m_errorHandler;
        /// <summary>
        /// Stored for the same reason as m_loggerFunc: the native side keeps only a function
        /// pointer to this delegate.
        /// </summary>
        private NativeMethods.aic_error_handler_t m_errorHandlerFunc;

        public ImageCoreInstance(Microsoft.Extensions.Logging.ILogger logger = null, IErrorHandler errorHandler = null)
        {
            // The engine is created first, because the logger and error handler are registered on
            // its handle.
            var ptr  = NativeMethods.ImageCore_Create(null);
            m_dataCore = new calnera.browser.DataCorePtr(ptr);
            SetLogger(logger);
            SetErrorHandler(errorHandler);
        }

      

        public calnera.browser.DataCorePtr DataCore => m_dataCore;

        public Microsoft.Extensions.Logging.ILogger Logger => m_logger;

        #region IDisposable

        public void Dispose()
        {
            // A second Dispose finds the handle already zero and does nothing.
            if (m_dataCore != calnera.browser.DataCorePtr.Zero)
            {
                SetLogger(null); //Prevent log after release
                SetErrorHandler(null);
                NativeMethods.ImageCore_Release(m_dataCore.Handle);
                m_dataCore = calnera.browser.DataCorePtr.Zero;
            }
        }

        #endregion

        private void SetLogger(Microsoft.Extensions.Logging.ILogger logger)
        {
            if (logger == null)
            {
                m_loggerFunc = null; //Keep reference alive until removed from native environment
                NativeMethods.ImageCore_SetLogger(m_dataCore.Handle, null);
                return;
            }


            m_logger = logger;
            // LogError is the managed callback; native messages are routed through it by level.
            m_loggerFunc = LogError;
            NativeMethods.ImageCore_SetLogger(m_dataCore.Handle, m_loggerFunc);
        }

        private void SetErrorHandler(IErrorHandler errorHandler)
        {
            if (errorHandler == null)
            {
                NativeMethods.ImageCore_SetErrorHandler(m_dataCore.Handle, null);
                m_errorHandler = null;
                m_errorHandlerFunc = null;
                return;
            }
            m_errorHandler = errorHandler;
            // The IErrorHandler is wrapped into a native callback, and the registration's return
            // code goes to NativeMethods.Check.
            m_errorHandlerFunc = errorhandler.NativeErrorHandling.AsNative(errorHandler);
            NativeMethods.Check(NativeMethods.ImageCore_SetErrorHandler(m_dataCore.Handle, m_errorHandlerFunc));
        }

        /// <summary>
        /// Levels other than the five listed produce no log entry, as does a call when no logger
        /// was set.
        /// </summary>
        private void LogError(NativeMethods.aic_log_level level, string message)
        {
            if (m_logger == null) return;

            switch (level)
            {
                case NativeMethods.aic_log_level.debug: m_logger.LogDebug(message, Array.Empty<object>()); break;
                case NativeMethods.aic_log_level.info: m_logger.LogInformation(message, Array.Empty<object>()); break;
                case NativeMethods.aic_log_level.warn: m_logger.LogWarning(message, Array.Empty<object>()); break;
                case NativeMethods.aic_log_level.error: m_logger.LogError(message, Array.Empty<object>()); break;
                case NativeMethods.aic_log_level.fatal: m_logger.LogCritical(message, Array.Empty<object>()); break;
            }
        }
    }
}
