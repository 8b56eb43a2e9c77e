using System;
using calnera.ImageAbstraction;

namespace calnera.processing.execution
{
    /// <summary>
    /// Kernel extent in pixels along each axis; zero means no neighbourhood.
    /// </summary>
    public struct KernelSize
    {
        public const int MaxKernelSize = 512;
        public const int MaxKernelRadius = MaxKernelSize / 2;

        public int SizeX { get; private set; }
        public int SizeY { get; private set; }
        public int SizeZ { get; private set; }

        public bool IsZero { get { return SizeX == 0 && SizeY == 0 && SizeZ == 0; } }
        public int MaxSize { get { return Math.Max(SizeX, Math.Max(SizeY, SizeZ)); } }
        public int MaxSizeXY { get { return Math.Max(SizeX, SizeY); } }

        /// <summary>
        /// The radius is never below one, so a size of zero or one still gives a radius of 1, and
        /// IsZero is the only way to detect an empty kernel.
        /// </summary>
        public int RadiusX { get { return Math.Max(1, SizeX / 2); } }
        public int RadiusY { get { return Math.Max(1, SizeY / 2); } }
        public int RadiusZ { get { return Math.Max(1, SizeZ / 2); } }
        public int MaxRadius { get { return Math.Max(RadiusX, Math.Max(RadiusY, RadiusZ)); } }
        public int MaxRadiusXY { get { return Math.Max(RadiusX, RadiusY); } }

        /// <summary>
        /// Returns the width sigma value in physical units.
        /// </summary>
        public double SigmaX { get { return SizeToSigma(SizeX); } }

        /// <summary>
        /// Returns the height sigma value in physical units.
        /// </summary>
        public double SigmaY { get { return SizeToSigma(SizeY); } }

        /// <summary>
        /// Returns the depth sigma value in physical units.
        /// </summary>
        public double SigmaZ { get { return SizeToSigma(SizeZ); } }

        public KernelSize(int all)
        {
            if (all < 0)
                throw new ArgumentOutOfRangeException("The argument is lower than the minimum kernel size of 0");

            SizeX = all;
            SizeY = all;
            SizeZ = all;
        }

        public KernelSize(int w, int h, int d)
        {
            if (w < 0 || h < 0 || d < 0)
                throw new ArgumentOutOfRangeException("The argument is lower than the minimum kernel size of 0");

            SizeX = w;
            SizeY = h;
            SizeZ = d;
        }

        public static KernelSize FromRadius(PixelSize pixelSize, double radius)
        { return FromDiameter(pixelSize, radius * 2.0); }

        public static KernelSize FromDiameter(PixelSize pixelSize, double diameter)
        {
            // The diameter is rounded up to whole pixels per axis and clamped to 1..512; for
            // example, a diameter of 2.5 with pixel size 1 gives 3.
            int sizeX = Math.Max(1, Math.Min(MaxKernelSize, (int)Math.Ceiling(diameter / pixelSize.X)));
            int sizeY = Math.Max(1, Math.Min(MaxKernelSize, (int)Math.Ceiling(diameter / pixelSize.Y)));
            int sizeZ = Math.Max(1, Math.Min(MaxKernelSize, (int)Math.Ceiling(diameter / pixelSize.Z)));

            return new KernelSize(sizeX, sizeY, sizeZ);
        }

        /// <summary>
        /// Converts the given sigma value to the pixel radius of a Gaussian kernel.
        /// </summary>
        /// <remarks>
        /// Sigma values will be converted as unit-less values. This may lead to anisotropies with 3D data.
        /// </remarks>
        /// <param name="sigma"></param>
        /// <returns></returns>
        public static KernelSize FromSigma(double sigma)
        {
            // The size is rounded up, so for example a sigma of 2 gives 9 and Math.Ceiling leaves
            // it at 9.
            return new KernelSize((int)Math.Ceiling(SigmaToSize(sigma)));
        }

