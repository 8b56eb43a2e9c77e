namespace calnera.objectstore.featureprovider.utils
{
    /// <summary>
    /// Sizes of the values the cached feature results are written with.
    /// </summary>
    internal static class CalculationHelper
    {
        /// <summary>A double takes 8 bytes in a cache entry.</summary>
        public const int DoubleSize = sizeof(double);
    }
}
