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

        /// <summary>The settings to filter the given pixels with.</summary>
        public IProcessingSettings[] SettingsFor(Array pixels)
        {
            return SettingsOfData != null ? SettingsOfData(pixels) : Settings;
        }
    }
}
