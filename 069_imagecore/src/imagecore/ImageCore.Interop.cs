/*
 * Binds the functions exported by the native ImageCoreC library and declares the blittable
 * structs, enums and constants whose layout and numbering must match that library. Most entry
 * points return an aic_rc_t, and Check turns any failure into a .NET exception that carries the
 * text from ImageCore_GetLastError. ImageCore_Create yields a core handle. Image stacks are opened
 * or created from it, and scope handles come from a stack; pixel reads and writes, channel
 * settings, metadata and snapshot queries then run against those handles. UseChannelSettings and
 * UseScope pin managed arrays and strings only while a callback runs, so that native structs can
 * point at them. ToChannelSettings and ToRestorePoint copy native data back into managed objects,
 * and strings cross either as LPUTF8Str marshalling or as a UTF-8 pointer plus byte count.
 */
using calnera.ImageAbstraction;
using imagecore.interop;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using ErrorSolution = imagecore.interop.ErrorSolution;

namespace imagecore
{
    /// <summary>
    /// Groups the native bindings with the structs, enums, constants and conversion helpers they
    /// need. The class itself keeps no static or instance state, so its members can be called in
    /// any order as long as the handles passed in are valid.
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// Result code returned by most native calls, marshalled as a plain int, so these numbers
        /// must equal the native ones. Check maps each nonzero value listed here to its own
        /// exception type.
        /// </summary>
        public enum aic_rc_t
        {
            Success = 0,
            Error = 1,
            OutOfBounds = 2,
            NotSupported = 3,
            InvalidArgument = 4,
            ForbiddenModification = 5
        }

        /// <summary>
        /// Single-bit flags for the channel-setting parts, so they can be ORed together;
        /// AIC_CSFIELD_ALL is 1+2+4+8+16+32 = 63, every bit at once.
        /// </summary>
        public const int AIC_CSFIELD_MODIFIER = 1;
        public const int AIC_CSFIELD_COLORMODE = 2;
        public const int AIC_CSFIELD_RANGE = 4;
        public const int AIC_CSFIELD_NAME = 8;
        public const int AIC_CSFIELD_GRADIENT = 16;
        public const int AIC_CSFIELD_INTENSITY_CURVE = 32;
        public const int AIC_CSFIELD_ALL = 63;

        /// <summary>
        /// Shared by every DllImport in this class; the runtime probes the platform-specific file
        /// name built from it, such as ImageCoreC.dll on Windows or libImageCoreC.so on Linux.
        /// </summary>
        private const string DLL_NAME = "ImageCoreC";

        /// <summary>
        /// Option bits for rendering calls. INTER_NEAREST is 0 like DEFAULT, so a value with no
        /// interpolation bit set means nearest neighbour. 0x0400 sits far above the interpolation
        /// bits, so it can be ORed with any one of them.
        /// </summary>
        public const int AIC_OPTION_DEFAULT = 0x00;
        public const int AIC_OPTION_INTER_NEAREST = 0x00;
        public const int AIC_OPTION_INTER_LINEAR = 0x01;
        public const int AIC_OPTION_INTER_CUBIC = 0x02;
        public const int AIC_OPTION_INTER_LANCZOS = 0x04;
        public const int AIC_OPTION_ALPHA_MAX_INTENSITY = 0x0400;

        /// <summary>
        /// Powers of two, so several settings can be named in one combined mask.
        /// </summary>
        public const int AIC_SETTINGS_MaximumPrefetchSize = 1;
        public const int AIC_SETTINGS_MaximumCacheSize = 2;
        public const int AIC_SETTINGS_UndoSteps = 4;
        public const int AIC_SETTINGS_CompressionThreadCount = 8;
        public const int AIC_SETTINGS_RgbMergeMode = 16;
        public const int AIC_SETTINGS_CachingEnabled = 32;
        public const int AIC_SETTINGS_PrefetchingEnabled = 64;

        /// <summary>
        /// Numeric codec ids; AIC_CODEC_OTHER is -1, outside the nonnegative range used by the
        /// named codecs.
        /// </summary>
        public const int AIC_CODEC_NONE = 0x00;
        public const int AIC_CODEC_GZIP = 0x01;
        public const int AIC_CODEC_JPEG = 0x02;
        public const int AIC_CODEC_RLE = 0x03;
        public const int AIC_CODEC_ZSTD = 0x04;
        public const int AIC_CODEC_OTHER = -1;

        /// <summary>
        /// Codec names as media-type-like strings; nothing in this class converts between these and
        /// the AIC_CODEC_ numbers.
        /// </summary>
        public const string COMPRESSION_RLE = "compression/coreRLE";
        public const string COMPRESSION_GZIP = "compression/gzip";
        public const string COMPRESSION_JPEG = "compression/jpeg";
        public const string COMPRESSION_ZSTD = "compression/zstd";
        public const string COMPRESSION_NONE = "";

        public const int AIC_STACK_TIME_CREATED = 1;
        public const int AIC_STACK_TIME_MODIFIED = 2;

        /// <summary>
        /// RGB merge modes passed as plain ints; the settings struct carries its merge mode through
        /// the RgbMergeMode type instead.
        /// </summary>
        public const int AIC_RGBMERGE_MAX = 0;
        public const int AIC_RGBMERGE_ADD = 1;

        public const int AIC_COLORMODE_VALUES = 0;
        public const int AIC_COLORMODE_GRADIATIONCURVE = 1;

        /// <summary>
        /// Audit trail entries are reached either by position through Audittrail_GetAt or by the
        /// 64-bit id that Audittrail_Add hands back. User, time and value text go to native code as
        /// UTF-8.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Audittrail_Count(IntPtr hStack, out int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Audittrail_Add(IntPtr hStack, [MarshalAs(UnmanagedType.LPUTF8Str)] string user, [MarshalAs(UnmanagedType.LPUTF8Str)] string time, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, out long id);

        /// <summary>
        /// The value comes back as a raw UTF-8 pointer plus a byte count, to be decoded with
        /// StrFromBytes or Encoding.UTF8.GetString using exactly valueSize bytes.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Audittrail_GetAt(IntPtr hStack, int index, out long id, out byte* value, out int valueSize);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Audittrail_GetById(IntPtr hStack, long id, out byte* value, out int valueSize);

