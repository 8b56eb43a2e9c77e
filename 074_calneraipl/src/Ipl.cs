using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace calnera.ipl
{
    public static class Ipl
    {
        /// <summary>
        /// Get ipl version
        /// </summary>
        public static System.Version Version
        {
            get
            {
                int version = Interop.iplGetVersionNumber();
                // The native number packs three fields in decimal, e.g. 201503 gives major 2,
                // minor 1, micro 503.
                int major = version / 100000;
                int minor = (version % 100000) / 1000;
                int micro = version % 1000;
                return new System.Version(major, minor, micro);
            }
        }

        /// <summary>
        /// Get detailed version string
        /// </summary>
        public static string VersionDetail
        {
            get
            {
                return Marshal.PtrToStringAnsi(Interop.iplGetVersionString());
            }
        }

        /// <summary>
        /// Get the properties of all CUDA devices.
        /// </summary>
        /// <param name="deviceProperties">A list of CUDA device properties (out) or <c>null</c> if none is available</param>
        /// <returns>True if at least one CUDA device is available; otherwise, false</returns>
        public static bool GetCudaDeviceProperties(out CudaDeviceProperties[] deviceProperties)
        {
            uint buffersize;
            // The first call passes no array and only asks how many entries are needed; zero
            // entries or an error both mean no CUDA device is reported.
            var result = Interop.iplGetCudaDeviceProperties(null, 0, out buffersize);
            if (buffersize == 0 || result != Interop.IplError.IPL_SUCCESS)
            {
                deviceProperties = null;
                return false;
            }

            // Sized from the probe, so the second call fills the array it was told to expect.
            var interopProps = new Interop.IplCudaDeviceProperties[(int)buffersize];
            uint count;
            Interop.HandleResult(Interop.iplGetCudaDeviceProperties(interopProps, buffersize, out count));
            deviceProperties = interopProps.Select(x => new CudaDeviceProperties()
            {
                Id = x.Ordinal,
                Name = x.Name
            }).ToArray();
            return true;
        }
    }

    /// <summary>
    /// Keeps the managed provider alongside the native callback table so both are replaced together
    /// when a builder sets a new provider.
    /// </summary>
    struct SomaProviderReference
    {
        public unsafe SomaProviderReference(ISomaProvider somaProvider)
        {
            this.Instance = somaProvider;
            if (somaProvider != null)
            {
                this.InteropInstance = new Interop.IplSomaProvider();
                this.InteropInstance.Count = somaProvider.Count;
                // The callbacks are delegates bound to this struct; they must stay reachable for
                // as long as native code may call them, which the builder's field ensures.
                this.InteropInstance.GetLabelImage = this.GetLabels;
                this.InteropInstance.GetCentroids = this.GetCentroids;
            }
            else
                this.InteropInstance = null;
        }
        public ISomaProvider Instance { get; }
        public Interop.IplSomaProvider InteropInstance { get; }

        /// <summary>
        /// Native code asks for a w*h*d block of labels starting at (x, y, z); the copy length
        /// assumes 4-byte elements on both sides.
        /// </summary>
        unsafe bool GetLabels(int x, int y, int z, int w, int h, int d, uint* pDstLabels)
        {
            var labels = new int[w * h * d];
            bool result = Instance.GetLabels(new Int3(x, y, z), new Int3(w, h, d), labels);
            // An empty block, when any dimension is zero, copies nothing.
            if (result && labels.Length > 0)
            {
                fixed (void* pSrcLabels = &labels[0])
                    Buffer.MemoryCopy(pSrcLabels, pDstLabels, labels.Length * 4, labels.Length * 4);
            }
            return result;
        }
        unsafe void GetCentroids(float* pDstCentroids)
        {
            // Each centroid is three 4-byte floats, so the copy is Length*12 bytes; an empty
            // result copies nothing.
            var centroids = Instance.GetCentroids();
            if (centroids.Length == 0)
                return;
            var size = centroids.Length * 4 * 3;
            fixed(void* pSrcCentroids = &centroids[0])
                Buffer.MemoryCopy(pSrcCentroids, pDstCentroids, size, size);
        }
    }
}
