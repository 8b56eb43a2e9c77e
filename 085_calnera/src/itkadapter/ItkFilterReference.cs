using System;
using System.Runtime.InteropServices;
using calnera.processing.settings;

namespace calnera.itkadapter
{
    /// <summary>
    /// A native reference to one ProcessingITK image-to-image filter: Call is a GC handle on the
    /// <see cref="ItkFilterCall"/> that names the processing object and holds its settings.
    /// </summary>
    public struct ItkFilterReference
    {
        public IntPtr Call;

        /// <summary>Allocates a reference to the call; release it with <see cref="Free"/>.</summary>
        public static unsafe ItkFilterReference* Create(string processingId, params IProcessingSettings[] settings)
        {
            var reference = (ItkFilterReference*)Marshal.AllocHGlobal(sizeof(ItkFilterReference));
            reference->Call = GCHandle.ToIntPtr(GCHandle.Alloc(new ItkFilterCall { ProcessingId = processingId, Settings = settings }));
            return reference;
        }

        /// <summary>
        /// Allocates a reference to an ITK filter of the adapter itself (no ProcessingITK id): the
        /// filter's name, its parameters and, where it has one, its kernel ([rows, columns]).
        /// </summary>
        public static unsafe ItkFilterReference* CreateAdapterFilter(string name, double[] parameters, double[,] kernel = null)
        {
            var reference = (ItkFilterReference*)Marshal.AllocHGlobal(sizeof(ItkFilterReference));
            reference->Call = GCHandle.ToIntPtr(GCHandle.Alloc(new ItkFilterCall { AdapterFilter = name, Parameters = parameters, Kernel = kernel }));
            return reference;
        }

        public static unsafe ItkFilterCall Get(ItkFilterReference* reference)
        {
            return (ItkFilterCall)GCHandle.FromIntPtr(reference->Call).Target;
        }

        public static unsafe void Free(ItkFilterReference* reference)
        {
            GCHandle.FromIntPtr(reference->Call).Free();
            Marshal.FreeHGlobal((IntPtr)reference);
        }
    }

    /// <summary>The processing object id (calnera.processing) and settings of a filter reference.</summary>
    public class ItkFilterCall
    {
        public string ProcessingId;

        public IProcessingSettings[] Settings;

        /// <summary>
        /// The pixel sizes the settings' extents are measured in (1: pixels); a filter with
        /// different radii in x and y gives y a smaller size.
        /// </summary>
        public double PixelSizeX = 1, PixelSizeY = 1;

        /// <summary>
        /// Where the settings depend on the pixels (an automatic threshold): the settings for the
        /// pixels of one channel, used instead of <see cref="Settings"/>.
        /// </summary>
        public Func<Array, IProcessingSettings[]> SettingsOfData;

        /// <summary>The name of an ITK filter of the adapter (instead of a processing object), or null.</summary>
        public string AdapterFilter;

        /// <summary>The parameters of the adapter filter.</summary>
        public double[] Parameters;

        /// <summary>The kernel of the adapter filter ([rows, columns]), or null.</summary>
        public double[,] Kernel;

        /// <summary>
        /// Filters one plane (width x height pixels of 8 or 16 bits) with the adapter filter
        /// through ProcessingITK.
        /// </summary>
        public void FilterPlane(IntPtr input, IntPtr output, calnera.ImageAbstraction.PixelType pixelType, int width, int height)
        {
            int type = pixelType == calnera.ImageAbstraction.PixelType.UInt8 ? 0 : 1;
            int rows = Kernel?.GetLength(0) ?? 0, columns = Kernel?.GetLength(1) ?? 0;
            var kernel = new double[Math.Max(1, rows * columns)];
            for (int j = 0; j < rows; j++)
                for (int i = 0; i < columns; i++)
                    kernel[j * columns + i] = Kernel[j, i];
            int status = ITKAdapterFilter(AdapterFilter, Parameters ?? new double[1], kernel, columns, rows, input, output, type, width, height);
            if (status != 0)
                throw new InvalidOperationException("The ITK filter '" + AdapterFilter + "' failed (" + status + ").");
        }

        [DllImport("ProcessingITK", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ITKAdapterFilter([MarshalAs(UnmanagedType.LPStr)] string name, double[] parameters, double[] kernel, int kernelColumns, int kernelRows,
            IntPtr input, IntPtr output, int pixelType, int width, int height);

        /// <summary>The settings to filter the given pixels with.</summary>
        public IProcessingSettings[] SettingsFor(Array pixels)
        {
            return SettingsOfData != null ? SettingsOfData(pixels) : Settings;
        }
    }
}