        /// <summary>
        /// The caller supplies the ids buffer; the call receives only count and no other capacity,
        /// so the buffer must hold at least count longs.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Audittrail_GetIds(IntPtr hStack, long* ids, int count);

        /// <summary>
        /// UnmanagedType.Bool marshals the result as a 4-byte Win32 BOOL, not a single byte.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Audittrail_Remove(IntPtr hStack, long id, [MarshalAs(UnmanagedType.Bool)] out bool result);

        /// <summary>
        /// fields limits which parts are read. The pointer members of the returned struct refer to
        /// native memory, so convert them with ToChannelSettings to get managed copies.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetChannelSettings(IntPtr hScope, int channel, ChannelSettingFields fields, out aic_channel_settings_t settings);

        /// <summary>
        /// The struct passes by reference; build it inside UseChannelSettings so that its name,
        /// gradient and curve pointers stay pinned for the whole call.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetChannelSettings(IntPtr hScope, int channel, ChannelSettingFields fields, ref aic_channel_settings_t settings);

        /// <summary>
        /// Source and target are separate scope handles, so settings can be copied across scopes as
        /// well as between channels of one scope.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_CopyChannelSettings(IntPtr hScope, int sourceChannel, IntPtr targetScope, int targetChannel);

        /// <summary>
        /// Processes count pixels of the given pixel type from source into target under the passed
        /// settings, RGB mode and opacity. Both buffers are raw pointers that the caller must keep
        /// valid and large enough.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t ChannelSettings_Apply(ref aic_channel_settings_t settings, void* source, int pixelType, int count, void* target, RgbMode rgbMode, float opacity);

        /// <summary>
        /// Evaluates the gradient at positionLength positions. The result buffer gets no length of
        /// its own, so the caller must size it for positionLength aic_rgba_t entries.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Gradient_Apply(GradientPoint* gradient, int gradientLength, float* position, int positionLength, aic_rgba_t* result);

        /// <summary>
        /// Same pattern as Gradient_Apply, but it maps each position through curve points and
        /// writes one float per position into result.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Curve_Transform(aic_gamma_curve_point_t* curve, int curveLength, float* position, int positionLength, float* result);

        /// <summary>
        /// Maps each position through gamma, brightness and contrast instead of through curve
        /// points; result again needs positionLength floats.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Intensity_Transform(float* position, int positionLength, float gamma, float brightness, float contrast, float* result);

        /// <summary>
        /// The three colour arrays share one length argument, so each must hold at least length
        /// bytes. The returned settings point at native memory and are read through
        /// ToChannelSettings.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Gradient_FromRGB(byte* red, byte* green, byte* blue, int length, float distanceFactor, out aic_channel_settings_t settings);

        /// <summary>
        /// Pack = 4 caps alignment at 4 bytes, so the doubles are not padded to 8. gamma,
        /// brightness and contrast sit at offsets 0, 4 and 8, rangeMin at 12, rangeMax at 20,
        /// useGradationCurve at 28 and nameLength at 32, with the pointers following at 4-byte
        /// alignment. Any mismatch with native packing shifts every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct aic_channel_settings_t
        {
            public float gamma;
            public float brightness;
            public float contrast;
            public double rangeMin;
            public double rangeMax;

            /// <summary>
            /// Stored as int; ToChannelSettings treats only the exact value 1 as true, and
            /// UseChannelSettings writes 1 or 0.
            /// </summary>
            public int useGradationCurve;

            /// <summary>
            /// The name is UTF-8 with an explicit byte count. UseChannelSettings passes a
            /// zero-terminated buffer but counts its length without the terminator.
            /// </summary>
            public int nameLength;
            public byte* name;

            /// <summary>
            /// A null pointer means no gradient was supplied, which ToChannelSettings keeps
            /// distinct from a non-null pointer with length 0.
            /// </summary>
            public int gradientLength;
            public GradientPoint* gradient;


            /// <summary>
            /// Each point is two floats, the same 8-byte layout as System.Drawing.PointF.
            /// </summary>
            public int gammaCurveLength;
            public aic_gamma_curve_point_t* gammaCurve;

            /// <summary>
            /// Copies a native settings struct into a new managed ChannelSettings. Scalars are
            /// assigned directly and the range goes through SetRange. Each pointer member is copied
            /// into a fresh string or array, so the result does not depend on native memory
            /// afterwards. A null pointer leaves that property as ChannelSettings initializes it; a
            /// non-null pointer with length 0 yields an empty string or a zero-length array.
            /// </summary>
            public ChannelSettings ToChannelSettings()
            {
                ChannelSettings result = new ChannelSettings()
                {
                    Brightness = brightness,
                    UseGradationCurve = useGradationCurve == 1,
                    Contrast = contrast,
                    Gamma = gamma
                };
                // Both bounds go in through one SetRange call rather than through separate
                // property setters.
                result.SetRange(rangeMin, rangeMax);

                // Three cases: a null pointer leaves Name untouched, a length of 0 gives an empty
                // string, and otherwise exactly nameLength bytes are decoded, so nameLength 3 over
                // the bytes of "abc" plus a terminator gives "abc".
                if(name != null)
                {
                    if(nameLength == 0)
                        result.Name = System.String.Empty;
                    else
                        result.Name = Encoding.UTF8.GetString(name, nameLength);
                }

                if (gradient != null)
                {
                    result.Gradient = new ColorGradient();
                    // The array is created even for length 0, so a non-null pointer with no points
                    // still yields a gradient with an empty ControlPoints array.
                    var gradientArray = new GradientPoint[gradientLength];
                    // Taking &gradientArray[0] on an empty array would throw
                    // IndexOutOfRangeException, so the copy runs only when there is at least one
                    // point.
                    if (gradientLength > 0)
                    { 
                        fixed (GradientPoint* pGradientArray = &gradientArray[0])
                        {
                            // Copies gradientLength × sizeof(GradientPoint) bytes unchanged, which
                            // is correct only while the managed GradientPoint layout equals the
                            // native element layout. Source and destination sizes match because
                            // both hold gradientLength elements.
                            long size = sizeof(GradientPoint) * gradientLength;
                            System.Buffer.MemoryCopy(gradient, pGradientArray, size, size);
                        }
                    }
  
                    result.Gradient.ControlPoints = gradientArray;
                }

                if (gammaCurve != null)
                {
                    // The target type is PointF while the source is aic_gamma_curve_point_t; a
                    // byte copy works because both are two consecutive floats. For example, 5
                    // points copy 5 × 8 = 40 bytes.
                    var gammaCurvePoints = new System.Drawing.PointF[gammaCurveLength];
                    if(gammaCurveLength > 0)
                    {
                        fixed (System.Drawing.PointF* gammaCurvePointsFixed = &gammaCurvePoints[0])
                        {
                            // The size is computed from the native point type, which has the same
                            // 8-byte size as PointF, so destination capacity and copy length
                            // agree.
                            long size = sizeof(aic_gamma_curve_point_t) * gammaCurveLength;
                            System.Buffer.MemoryCopy(gammaCurve, gammaCurvePointsFixed, size, size);
                        }
                    }
                    result.GradationCurvePoints = gammaCurvePoints;
                }

                return result;
            }
        }

