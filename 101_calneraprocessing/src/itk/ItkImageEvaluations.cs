// ReSharper disable InconsistentNaming
// ReSharper disable NotAccessedField.Local
#pragma warning disable 169

namespace calnera.processing.itk;

/// <summary>
/// Result structs that native evaluators write into and ITKEvaluationsConverter reads back.
/// Sequential layout means field order and types have to match what the native side writes.
/// </summary>
internal class ItkImageEvaluations
{
    internal struct AdvancedNormalizationExtrema
    {
        public double dataMinimum;
        public double dataMaximum;
        public double lOGMinimum;
        public double lOGMaximum;
    };

    internal struct Extrema
    {
        public double minimum;
        public double maximum;
    };

    internal struct ExtremaAndThreshold
    {
        public double minimum;
        public double maximum;
        public double threshold;
    };

    /// <summary>
    /// bins points to binCount longs in native memory. The converter copies them into a managed
    /// array, and DeleteResult then passes the struct to the native histogram delete call.
    /// </summary>
    internal struct Histogram
    {
        public double minimum;
        public double maximum;
        public unsafe long* bins;
        public int binCount;
    };

    internal struct OrientedBoundingBox
    {
        public double originX;
        public double originY;
        public double originZ;
        public double longestVectorX;
        public double longestVectorY;
        public double longestVectorZ;
        public double middleVectorX;
        public double middleVectorY;
        public double middleVectorZ;
        public double shortestVectorX;
        public double shortestVectorY;
        public double shortestVectorZ;
    };

    internal struct Sphere
    {
        public double originX;
        public double originY;
        public double originZ;
        public double radius;
    };

    internal struct Statistics
    {
        public double minimum;
        public double maximum;
        public double mean;
        public double sum;
        public double standarddeviation;
        public double variance;
    };

    /// <summary>
    /// Field order (Edge right after Hole) differs from Texture2DFeatureType (Edge after Saddle),
    /// so the fields cannot be indexed by that enum's values; the converter reads them by name.
    /// </summary>
    internal struct Texture2DStatistics
    {
        public double SpotSum;
        public double SpotSquaredSum;
        public double HoleSum;
        public double HoleSquaredSum;
        public double EdgeSum;
        public double EdgeSquaredSum;
        public double RidgeSum;
        public double RidgeSquaredSum;
        public double ValleySum;
        public double ValleySquaredSum;
        public double SaddleSum;
        public double SaddleSquaredSum;
        public double BrightSum;
        public double BrightSquaredSum;
        public double DarkSum;
        public double DarkSquaredSum;
    };
}
