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

        public static RegionMask3D FillInclusions(this RegionMask3D mask, bool is2D, System.Threading.CancellationToken token)
        {
            return RegionMaskOperations3D.FillInclusions(mask, is2D, token);
        }

        public static RegionMask3D ExtractBorder(this RegionMask3D mask, bool in2D, System.Threading.CancellationToken token)
        {
            return RegionMaskOperations3D.ExtractBorder(mask, in2D, token);
        }

        public static RegionMask3D Dilation(this RegionMask3D mask, int stepsX, int stepsY, int stepsZ, System.Threading.CancellationToken token)
        {
            return RegionMaskOperations3D.Dilation(mask, stepsX, stepsY, stepsZ, token);
        }

        public static void Process2D(this RegionMask mask, int offsetX, int offsetY, int sizeX, int sizeY, System.Action<int, int> action)
        {
            calnera.objectstore.featureprovider.imagedata.RegionMaskIterator.Process2D(mask, offsetX, offsetY, sizeX, sizeY, action);
        }

        public static RegionMask Union(this RegionMask maskA, RegionMask maskB)
        {
            return RegionMaskOperations.Union(maskA, maskB);
        }
    }
}