        /// <summary>
        /// Builds the native struct from managed settings and pins only the curve, gradient and
        /// name that are non-null and selected in fields. It runs func, then unpins in finally even
        /// if func throws. The pointers are valid only during func, so func must not keep the
        /// struct or use it after returning. func's result is returned unchanged and not passed to
        /// Check.
        /// </summary>
        public static unsafe aic_rc_t UseChannelSettings(ChannelSettings settings, ChannelSettingFields fields, System.Func<aic_channel_settings_t, aic_rc_t> func)
        {
            // Pointer members not set below stay null with length 0, which is how a part that is
            // left out of fields, or is null, reaches native code.
            var native = new aic_channel_settings_t()
            {
                brightness = settings.Brightness,
                useGradationCurve = settings.UseGradationCurve ? 1 : 0,
                contrast = settings.Contrast,
                gamma = settings.Gamma,
                rangeMin = settings.RangeMin,
                rangeMax = settings.RangeMax,
                nameLength = 0,
                name = null
            };

            // A default GCHandle is unallocated, so the finally block can tell which of the three
            // were actually pinned.
            GCHandle gradationCurvePointsGCHandle = new GCHandle();
            GCHandle gradientGCHandle = new GCHandle();
            GCHandle nameGCHandle = new GCHandle();

            PointF[]? gradationCurvePoints = settings.GradationCurvePoints;
            GradientPoint[]? gradientPoints = settings.Gradient?.ControlPoints;
            byte[] name = null;

            try
            {
                // Both conditions must hold. If fields has Gradient but not GradationCurve, for
                // example, only the gradient is pinned and the curve pointer stays null even when
                // the settings hold curve points.
                if (gradationCurvePoints != null && fields.HasFlag(ChannelSettingFields.GradationCurve))
                {
                    gradationCurvePointsGCHandle = GCHandle.Alloc(gradationCurvePoints, GCHandleType.Pinned);
                    // The pinned PointF[] is reinterpreted as aic_gamma_curve_point_t*, which
                    // relies on both being two floats per point.
                    native.gammaCurve = (aic_gamma_curve_point_t*)gradationCurvePointsGCHandle.AddrOfPinnedObject().ToPointer();
                    native.gammaCurveLength = gradationCurvePoints.Length;
                }

                if (gradientPoints != null && fields.HasFlag(ChannelSettingFields.Gradient))
                {
                    gradientGCHandle = GCHandle.Alloc(gradientPoints, GCHandleType.Pinned);
                    native.gradient = (GradientPoint*)gradientGCHandle.AddrOfPinnedObject().ToPointer();
                    native.gradientLength = gradientPoints.Length;
                }

                if(settings.Name != null && fields.HasFlag(ChannelSettingFields.Name))
                {
                    // GetBytesZero appends a zero byte. "Ch1" becomes 4 bytes, so nameLength is 3;
                    // "ä" is 2 UTF-8 bytes, giving a 3-byte buffer and nameLength 2.
                    name = GetBytesZero(settings.Name);
                    nameGCHandle = GCHandle.Alloc(name, GCHandleType.Pinned);
                    native.name = (byte*)nameGCHandle.AddrOfPinnedObject().ToPointer();
                    native.nameLength = name.Length - 1;
                }

                // The struct is passed by value, but the copy holds the same pointers into the
                // pinned arrays, so func sees the pinned data.
                var rc = func(native);
                return rc;
            }
            finally
            {
                // IsAllocated guards each Free, since calling Free on an unallocated handle throws
                // InvalidOperationException; each handle is freed at most once.
                if (gradationCurvePointsGCHandle.IsAllocated)
                    gradationCurvePointsGCHandle.Free();
                if (gradientGCHandle.IsAllocated)
                    gradientGCHandle.Free();
                if (nameGCHandle.IsAllocated)
                    nameGCHandle.Free();
                // Keeps the three arrays reachable until the end of the method, after all native
                // use through func is finished.
                GC.KeepAlive(gradationCurvePoints);
                GC.KeepAlive(gradientPoints);
                GC.KeepAlive(name);
            }
        }

        /// <summary>
        /// Without a StructLayout attribute a C# struct is still sequential: 4 bytes in memory
        /// order blue, green, red, alpha. Opaque pure red therefore reads as the bytes 0, 0, 255,
        /// 255.
        /// </summary>
        public struct aic_rgba_t
        {
            public byte blue;
            public byte green;
            public byte red;
            public byte alpha;
        }

        /// <summary>
        /// Two floats, 8 bytes, the same layout as PointF, which the channel settings code relies
        /// on when it reinterprets one as the other.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct aic_gamma_curve_point_t
        {
            public float pos;
            public float value;
        }
        /// <summary>
        /// Returns no result code. The text arrives as a UTF-8 pointer plus byte count, chosen by
        /// the kind of version information requested.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe void ImageCore_GetVersion(VersionInfoType info, out byte* version, out int size);
        /// <summary>
        /// Selects which version text ImageCore_GetVersion returns.
        /// </summary>
        public enum VersionInfoType
        {
            ShortVersion = 1,
            LongVersion = 2,
            BuildId = 4
        }

