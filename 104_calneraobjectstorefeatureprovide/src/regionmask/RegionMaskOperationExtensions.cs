namespace calnera.objectstore.regionmask
{
    /// <summary>
    /// The region mask operations in the call form the feature descriptors use (mask.ZProjection()).
    /// </summary>
    internal static class RegionMaskOperationExtensions
    {
        public static RegionMask ZProjection(this RegionMask3D mask)
        {
            return RegionMaskOperations3D.ZProjection(mask);
        }

        public static RegionMask FillInclusions(this RegionMask mask)
        {
            return RegionMaskOperations.FillInclusions(mask);
        }
    }
}
