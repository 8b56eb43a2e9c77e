using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation.Interop
{
    /// <summary>Loads the native library and finds its exports: LoadLibrary/GetProcAddress on Windows, dlopen/dlsym elsewhere.</summary>
    internal static class NativeLibraryUtils
    {
        private const int RtldNow = 2;

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>The handle of the loaded library, or zero with the reason in <paramref name="errorMessage"/>.</summary>
        public static IntPtr TryLoadDll(string dllName, out string errorMessage)
        {
            errorMessage = null;
            var candidates = new List<string>();
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (IsWindows)
            {
                candidates.Add(System.IO.Path.Combine(baseDirectory, dllName));
                candidates.Add(dllName);
            }
            else
            {
                var name = System.IO.Path.GetFileNameWithoutExtension(dllName);
                candidates.Add(System.IO.Path.Combine(baseDirectory, "lib" + name + ".so"));
                candidates.Add("lib" + name + ".so");
            }

            foreach (var candidate in candidates)
            {
                IntPtr handle = IsWindows ? LoadLibraryW(candidate) : dlopen(candidate, RtldNow);
                if (handle != IntPtr.Zero)
                {
                    return handle;
                }

                errorMessage = IsWindows
                    ? "LoadLibrary(\"" + candidate + "\") failed with error " + Marshal.GetLastWin32Error()
                    : "dlopen(\"" + candidate + "\") failed: " + Marshal.PtrToStringAnsi(dlerror());
            }

            return IntPtr.Zero;
        }

        public static IntPtr GetProcAddress(IntPtr handle, string name)
        {
            if (handle == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            return IsWindows ? GetProcAddressWin(handle, name) : dlsym(handle, name);
        }

        public static void FreeLibrary(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }

            if (IsWindows)
            {
                FreeLibraryWin(handle);
            }
            else
            {
                dlclose(handle);
            }
        }

        [DllImport("kernel32", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryW(string fileName);

        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddressWin(IntPtr module, string procName);

        [DllImport("kernel32", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibraryWin(IntPtr module);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();
    }

    /// <summary>UTF-8 string marshalling (the .NET Core Marshal calls) for net48.</summary>
    internal static class MarshalUtf8
    {
        public static IntPtr StringToCoTaskMemUTF8(string s)
        {
            if (s == null)
            {
                return IntPtr.Zero;
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            IntPtr p = Marshal.AllocCoTaskMem(bytes.Length + 1);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            Marshal.WriteByte(p, bytes.Length, 0);
            return p;
        }

        public static unsafe string PtrToStringUTF8(IntPtr p)
        {
            if (p == IntPtr.Zero)
            {
                return null;
            }

            byte* b = (byte*)p;
            int length = 0;
            while (b[length] != 0)
            {
                length++;
            }

            return System.Text.Encoding.UTF8.GetString(b, length);
        }
    }

    /// <summary>Helpers on native memory.</summary>
    internal static class Utilities
    {
        /// <summary>The bytes of a zero-terminated string, including the terminating zero.</summary>
        public static unsafe byte[] GetZeroTerminatedStringAsBytes(IntPtr p)
        {
            if (p == IntPtr.Zero)
            {
                return null;
            }

            byte* b = (byte*)p;
            int length = 0;
            while (b[length] != 0)
            {
                length++;
            }

            byte[] bytes = new byte[length + 1];
            Marshal.Copy(p, bytes, 0, length + 1);
            return bytes;
        }
    }

    /// <summary>Creation options of a native Zstd compressor; all defaults.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct ZstdCompressorCreationOptionsInterop
    {
        public int reserved;
    }

    /// <summary>Creation options of a native Zstd decompressor; all defaults.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct ZstdDecompressorCreationOptionsInterop
    {
        public int reserved;
    }

    /// <summary>The handles of the native objects; each releases its object through the matching destroy call.</summary>
    internal abstract class SafeHandleNativeObject : SafeHandleZeroOrMinusOneIsInvalid
    {
        protected SafeHandleNativeObject(IntPtr handle)
            : base(true)
        {
            this.SetHandle(handle);
        }
    }

    internal sealed class SafeHandleZstdCompressor : SafeHandleNativeObject
    {
        public SafeHandleZstdCompressor(IntPtr handle) : base(handle) { }

        protected override bool ReleaseHandle()
        {
            NativeInterop.Instance.DestroyZstdCompressor(this.handle);
            return true;
        }
    }

    internal sealed class SafeHandleZstdDecompressor : SafeHandleNativeObject
    {
        public SafeHandleZstdDecompressor(IntPtr handle) : base(handle) { }

        protected override bool ReleaseHandle()
        {
            NativeInterop.Instance.DestroyZstdDecompressor(this.handle);
            return true;
        }
    }

    internal sealed class SafeHandleLibTiffReader : SafeHandleNativeObject
    {
        public SafeHandleLibTiffReader(IntPtr handle) : base(handle) { }

        protected override bool ReleaseHandle()
        {
            NativeInterop.Instance.DestroyLibTiffReader(this.handle);
            return true;
        }
    }

    internal sealed class SafeHandleLibTiffWriter : SafeHandleNativeObject
    {
        public SafeHandleLibTiffWriter(IntPtr handle) : base(handle) { }

        protected override bool ReleaseHandle()
        {
            NativeInterop.Instance.DestroyLibTiffWriter(this.handle);
            return true;
        }
    }

    internal sealed class SafeHandleUrbWriter : SafeHandleNativeObject
    {
        public SafeHandleUrbWriter(IntPtr handle) : base(handle) { }

        protected override bool ReleaseHandle()
        {
            NativeInterop.Instance.DestroyUrbWriterHandle(this.handle);
            return true;
        }
    }

    internal sealed class SafeHandleMovieWriter : SafeHandleNativeObject
    {
        public SafeHandleMovieWriter(IntPtr handle) : base(handle) { }

        protected override bool ReleaseHandle()
        {
            NativeInterop.Instance.DestroyMovieWriter(this.handle);
            return true;
        }
    }

    internal sealed class SafeHandleLsmImporter : SafeHandleNativeObject
    {
        public SafeHandleLsmImporter(IntPtr handle) : base(handle) { }

        protected override bool ReleaseHandle()
        {
            NativeInterop.Instance.DestroyLsmImporter(this.handle);
            return true;
        }
    }

    internal partial class NativeInterop
    {
        private T GetProcAddressThrowIfNotFound<T>(string name) where T : Delegate
        {
            return this.GetProcAddress<T>(name) ?? throw new EntryPointNotFoundException("The export \"" + name + "\" is missing in \"" + GetDllName() + "\".");
        }

        /// <summary>Copies the class info of a movie writer; the native strings and format array are freed with ZenlelioNative_FreeMemory.</summary>
        private unsafe MovieWriterClassInfo ConvertToMovieWriterClassInfoAndFreeMemory(MovieWriterClassInfoInterop* classInfo)
        {
            try
            {
                byte[] clsid = new byte[16];
                for (int i = 0; i < 16; i++)
                {
                    clsid[i] = classInfo->clsid[i];
                }

                var info = new MovieWriterClassInfo
                {
                    ClsId = new Guid(clsid),
                    WriterType = Marshal.PtrToStringUni(classInfo->writer_type) ?? string.Empty,
                    DisplayName = Marshal.PtrToStringUni(classInfo->display_name) ?? string.Empty,
                    SuggestedExtension = Marshal.PtrToStringUni(classInfo->suggested_extension) ?? string.Empty,
                    FixedFormats = new List<MovieWriterVideoInfo>(classInfo->number_of_fixed_formats),
                    FreeFormatLimits = new MovieWriterFreeVideoInfo
                    {
                        MinWidth = classInfo->free_video_info.min_width,
                        MaxWidth = classInfo->free_video_info.max_width,
                        MinHeight = classInfo->free_video_info.min_height,
                        MaxHeight = classInfo->free_video_info.max_height,
                        MinFrameDuration = classInfo->free_video_info.min_frame_duration,
                        MaxFrameDuration = classInfo->free_video_info.max_frame_duration,
                    },
                };

                for (int i = 0; i < classInfo->number_of_fixed_formats; i++)
                {
                    var format = classInfo->fixed_formats[i];
                    info.FixedFormats.Add(new MovieWriterVideoInfo
                    {
                        Width = format.width,
                        Height = format.height,
                        FrameDuration = format.frame_duration,
                        AspectRatio = ByteToMovieAspectRatio(format.aspect_ratio),
                    });
                }

                return info;
            }
            finally
            {
                this.zenlelioNativeFreeMemory(classInfo->writer_type);
                this.zenlelioNativeFreeMemory(classInfo->display_name);
                this.zenlelioNativeFreeMemory(classInfo->suggested_extension);
                this.zenlelioNativeFreeMemory((IntPtr)classInfo->fixed_formats);
            }
        }

        /// <summary>The valid dimensions of the native bounds: bit i of the mask marks the dimension Z + i.</summary>
        private static unsafe IDimensionBounds DimensionBoundsFromLsmImportDimensionBoundsInterop(in DimensionBoundsInterop bounds)
        {
            var ranges = new List<DimensionAndRange>();
            for (int i = 0; i < 9; i++)
            {
                if ((bounds.dimensions_valid & (1u << i)) != 0)
                {
                    ranges.Add(new DimensionAndRange((DimensionIndex)((int)DimensionIndex.Z + i), bounds.start[i], bounds.size[i]));
                }
            }

            return new DimensionBounds(ranges);
        }

        private sealed class DimensionBounds : IDimensionBounds
        {
            private readonly List<DimensionAndRange> ranges;

            public DimensionBounds(List<DimensionAndRange> ranges)
            {
                this.ranges = ranges;
            }

            public IEnumerable<DimensionAndRange> Enumerate() => this.ranges;
        }
    }
}

namespace Zenlelio.Micro.Native.Implementation.Interop
{
    using Zenlelio.Micro.Native.Interfaces;

    /// <summary>
    /// The OpenGPS (x3p) export and import of the native library. The native OpenGPS functions are not
    /// among the exports <see cref="NativeInterop"/> binds, so both calls fail as the other native calls
    /// do when the library is not available.
    /// </summary>
    internal sealed class OpenGpsExporterInterop
    {
        private static readonly Lazy<OpenGpsExporterInterop> LazyInstance = new Lazy<OpenGpsExporterInterop>(() => new OpenGpsExporterInterop());

        public static OpenGpsExporterInterop Instance => LazyInstance.Value;

        public void Write(string fileName, OpenGpsExportInfo info, OpenGpsExportOptions options)
        {
            throw new InvalidOperationException("The native OpenGPS export is not available.");
        }

        public OpenGpsImportInformation Read(string fileName)
        {
            throw new InvalidOperationException("The native OpenGPS import is not available.");
        }
    }
}