        /// <summary>
        /// Returns the last native error text as a UTF-8 pointer plus byte count; Check reads it
        /// through the managed wrapper below.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe void ImageCore_GetLastError(out byte* error, out int size);

        // use below functions to handle string/byte conversion
        public static unsafe string ImageCore_GetVersion()
        {
            // The native function has no result code, so Success is passed to StrFromBytes and the
            // returned bytes are always decoded.
            NativeMethods.ImageCore_GetVersion(NativeMethods.VersionInfoType.LongVersion, out byte* version, out int size);
            return NativeMethods.StrFromBytes(NativeMethods.aic_rc_t.Success, version, size);
        }
        public static unsafe string ImageCore_GetBuildId()
        {
            // Same as the version wrapper, but it requests the build id kind.
            NativeMethods.ImageCore_GetVersion(NativeMethods.VersionInfoType.BuildId, out byte* version, out int size);
            return NativeMethods.StrFromBytes(NativeMethods.aic_rc_t.Success, version, size);
        }
        public static unsafe string ImageCore_GetLastError()
        {
            // Check calls this wrapper to build the text of every exception it throws.
            NativeMethods.ImageCore_GetLastError(out byte* error, out int size);
            return NativeMethods.StrFromBytes(NativeMethods.aic_rc_t.Success, error, size);
        }
        /// <summary>
        /// Decodes exactly size bytes as UTF-8. Any rc other than Success gives null without
        /// reading the pointer, and a size of 0 gives an empty string.
        /// </summary>
        public static unsafe string StrFromBytes(aic_rc_t rc, byte* bytes, int size)
        {
            string str = null;
            if (rc == NativeMethods.aic_rc_t.Success)
                str = Encoding.UTF8.GetString(bytes, size);

            return str;
        }


        /// <summary>
        /// Returns 100-ns ticks counted from 1970-01-01 UTC, not DateTime.Ticks, which count from
        /// year 1. For example, 1970-01-01 00:00:01 UTC gives 10,000,000, and earlier dates give
        /// negative values. Non-UTC kinds are converted first; ToUniversalTime treats Unspecified
        /// as local time.
        /// </summary>
        public static long DateTimeToTicks(DateTime dateTime)
        {
            if (dateTime.Kind != DateTimeKind.Utc)
                dateTime = dateTime.ToUniversalTime();

            return (dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
        }

        /// <summary>
        /// Inverse of DateTimeToTicks and always yields a UTC DateTime: 10,000,000 gives 1970-01-01
        /// 00:00:01 UTC, and a UTC value survives a round trip unchanged.
        /// </summary>
        public static DateTime DateTimeFromTicks(long ticks)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan(ticks);
        }

        /// <summary>
        /// Produces UTF-8 bytes with one trailing zero, so native code can read the buffer as a C
        /// string. "abc" becomes 61 62 63 00, and null becomes a single zero byte, an empty C
        /// string.
        /// </summary>
        internal static byte[] GetBytesZero(string text)
        {
            if (text == null)
                return new byte[1];
            var encoding = Encoding.UTF8;
            var result = new byte[encoding.GetByteCount(text) + 1];
            // GetBytes fills only the first GetByteCount bytes; the last element stays zero from
            // allocation and forms the terminator.
            encoding.GetBytes(text, 0, text.Length, result, 0);
            return result;
        }

        /// <summary>
        /// Returns the core handle directly rather than a result code, and ImageCore_Release frees
        /// it. The key is marshalled as an ANSI LPStr, unlike the UTF-8 strings elsewhere.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern IntPtr ImageCore_Create([MarshalAs(UnmanagedType.LPStr)] string apiKey);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern void ImageCore_Release(IntPtr hImageCore);

        /// <summary>
        /// Get fills the whole struct, while Set applies only the members whose bits are set in
        /// fields.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_GetSettings(IntPtr hImageCore, out aic_settings_t settings);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_SetSettings(IntPtr hImageCore, aic_settings_fields fields, ref aic_settings_t settings);

        /// <summary>
        /// Sequential by default, so the member order and sizes, including the one-byte
        /// CachingEnabled, must match the native struct.
        /// </summary>
        public struct aic_settings_t
        {
            public long MaximumCacheSize;
            public int UndoSteps;
            public int CompressionThreadCount;
            public RgbMergeMode RgbMergeMode;
            public byte CachingEnabled;
        }

        /// <summary>
        /// Single-bit flags for the fields mask of ImageCore_SetSettings.
        /// </summary>
        public enum aic_settings_fields
        {
            MaximumCacheSize = 1,
            UndoSteps = 2,
            CompressionThreadCount = 4,
            RgbMergeMode = 8,
            CachingEnabled = 16
        }

        /// <summary>
        /// The delegate is marshalled to a function pointer that the marshaller does not keep
        /// alive. The caller must hold a reference to it for as long as native code may call it.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_SetLogger(IntPtr hImageCore, aic_logger_t logger);

        /// <summary>
        /// Levels numbered 1 to 5 in rising severity, as received by the logger callback.
        /// </summary>
        public enum aic_log_level
        {
            debug = 1,
            info = 2,
            warn = 3,
            error = 4,
            fatal = 5
        }
        public delegate void aic_logger_t(aic_log_level level, [MarshalAs(UnmanagedType.LPUTF8Str)] string message);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_SetErrorHandler(IntPtr hImageCore, aic_error_handler_t errorHandler);
        /// <summary>
        /// Receives a native error code, the allowed solutions and UTF-8 details, and returns the
        /// chosen ErrorSolution. The same rule about keeping the delegate reachable applies here.
        /// </summary>
        public delegate ErrorSolution aic_error_handler_t(int errorCode, ErrorSolution possibleSolutions, [MarshalAs(UnmanagedType.LPUTF8Str)] string details);

