using calnera.eve.data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.eveviewer.highres
{
    /// <summary>
    /// Describes standard image sizes.
    /// </summary>
    class HighResImageSize
    {
        /// <summary>
        /// All basic sizes incl. 360 Degree
        /// </summary>
        public static readonly HighResImageSize[] Basic = new HighResImageSize[]
        {
            new HighResImageSize(640, 480, "SD, VGA", "4:3"),
            new HighResImageSize(800, 600, "SVGA", "4:3"),
            new HighResImageSize(1024, 768, "XGA", "4:3"),
            new HighResImageSize(1280, 720, "HD, 720p", "16:9"),
            new HighResImageSize(1920, 1080, "Full HD, 1080p", "16:9"),
            new HighResImageSize(1920, 960, "360° Panorama, 2K", "2:1", true)
        };

        /// <summary>
        /// All advanced sizes incl. 360 Degree
        /// </summary>
        public static readonly HighResImageSize[] Advanced = new HighResImageSize[]
        {
            new HighResImageSize(2560, 1440, "Quad HD, 1440p", "16:9"),
            new HighResImageSize(3840, 2160, "Ultra HD, 4K", "16:9"),
            new HighResImageSize(3840, 1920, "360° Panorama, 4K", "2:1", true)
        };

        /// <summary>
        /// Custom size.
        /// </summary>
        public static readonly HighResImageSize[] Custom = new HighResImageSize[]
        {
            new HighResImageSize(-1, -1, "Custom", "")
        };

        /// <summary>
        /// Marks 2:1 sizes meant for 360 degree panoramas.
        /// </summary>
        public bool Is360;
        /// <summary>
        /// Represents an image size.
        /// </summary>
        /// <param name="width">The width in pixels</param>
        /// <param name="height">The height in pixels</param>
        /// <param name="name">The size identifier, e.g. HD-Ready</param>
        /// <param name="ratio">The aspect ratio</param>
        public HighResImageSize(int width, int height, string name, string ratio, bool is360 = false)
        {
            this.Width = width;
            this.Height = height;

            // Only real sizes get the "name: WxH (ratio)" label. The -1 custom entry shows its
            // name alone.
            if (width != -1 && height != -1)
            {
                this.Name = string.Format("{0}: {1}x{2} ({3})", name, width, height, ratio);
            }
            else {
                this.Name = name;
            }

            this.Is360 = is360;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Describes a resolution that can be used for a high resolution image rendering.
    /// </summary>
    class HighResDataSize
    {
        /// <summary>
        /// Initializes a new instance of the HighResDataSize class.
        /// </summary>
        /// <param name="memoryLimit">The memory limit for the data request.</param>
        /// <param name="percent">The percent value for the resultant size compared to the size of the document.</param>
        /// <param name="x">The width of the resulting data.</param>
        /// <param name="y">The height of the resulting data.</param>
        /// <param name="z">The depth of the resulting data.</param>
        public HighResDataSize(double memoryLimit, double percent, int x, int y, int z)
        {
            this.MemoryLimit = (long)memoryLimit;
            // Percent is a fraction, so 0.5 is shown as "50.0%".
            this.DisplayValue = string.Format("{0:N1}% {1}x{2}x{3}", percent * 100.0, x, y, z);
            this.X = x;
            this.Y = y;
            this.Z = z;

            this.Percent = percent;
        }

        /// <summary>
        /// Creates a BlockSize from the resolution.
        /// </summary>
        /// <returns>The new block size.</returns>
        public BlockSize ToBlockSize() {
            return new BlockSize(this.X, this.Y, this.Z);
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Z { get; private set; }
        public double Percent { get; private set; }

        public long MemoryLimit { get; set; }

        public string DisplayValue { get; set; }

        public override string ToString()
        {
            return this.DisplayValue;
        }

        /// <summary>
        /// Creates a list of resolutions that can be used for a high resolution image rendering.
        /// </summary>
        /// <param name="sizeX">The actual image size x dimension of the document.</param>
        /// <param name="sizeY">The actual image size y dimension of the document.</param>
        /// <param name="sizeZ">The actual image size z dimension of the document.</param>
        /// <param name="channelCount">The number of channels of the document.</param>
        /// <param name="border">The block cache border size.</param>
        /// <returns>The list of HighResDataSize objects.</returns>
        public static HighResDataSize[] GetItems(int sizeX, int sizeY, int sizeZ, int channelCount, int border) {
            // For an empty or invalid document only the full size is offered, with a memory limit
            // of 0.
            if (sizeX <= 0 || sizeY <= 0 || sizeZ <= 0 || channelCount <= 0) {
                return new HighResDataSize[] { new HighResDataSize(0, 1.0, sizeX, sizeY, sizeZ) };
            }

            List<HighResDataSize> items = new List<HighResDataSize>();

            OfflineMemoryValues defaultValues = new OfflineMemoryValues();

            long memoryLimit = defaultValues.Next();
            int[] blockSize = calnera.eve.OfflineEveController.GetVolumeSize(memoryLimit, sizeX, sizeY, sizeZ, channelCount, border);

            // Memory limits grow until the volume returned reaches the full document size in every
            // dimension. Each smaller block found on the way becomes an option, in ascending
            // order. The full-size entry is always added last, with its exact memory need.
            while (blockSize[0] < sizeX || blockSize[1] < sizeY || blockSize[2] < sizeZ) {
                // The percentage uses the x dimension only. For example, 512 of 2048 voxels gives
                // 0.25.
                double percent = ((double)blockSize[0]) / ((double)sizeX);
                items.Add(new HighResDataSize(memoryLimit, percent, blockSize[0], blockSize[1], blockSize[2]));

                memoryLimit = defaultValues.Next();
                blockSize = calnera.eve.OfflineEveController.GetVolumeSize(memoryLimit, sizeX, sizeY, sizeZ, channelCount, border);
            }

            long bytes = calnera.eve.OfflineEveController.GetMemorySize(sizeX, sizeY, sizeZ, channelCount, border);
            items.Add(new HighResDataSize(bytes, 1.0, sizeX, sizeY, sizeZ));

            return items.ToArray();
        }

        /// <summary>
        /// Provides a growing sequence of memory limit defaults (in bytes).
        /// </summary>
        private class OfflineMemoryValues
        {
            #region fields

            /// <summary>
            /// Limits in MiB converted to bytes: 64 MiB is 67,108,864 bytes.
            /// </summary>
            private static readonly long[] s_defaults = new long[] { 64, 128, 256, 512, 1024, 1536, 2048, 3072, 4096, 6144, 8192 }
                .Select(x => x * 1024 * 1024).ToArray();

            private long m_currentValue;

            #endregion // fields

            /// <summary>
            /// The first call returns 64 MiB. Later calls step through the table, and beyond 8 GiB
            /// each value doubles (16, 32 GiB and so on), so the sequence keeps growing.
            /// </summary>
            public long Next()
            {
                if (m_currentValue < s_defaults[0])
                {
                    m_currentValue = s_defaults[0];
                    return m_currentValue;
                }

                int currentDefaultIndex = Array.IndexOf(s_defaults, m_currentValue);

                if (currentDefaultIndex >= 0 && currentDefaultIndex < s_defaults.Length - 1)
                {
                    m_currentValue = s_defaults[currentDefaultIndex + 1];
                }
                else { 
                    m_currentValue *= 2;
                }

                return m_currentValue;
            }
        }
    }

    /// <summary>
    /// Export settings to be used for the high resolution export process.
    /// </summary>
    class HighResExportSettings
    {
        public System.Drawing.Size ImageSize { get; set; }
        public HighResDataSize DataResolution { get; set; }
        public float UiScaling { get; set; }
        public bool Is360 { get; set; }
        public int BlockCacheSize { get; set; }
        public string Filename { get; set; }

    }
}
