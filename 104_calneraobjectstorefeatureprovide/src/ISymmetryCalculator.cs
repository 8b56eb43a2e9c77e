using System.Linq;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Computes a symmetry measure of one segment by splitting its mask into radial and angular
    /// divisions around a chosen centre.
    /// </summary>
    internal interface ISymmetryCalculator
    {
        /// <summary>
        /// Compute the symmetry feature.
        /// </summary>
        /// <param name="radialDependency">The number of radial division of the object mask.</param>
        /// <param name="angularDependency">The number of angular divisions of the object mask.</param>
        /// <param name="statistics">The statistics class to write the results to.</param>
        /// <param name="centroid">The centroid position (depends on which feature has been used).</param>
        /// <param name="maxRadius">The maximum distance from the centroid position and any border pixel.</param>
        /// <param name="pixelSize">The size of a pixel.</param>
        /// <param name="regionMask">The segment mask.</param>
        /// <param name="bounds">The bounds of the segment.</param>
        /// <param name="imageBuffer">The requested image buffer.</param>
        void ComputeSymmetry(int radialDependency, int angularDependency, SymmetryStatistics statistics, CenterFeature centroid, double maxRadius, calnera.ImageAbstraction.PixelSize pixelSize, RegionMask? regionMask, Bounds2D bounds, ImageBuffer imageBuffer);
    }

    /// <summary>
    /// Types of pixel to consider.
    /// </summary>
    internal enum PointsToConsider
    {
        /// <summary>
        /// Selects which pixels of the mask are used: those inside it, those on its outline, or the
        /// outline with each pixel counted once.
        /// </summary>
        Inline,
        Outline,
        UniqueOutline
    }
}