        /// <summary>
        /// readOnly marshals as a 4-byte BOOL, and the error handler is passed for this open call
        /// only. The stack handle returned through imageStack is later passed to
        /// ImageCore_CloseImageStack.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_OpenImageStack(
            IntPtr hImageCore,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string filename,
            [MarshalAs(UnmanagedType.Bool)] bool readOnly,
            aic_error_handler_t fp,
            out IntPtr imageStack);

        /// <summary>
        /// This overload takes the scope structure as a raw pointer, so IntPtr.Zero can be passed
        /// instead of a struct.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_CreateImageStack(
            IntPtr hImageCore,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string filename,
            ref aic_stack_params_t stackParams,
            IntPtr scopeStructure,
            out IntPtr imageStack);

        /// <summary>
        /// This overload passes the scope struct by reference; fill it through UseScope so its id
        /// and name pointers stay pinned during the call.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_CreateImageStack(
            IntPtr hImageCore,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string filename,
            ref aic_stack_params_t stackParams,
            ref aic_scope_structure_t scopeStructure,
            out IntPtr imageStack);

        /// <summary>
        /// Keeps the scope struct inside one heap object so that Native can return a ref to it.
        /// UseScope and its callback then read and write the same instance instead of copies. The
        /// constructor fills the size, position and pixel data, while id and name stay null for
        /// UseScope to set.
        /// </summary>
        public class NativeScopeRef
        {
            public NativeScopeRef(calnera.ImageAbstraction.ScopeDescription scope)
            {
                // The pixel size passes through MakeValid before its X, Y and Z are copied.
                var pixelSize = scope.PixelSize.MakeValid();
                m_native.pixelSizeX = pixelSize.X;
                m_native.pixelSizeY = pixelSize.Y;
                m_native.pixelSizeZ = pixelSize.Z;
                // The enum is cast to int, so the PixelType numbering must equal the native pixel
                // type codes.
                m_native.pixelType = (int)scope.PixelType;
                // Channels go to sizeC, Frames to sizeT and Planes to sizeZ. The Bounds width and
                // height become sizeX and sizeY, and the Bounds X and Y become x and y.
                m_native.sizeC = scope.Channels;
                m_native.sizeT = scope.Frames;
                m_native.sizeX = scope.Bounds.Width;
                m_native.sizeY = scope.Bounds.Height;
                m_native.sizeZ = scope.Planes;
                m_native.x = scope.Bounds.X;
                m_native.y = scope.Bounds.Y;
            }

            /// <summary>
            /// Returning by ref lets callers write fields in place, as in scopeRef.Native.id = p,
            /// and pass ref scopeRef.Native straight to ImageCore_CreateImageStack or
            /// ImageStack_AddScope.
            /// </summary>
            public ref aic_scope_structure_t Native => ref m_native;

            private aic_scope_structure_t m_native;
        }

        /// <summary>
        /// Runs func with the native form of the scope description; its id and name are pinned
        /// UTF-8 strings for the length of the call.
        /// </summary>
        public static unsafe aic_rc_t UseScope(calnera.ImageAbstraction.ScopeDescription scope, System.Func<NativeScopeRef, aic_rc_t> func)
        {
            var scopeRef = new NativeScopeRef(scope);
            // A null Id or Name yields a null array, and fixed over a null array gives a null
            // pointer, so native code sees null rather than an empty string.
            byte[] id = scope.Id != null ? GetBytesZero(scope.Id) : null;
            byte[] name = scope.Name != null ? GetBytesZero(scope.Name) : null;
            // fixed pins both arrays only until the block exits, so the pointers stored in the
            // struct must not be used after func returns.
            fixed (byte* pId = id, pName = name)
            {
                scopeRef.Native.id = pId;
                scopeRef.Native.name = pName;
                return func(scopeRef);
            }
        }

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_CloseImageStack(IntPtr hImageCore, IntPtr hImageStack);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_SaveImageStack(IntPtr hImageCore, IntPtr hImageStack);

        /// <summary>
        /// Reports two byte sizes for the stack file, one for a full defragmentation and one for a
        /// fast one.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static unsafe extern aic_rc_t ImageCore_GetDefragInfo(IntPtr hImageCore, IntPtr hImageStack, out long fullDefragSize, out long fastDefragSize);

        /// <summary>
        /// Both callbacks must stay reachable for the whole ImageCore_DefragFile call. The cancel
        /// delegate's bool return marshals as a 4-byte BOOL by default.
        /// </summary>
        public delegate void aic_progress_handler_t(long totalSteps, Int64 stepsDone);
        public delegate bool aic_cancel_source_t();

        /// <summary>
        /// fillSmallGaps is passed as a plain Int32 flag rather than a marshalled bool.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static unsafe extern aic_rc_t ImageCore_DefragFile(IntPtr hImageCore, IntPtr hImageStack, Int32 fillSmallGaps, aic_progress_handler_t progress, aic_cancel_source_t cancellation);

        /// <summary>
        /// Fills num bytes starting at ptr with value through native code; the caller must own at
        /// least num bytes there.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageCore_MemSet(IntPtr ptr, byte value, Int64 num);

        /// <summary>
        /// Scopes can be looked up by index, by numeric id or by string id; each lookup returns a
        /// scope handle through hScope.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetScopeCount(IntPtr hImageStack, out int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetScopeAt(IntPtr hImageStack, int index, out IntPtr hScope);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetScopeForNumericId(IntPtr hImageStack, long id, out IntPtr hScope);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetScopeForId(IntPtr hImageStack, [MarshalAs(UnmanagedType.LPUTF8Str)] string scopeId, out IntPtr hScope);

        /// <summary>
        /// The file name comes back as a UTF-8 pointer plus byte count, to be decoded like other
        /// native strings.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t ImageStack_GetFilename(IntPtr hImageStack, out byte* filename, out int size);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_NeedsSaving(IntPtr hImageStack, [MarshalAs(UnmanagedType.Bool)] out bool needsSaving);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetDefaultScope(IntPtr hImageStack, out IntPtr hScope);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_SetDefaultScope(IntPtr hImageStack, IntPtr hScope);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_RemoveScope(IntPtr hImageStack, IntPtr hScope);

        /// <summary>
        /// Revisions are unsigned ints. CreateNewRevision returns the new number, and Undo and Redo
        /// each take a revision number as their argument.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_CreateNewRevision(IntPtr hImageStack, out uint revision);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetCurrentRevision(IntPtr hImageStack, out uint revision);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_Undo(IntPtr hImageStack, uint revision);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_Redo(IntPtr hImageStack, uint revision);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_IsDeletedOnClose(IntPtr hImageStack, [MarshalAs(UnmanagedType.Bool)] out bool isDeleteOnClose);

        /// <summary>
        /// Restore points are addressed by the same long id that aic_snapshot_t.Id carries.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_RemoveRestorePoint(IntPtr hImageStack, long id);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_RevertToRestorePoint(IntPtr hImageStack, long id);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetWriteMode(IntPtr hImageStack, out int writeMode);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_SetWriteMode(IntPtr hImageStack, int writeMode);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetSisVersion(IntPtr hImageStack, out int sisVersion);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetCompressionCodec(IntPtr hImageStack, out int compression);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetUnusedFileSpaceRatio(IntPtr hImageStack, out double ratio);

        /// <summary>
        /// type is a plain int; the result is written into an aic_time_t, which ToDateTimeUtc
        /// converts.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetTime(IntPtr hImageStack, int type, out aic_time_t time);

        /// <summary>
        /// Six int fields read as a UTC time. month and day must be 1-based and every field in
        /// range, or the DateTime constructor throws ArgumentOutOfRangeException.
        /// </summary>
        public struct aic_time_t
        {
            public int year;
            public int month;
            public int day;
            public int hour;
            public int min;
            public int sec;
            public DateTime ToDateTimeUtc()
            {
                return new DateTime(year, month, day, hour, min, sec, DateTimeKind.Utc);
            }
        }

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_GetDefaultPlaneRect(IntPtr hImageStack, out aic_rect_t rect);

        /// <summary>
        /// Four ints in the same order as System.Drawing.Rectangle. The implicit conversions copy
        /// them field by field with no loss, so a Rectangle can be passed wherever this struct is
        /// expected.
        /// </summary>
        public struct aic_rect_t
        {
            public int x;
            public int y;
            public int width;
            public int height;

            public static implicit operator aic_rect_t(Rectangle r)
            {
                return new aic_rect_t() { x = r.X, y = r.Y, width = r.Width, height = r.Height };
            }

            public static implicit operator Rectangle(aic_rect_t r)
            {
                return new System.Drawing.Rectangle(r.x, r.y, r.width, r.height);
            }
        }

        /// <summary>
        /// Creating a snapshot also yields a query handle, which is released with
        /// SnapshotQuery_Release like the one from ImageStack_QuerySnapshots.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_CreateSnapshot(IntPtr hImageStack, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string description, out IntPtr hQuery);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_QuerySnapshots(IntPtr hImageStack, out IntPtr hQuery);

        /// <summary>
        /// Snapshots in a query are read by index after GetCount.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t SnapshotQuery_GetCount(IntPtr hQuery, out int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t SnapshotQuery_GetSnapshot(IntPtr hQuery, int index, out aic_snapshot_t snapshot);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t SnapshotQuery_Release(IntPtr hQuery);

        /// <summary>
        /// Name and Description are native UTF-8 pointers with separate byte counts, so
        /// ToRestorePoint decodes them into managed strings. Declared field order must match native
        /// order, pointers first and then the counts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct aic_snapshot_t
        {
            public long Id;
            public long ParentId;
            public aic_time_t Time;
            public unsafe byte* Name;
            public unsafe byte* Description;
            public int NameLength;
            public int DescrLength;
            public int IsRestorable;

            /// <summary>
            /// Decodes exactly NameLength and DescrLength bytes, converts Time as UTC, and treats
            /// any nonzero IsRestorable as true.
            /// </summary>
            public unsafe RestorePoint ToRestorePoint()
            {
                string name = System.Text.Encoding.UTF8.GetString(Name, NameLength);
                string descr = System.Text.Encoding.UTF8.GetString(Description, DescrLength);
                DateTime userTime = Time.ToDateTimeUtc();

                return new RestorePoint(Id, ParentId, name, descr, userTime, IsRestorable != 0);
            }
        }

        /// <summary>
        /// Scope string getters return a UTF-8 pointer plus byte count, while the matching setters
        /// take a managed string marshalled as LPUTF8Str.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Scope_GetId(IntPtr hScope, out byte* id, out int size);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetNumericId(IntPtr hScope, out long id);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Scope_GetName(IntPtr hScope, out byte* name, out int size);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetName(IntPtr hScope, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetPixelType(IntPtr hScope, out int pixelType);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetBounds(IntPtr hScope, out aic_rect_t rect);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetBounds_T(IntPtr hScope, int t, out aic_rect_t rect);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetBounds_ZT(IntPtr hScope, int z, int t, out aic_rect_t rect);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetPlaneOffset(IntPtr hScope, int offsetX, int offsetY);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetRelativeTime(IntPtr hScope, int t, out long ticks);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetFrameTime(IntPtr hScope, int t, out long ticks);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetFrameTime(IntPtr hScope, int t, long ticks);

        /// <summary>
        /// isEquidistant is an int flag, and interval is returned as a long tick value alongside
        /// it.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetEquidistantTime(IntPtr hScope, out int isEquidistant, out long interval);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetEquidistantTime(IntPtr hScope, long start, long interval);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_HasIndividualFrameTime(IntPtr hScope, int t, out int hasIndividual);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_IsInverted(IntPtr hScope, out int isInverted);
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetInverted(IntPtr hScope, int isInverted);

        /// <summary>
        /// The pixel size is written straight into the managed PixelSize struct, so that struct's
        /// layout must match the native one.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetPixelSize(IntPtr hScope, out PixelSize size);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetPixelSize(IntPtr hScope, double x, double y, double z);

        /// <summary>
        /// The scope struct passes by reference; fill it inside UseScope so its id and name
        /// pointers are pinned during the call.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t ImageStack_AddScope(IntPtr hImageStack, ref aic_scope_structure_t scopeStructure, out IntPtr hScope);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetImageStack(IntPtr hScope, out IntPtr imageStack);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetSizeZ(IntPtr hScope, out int sizeZ);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetSizeZ_T(IntPtr hScope, int t, out int sizeZ);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetSizeT(IntPtr hScope, out int sizeT);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetSizeC(IntPtr hScope, out int sizeC);

        /// <summary>
        /// Channel, plane and frame names each come back as a UTF-8 pointer plus byte count for the
        /// given coordinates.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Scope_GetChannelName(IntPtr hScope, int channel, out byte* name, out int size);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetChannelName(IntPtr hScope, int channel, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Scope_GetPlaneName(IntPtr hScope, int z, int t, out byte* name, out int size);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetPlanelName(IntPtr hScope, int z, int t, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Scope_GetFrameName(IntPtr hScope, int t, out byte* name, out int size);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetFrameName(IntPtr hScope, int t, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

        /// <summary>
        /// Planes are removed or inserted at frame t and plane z for count planes; insertion also
        /// takes the rectangle the new planes get.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_RemovePlanes(IntPtr hScope, int t, int z, int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_InsertPlanes(IntPtr hScope, int t, int z, int count, ref aic_rect_t rect);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_RemoveFrames(IntPtr hScope, int t, int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_InsertFrames(IntPtr hScope, int t, int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_RemoveChannels(IntPtr hScope, int c, int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_InsertChannels(IntPtr hScope, int c, int count);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetTileSize(IntPtr hScope, int t, int z, out aic_rect_t size);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_GetMaxIntensityValue(IntPtr hScope, out double value);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_SetMaxIntensityValue(IntPtr hScope, double value);

        /// <summary>
        /// Renders region at frame t and plane z into an RGB buffer owned by the caller. channels
        /// points to channeCount channel indices, and the outcome is reported both as the return
        /// code and through result.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t Scope_ReadRgb(
            IntPtr hScope,
            ref aic_rect_t zoomedScopeRect,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            RgbMode rgbMode,
            Interpolation interpolation,
            float opacity,
            int* channels,
            int channeCount,
            out int result);

        /// <summary>
        /// The generic read returns a result code plus an out value, while the typed reads below
        /// return an int directly and take interpolation as a plain int.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_Read(
            IntPtr hScope,
            ref aic_rect_t zoomedScopeRect,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c,
            Interpolation interpolation,
            out int result);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int Scope_Read_UInt8(
            IntPtr hScope,
            ref aic_rect_t zoomedScopeRect,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c,
            int interpolation);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int Scope_Read_UInt16(
            IntPtr hScope,
            ref aic_rect_t zoomedScopeRect,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c,
            int interpolation);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int Scope_Read_UInt32(
            IntPtr hScope,
            ref aic_rect_t zoomedScopeRect,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c,
            int interpolation);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int Scope_Read_F32(
            IntPtr hScope,
            ref aic_rect_t zoomedScopeRect,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c,
            int interpolation);

        /// <summary>
        /// Writes have no zoomed rectangle; they take only the target region, buffer and t, z, c
        /// coordinates.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_Write(
            IntPtr hScope,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c,
            out int result);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int Scope_Write_UInt8(
            IntPtr hScope,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int Scope_Write_UInt16(
            IntPtr hScope,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int Scope_Write_UInt32(
            IntPtr hScope,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int Scope_Write_F32(
            IntPtr hScope,
            ref aic_rect_t region,
            IntPtr buffer,
            int t,
            int z,
            int c);

        /// <summary>
        /// A metadata query opens a handle through Metadata_BeginQuery or Metadata_FindById.
        /// Entries are then read with MetadataQuery_GetCount, GetFirstEntry and GetNextEntry, and
        /// Metadata_EndQuery releases the handle.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Metadata_BeginQuery(IntPtr hImageStack, ref aic_metadata_request_t request, out IntPtr hQuery);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Metadata_FindById(IntPtr hImageStack, long id, aic_metadata_fields fields, out IntPtr hQuery);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Metadata_EndQuery(IntPtr hQuery);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MetadataQuery_GetCount(IntPtr hQuery, out int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MetadataQuery_GetFirstEntry(IntPtr hQuery, out aic_metadata_entry_t entry);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MetadataQuery_GetNextEntry(IntPtr hQuery, out aic_metadata_entry_t entry);

        /// <summary>
        /// Returns the name of tag number tag within the query as a UTF-8 pointer plus byte count.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe aic_rc_t MetadataQuery_GetTagName(IntPtr hQuery, int tag, out byte* name, out int size);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MetadataQuery_Remove(IntPtr hImageStack, long id, [MarshalAs(UnmanagedType.Bool)] out bool result);
        
        /// <summary>
        /// Removes count ids read from the caller's buffer, which must hold at least that many
        /// longs.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static unsafe extern aic_rc_t MetadataQuery_RemoveRange(IntPtr hImageStack, long* ids, int count);
        
        /// <summary>
        /// BeginUpdate returns an update handle. MetadataUpdate_SetTag sets tags on that handle by
        /// index, and Metadata_EndUpdate finishes it and returns the entry id.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Metadata_BeginUpdate(IntPtr hImageStack, ref aic_metadata_entry_t entry, long insertId, out IntPtr hUpdate);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MetadataUpdate_SetTag(IntPtr hUpdate, int index, [MarshalAs(UnmanagedType.LPUTF8Str)] string tag);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Metadata_EndUpdate(IntPtr hUpdate, out long id);


        /// <summary>
        /// Not marked [Flags], but every value is a distinct bit. METADATA_REGION is
        /// 16|32|64|128|256 = 496 and METADATA_ALL is 1|2|4|8|496 = 511.
        /// </summary>
        public enum aic_metadata_fields
        {
            METADATA_NONE = 0,
            METADATA_ID = 1,
            METADATA_VALUE = 2,
            METADATA_TAGS = 4,
            METADATA_NAME = 8,
            METADATA_RECT = 16,
            METADATA_PLANE = 32,
            METADATA_TICK = 64,
            METADATA_SCOPE = 128,
            METADATA_CHANNEL = 256,
            METADATA_REGION = METADATA_RECT | METADATA_PLANE | METADATA_TICK | METADATA_SCOPE | METADATA_CHANNEL,
            METADATA_ALL = METADATA_ID | METADATA_VALUE | METADATA_TAGS | METADATA_NAME | METADATA_REGION
        }

        /// <summary>
        /// Single bits from 1 to 64, marked [Flags] so they combine in one request mask.
        /// </summary>
        [Flags]
        public enum aic_request_fields
        {
            AIC_MD_REQUEST_NAME = 1,
            AIC_MD_REQUEST_TAG = 2,
            AIC_MD_REQUEST_SCOPE = 4,
            AIC_MD_REQUEST_Z = 8,
            AIC_MD_REQUEST_T = 16,
            AIC_MD_REQUEST_CHANNEL = 32,
            AIC_MD_REQUEST_BOUNDS = 64
        }

        /// <summary>
        /// Sequential layout matching the native entry. fields tells which members carry data, and
        /// scopeId, name and value are native pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct aic_metadata_entry_t
        {
            public long id;
            public unsafe byte* scopeId;
            public unsafe byte* name;
            public unsafe byte* value;
            public int valueSize;
            public int tagCount;
            public int z1;
            public int z2;
            public int t1;
            public int t2;
            public int channel;
            public aic_rect_t bounds;
            public aic_metadata_fields fields;
            /// <summary>
            /// True only when every bit of field is set. With fields = METADATA_RECT (16),
            /// HasField(METADATA_REGION) is false because the other four region bits are missing.
            /// </summary>
            internal bool HasField(aic_metadata_fields field)
            {
                return (fields & field) == field;
            }
            /// <summary>
            /// True when at least one bit overlaps, so with fields = METADATA_RECT,
            /// HasAny(METADATA_REGION) is true.
            /// </summary>
            internal bool HasAny(aic_metadata_fields field)
            {
                return (fields & field) != 0;
            }
        }

        /// <summary>
        /// The byte pointers are passed as is, so whatever they point at must stay pinned for the
        /// Metadata_BeginQuery call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct aic_metadata_request_t
        {
            public unsafe byte* name;
            public unsafe byte* tag;
            public unsafe byte* scopeid;
            public int z1;
            public int z2;
            public int t1;
            public int t2;
            public int channel;
            public aic_rect_t bounds;
            public int excludeInternalMetadata;
            public aic_request_fields request_fields;
            public aic_metadata_fields result_fields;
        }

        public const int AIC_SIS_VERSION_50 = 5;
        public const int AIC_SIS_VERSION_60 = 6;
        public const int AIC_SIS_VERSION_70 = 7;

        /// <summary>
        /// Sequential: two pointers, then eight ints, then three doubles, which must line up with
        /// the native scope structure. NativeScopeRef and UseScope fill it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct aic_scope_structure_t
        {
            public byte* id;
            public byte* name;
            public int pixelType;
            public int x;
            public int y;
            public int sizeX;
            public int sizeY;
            public int sizeZ;
            public int sizeT;
            public int sizeC;
            public double pixelSizeX;
            public double pixelSizeY;
            public double pixelSizeZ;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct aic_stack_params_t
        {
            public int compression;
            public int usetiling;
        }

        /// <summary>
        /// Describes a raw pixel buffer for MultiInterpolator_Resize; buffer must stay valid for
        /// width × height × interleavedComponentCount elements of the pixel type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct aic_buffer_t
        {
            public int width;
            public int height;
            public int interleavedComponentCount;
            public void* buffer;
        }

        /// <summary>
        /// Resizes the source buffer into the destination buffer. Pixel type and interpolation
        /// method are plain ints, and the four borders are doubles.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MultiInterpolator_Resize(ref aic_buffer_t bufferSrc, ref aic_buffer_t bufferDes, int pixelType, int interpolationMethod, double leftBorder, double topBorder, double rightBorder, double bottomBorder);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t Scope_IsMultiResolution(IntPtr hScope, [MarshalAs(UnmanagedType.Bool)] out bool isMultiResolution);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MultiResolution_Suspend(IntPtr hScope);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MultiResolution_Resume(IntPtr hScope);

        /// <summary>
        /// Tile size is reported for one tile offset, and tile count as separate counts along x and
        /// y.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MultiResolution_GetTileSize(IntPtr hScope, int z, int t, int tileOffsetX, int tileOffsetY, out int sizeX, out int sizeY);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern aic_rc_t MultiResolution_GetTileCount(IntPtr hScope, int z, int t, out int countX, out int countY);

        /// <summary>
        /// Private raw binding. EntryPoint names the export explicitly because the public overload
        /// below shares its name.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, EntryPoint = "MultiResolution_WriteTile")]
        static extern unsafe aic_rc_t MultiResolution_WriteTile(IntPtr hScope, int z, int t, int tileOffsetX, int tileOffsetY, void** channelData, int channelCount);
        /// <summary>
        /// Converts each IntPtr to void* and pins the resulting array, then passes its address with
        /// channels.Length as the count. channels must hold at least one entry, since
        /// &amp;buffers[0] on an empty array throws before the native call. The channel buffers
        /// themselves are unmanaged addresses owned by the caller.
        /// </summary>
        public static unsafe aic_rc_t MultiResolution_WriteTile(IntPtr hScope, int z, int t, int tileOffsetX, int tileOffsetY, IntPtr[] channels)
        {
            var buffers = new void*[channels.Length];
            for (int i = 0; i < channels.Length; ++i)
            {
                buffers[i] = (void*)channels[i].ToPointer();
            }
            // A void*[] has elements of an unmanaged type, so fixed can pin it and give its
            // address as void**.
            fixed (void** pBuffers = &buffers[0])
            {
                return MultiResolution_WriteTile(hScope, z, t, tileOffsetX, tileOffsetY, pBuffers, channels.Length);
            }
        }

        /// <summary>
        /// Throws an exception if the given result is not success
        /// </summary>
        /// <param name="rc"></param>
        /// <exception cref="Exception"></exception>
        public static void Check(aic_rc_t rc)
        {
            // Error becomes Exception, OutOfBounds ArgumentOutOfRangeException, NotSupported
            // NotSupportedException, InvalidArgument ArgumentException and ForbiddenModification
            // InvalidOperationException, each built with the native last-error text. Success and
            // any value not listed here return without throwing.
            switch (rc)
            {
                case aic_rc_t.Success:
                    break;
                case aic_rc_t.Error:
                    throw new Exception(ImageCore_GetLastError());
                case aic_rc_t.OutOfBounds:
                    throw new ArgumentOutOfRangeException(ImageCore_GetLastError());
                case aic_rc_t.NotSupported:
                    throw new NotSupportedException(ImageCore_GetLastError());
                case aic_rc_t.InvalidArgument:
                    throw new ArgumentException(ImageCore_GetLastError());
                case aic_rc_t.ForbiddenModification:
                    throw new InvalidOperationException(ImageCore_GetLastError());
            }
        }
    }
}