        /// <summary>
        /// Converts the given sigma value to the pixel radius of a Gaussian kernel.
        /// </summary>
        /// <remarks>
        /// Sigma values will be converted using the physical pixel size.
        /// </remarks>
        /// <param name="sigma"></param>
        /// <returns></returns>
        public static KernelSize FromSigma(PixelSize pixelSize, double sigma)
        {
            // Scaling is relative to the smallest pixel dimension, so the finest axis gets the
            // full size and coarser axes get proportionally fewer pixels.
            double stdSize = pixelSize.Minimum;
            double scaleX = stdSize / pixelSize.X;
            double scaleY = stdSize / pixelSize.Y;
            double scaleZ = stdSize / pixelSize.Z;

            double size = SigmaToSize(sigma);
            // Each axis is clamped to at least 1 before rounding up, and unlike FromDiameter there
            // is no upper limit of 512.
            int sizeX = (int)Math.Ceiling(Math.Max(1, Math.Min(int.MaxValue, scaleX * size)));
            int sizeY = (int)Math.Ceiling(Math.Max(1, Math.Min(int.MaxValue, scaleY * size)));
            int sizeZ = (int)Math.Ceiling(Math.Max(1, Math.Min(int.MaxValue, scaleZ * size)));

            return new KernelSize(sizeX, sizeY, sizeZ);
        }

        /// <summary>
        /// Converts the given radius sigma value in pixels into the mask size of a Gaussian kernel.
        /// </summary>
        /// <remarks>
        /// Sigma values will be converted as unit-less values. This may lead to anisotropies with 3D data.
        /// </remarks>
        public static double SigmaToSize(double sigma)
        {
            if (sigma <= 0.5)
            {
                return 1;
            }
            else
            {
                // This is the inverse of SizeToSigma; for example, a sigma of 1.1 gives ((0.3 /
                // 0.3) + 1) * 2 + 1 = 5.
                return (((sigma - 0.8) / 0.3) + 1) * 2 + 1;
            }
        }

        /// <summary>
        /// Converts the given number of pixels into a sigma value for a Gaussian kernel.
        /// </summary>
        /// <remarks>
        /// Sigma values will be converted as unit-less values. This may lead to anisotropies with 3D data.
        /// </remarks>
        public static double SizeToSigma(double size)
        {
            if (size <= 1)
            {
                return 0.5;
            }
            else
            {
                // For example, a size of 5 gives 0.3 * (2 - 1) + 0.8 = 1.1; sizes of 1 or less are
                // pinned to 0.5, which is the same cut-off SigmaToSize uses.
                return 0.3 * ((size - 1) * 0.5 - 1) + 0.8;
            }
        }

        /// <summary>
        /// Converts a legacy kernel size argument to the diameter over sigma ratio of the kernel size with:
        /// <code>legacyDiameter = 6 * sigma</code>
        /// <para>
        /// A legacy kernel size argument is defined by the equation above and corresponds to diameter over sigma ratio.
        /// </para>
        /// <para>
        /// For a given pixel size, the equation is solved as follows:
        /// <code>diameter = sigma * ((legacyDiameter / (6 * pixelSize)) * 4 + 2) + pixelSize</code>
        /// </para>
        /// </summary>
        public static double LegacyDiameterToDiameterOverSigma(double size, PixelSize pixelSize)
        {
            double pixelSizeMin = pixelSize.Minimum;

            // A legacy diameter of six times sigma, divided by the minimum pixel size, gives the
            // sigma in pixels, and then the same formula as SigmaToSize is applied and scaled back
            // to physical units.
            double legacy_kernel_size = size / (6.0 * pixelSizeMin);
            if (legacy_kernel_size <= 0.5)
            {
                return pixelSizeMin;
            }
            else
            {
                return ((((legacy_kernel_size - 0.8) / 0.3) + 1) * 2.0 + 1) * pixelSizeMin;
            }
        }

        /// <summary>
        /// Converts a legacy kernel size argument to the diameter over radius ratio of the kernel size with:
        /// <code>legacyDiameter = 6 * sigma = 3 * radius</code>
        /// <para>
        /// A legacy kernel size argument is defined by the equation above and corresponds to diameter over ratio.
        /// </para>
        /// <para>
        /// For a given pixel size, the equation is solved as follows:
        /// <code>diameter = radius * 2  = (int)((legacyDiameter / pixelSize - 1) / 2) * 2 * pixelSize</code>
        /// </para>
        /// </summary>
        public static double LegacyDiameterToDiameterOverRadius(double size, PixelSize pixelSize)
        {
            double pixelSizeMin = pixelSize.Minimum;
            // The integer cast truncates before the division by two, and the result is at least
            // one radius step; for example, a size of 10 with pixel size 1 gives (int)9 / 2 = 4,
            // so the result is 8.
            return Math.Max(1, (int)(size / pixelSizeMin - 1) / 2) * 2.0 * pixelSizeMin;
        }

    }
}
