/*
 * Defines the delegates and structs exchanged with the native ITK library, plus kernel-size
 * arithmetic. The structs are marshaled to native code in declaration order, so field order and
 * field types form the binary contract. KernelSize turns physical diameters or Gaussian sigmas
 * into per-axis voxel extents.
 */
using System;
using System.Runtime.InteropServices;

namespace calnera.processing.itk
{
    internal unsafe partial class NativeMethods
    {
        /// <summary>
        /// ProgressCallback forwards this value to a monitor whose task total is 1.0.
        /// </summary>
        internal delegate void itk_progress_handler_t(double progress);

        /// <summary>
        /// ProgressCallback answers with the monitor's IsCanceled flag.
        /// </summary>
        internal delegate bool itk_cancel_source_t();
        
        internal delegate void itk_logger_t([MarshalAs(UnmanagedType.LPUTF8Str)] string message);

        internal struct KernelSize
        {
            /// <summary>
            /// 511 is 2 * 255 + 1, the full width of a kernel with the maximum radius around a
            /// centre voxel.
            /// </summary>
            public const int MaxKernelRadius = 255;
            public const int MaxKernelSize = 511;

            public int X;
            public int Y;
            public int Z;

            public KernelSize(int all)
            {
                X = Y = Z = all;
            }

            public KernelSize(int x, int y, int z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            /// <summary>
            /// Adds the same amount to each axis without clamping, so the result may exceed
            /// MaxKernelSize.
            /// </summary>
            public static KernelSize operator +(KernelSize size, int increase)
            {
                return new KernelSize(size.X + increase, size.Y + increase, size.Z + increase);
            }

            /// <summary>
            /// Divides the diameter by each pixel size, rounds up and clamps to 1..511: a diameter
            /// of 2.5 with pixel size 0.5 gives 5, while 1000 with pixel size 1 gives 511.
            /// </summary>
            public static KernelSize FromDiameter(double pixelSizeX, double pixelSizeY, double pixelSizeZ, double diameter)
            {
                static int ToKernelExtent(double extent) =>
                    Math.Max(1, Math.Min(MaxKernelSize, (int)Math.Ceiling(extent)));

                return new KernelSize(
                    ToKernelExtent(diameter / pixelSizeX),
                    ToKernelExtent(diameter / pixelSizeY),
                    ToKernelExtent(diameter / pixelSizeZ));
            }

            public static KernelSize FromSigma(double pixelSizeX, double pixelSizeY, double pixelSizeZ, double sigma)
            {
                return FromDiameter(pixelSizeX, pixelSizeY, pixelSizeZ, SigmaToSize(sigma));
            }

            /// <summary>
            /// A sigma of 0.5 or less maps to size 1. Otherwise, sigma 1.1 gives (0.3/0.3 + 1) * 2
            /// + 1 = 5, and SizeToSigma(5) gives back 1.1.
            /// </summary>
            public static double SigmaToSize(double sigma)
            {
                if (sigma <= 0.5)
                    return 1.0;
                return ((sigma - 0.8) / 0.3 + 1.0) * 2.0 + 1.0;
            }

            public static double SizeToSigma(double size)
            {
                if (size <= 1.0)
                    return 0.5;
                return 0.3 * ((size - 1.0) * 0.5 - 1.0) + 0.8;
            }

            /// <summary>
            /// Unlike FromDiameter, this takes the diameter first, truncates instead of rounding up
            /// and caps at int.MaxValue rather than 511, so 2.9 becomes 2.
            /// </summary>
            public static KernelSize LegacyFromDiameter(double diameter, double pixelSizeX, double pixelSizeY, double pixelSizeZ)
            {
                static double ToLegacyExtent(double extent) =>
                    Math.Max(1.0, Math.Min(int.MaxValue, extent));

                return new KernelSize(
                    (int)ToLegacyExtent(diameter / pixelSizeX),
                    (int)ToLegacyExtent(diameter / pixelSizeY),
                    (int)ToLegacyExtent(diameter / pixelSizeZ));
            }

            /// <summary>
            /// Clamps to 1..511, so 0 becomes 1 and 1000 becomes 511.
            /// </summary>
            public static int Clamp1Max(ulong value)
            {
                if (value > MaxKernelSize)
                    return MaxKernelSize;
                if (value < 1)
                    return 1;
                return (int)value;
            }
        }

        internal struct BlockBounds
        {
            public int x;
            public int y;
            public int z;
            public int sizeX;
            public int sizeY;
            public int sizeZ;
            public double pixelSizeX;
            public double pixelSizeY;
            public double pixelSizeZ;
            public int t;
        }

        internal struct IntermediateBlock
        {
            public float* data;
            public int layerCount;
            public int layerSize;
            public BlockBounds bounds;
        }

        internal struct ProcessingBlock
        {
            public void* buffer;
            public VoxelType pixelType;
            public BlockBounds bounds;
        }

        internal struct ProcessingProperties
        {
            public double pixelSizeX;
            public double pixelSizeY;
            public double pixelSizeZ;
            public VoxelType pixelType;
            public KernelSize kernel;
            public int minimumResolutionForDimension;
            public int maximumVoxelSizeDuringProcessing;
            public int overallVoxelSizeDuringProcessing;
        }

        /// <summary>
        /// Native code receives the values 0 to 3 in declaration order, so reordering or inserting
        /// members changes their meaning there.
        /// </summary>
        internal enum VoxelType
        {
            UChar,
            UShort,
            ULong,
            Float,
        }
    }
}
