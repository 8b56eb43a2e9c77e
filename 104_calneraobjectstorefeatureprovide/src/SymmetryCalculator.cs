using calnera.ImageAbstraction;
using calnera.objectstore.geometry;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Adds, for every pixel of the mask, the complex value (r / maxRadius)^radial · e^(i·angular·θ)
    /// around the centroid (in physical units) to the statistics, weighted by the pixel's intensity
    /// when an image buffer is given and by 1 (shape) otherwise.
    /// </summary>
    internal partial class SymmetryCalculator<TPixelType>
    {
        public unsafe void ComputeSymmetry(int radialDependency, int angularDependency, SymmetryStatistics statistics, CenterFeature centroid, double maxRadius, PixelSize pixelSize, RegionMask regionMask, Bounds2D bounds, ImageBuffer imageBuffer)
        {
            if (regionMask == null || regionMask.IsEmpty)
                return;

            // The buffer holds the mask bounds from its first pixel on, one row per buffer width.
            TPixelType* pixels = imageBuffer != null ? (TPixelType*)imageBuffer.DataPtr : null;
            var stride = imageBuffer != null ? imageBuffer.Width : 0;

            foreach (var (x, y) in regionMask.Points())
            {
                var weight = 1.0;
                if (pixels != null)
                {
                    int bx = x - bounds.X1, by = y - bounds.Y1;
                    if (bx < 0 || by < 0 || bx >= stride || by >= imageBuffer.Height)
                        continue;
                    weight = pixels[(long)by * stride + bx].AverageGrayValue;
                }

                var dx = (x - centroid.PixelX) * pixelSize.X;
                var dy = (y - centroid.PixelY) * pixelSize.Y;

                // A radius of 0 (single pixel object) leaves only the angular part.
                var r = maxRadius > 0 ? Math.Sqrt(dx * dx + dy * dy) / maxRadius : 0.0;
                var magnitude = radialDependency == 0 ? 1.0 : Math.Pow(r, radialDependency);
                var phase = angularDependency * Math.Atan2(dy, dx);

                // The pixel on the centroid has no direction: with an angular dependency it adds
                // its weight but no value.
                if (angularDependency != 0 && dx == 0 && dy == 0)
                    magnitude = 0;

                var real = magnitude * Math.Cos(phase);
                var imaginary = magnitude * Math.Sin(phase);

                statistics.RealSum += weight * real;
                statistics.RealSquaredSum += weight * real * real;
                statistics.ImaginarySum += weight * imaginary;
                statistics.ImaginarySquaredSum += weight * imaginary * imaginary;
                statistics.WeightSum += weight;
            }
        }
    }
}
