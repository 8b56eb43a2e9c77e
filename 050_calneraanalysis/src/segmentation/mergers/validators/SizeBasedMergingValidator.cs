/*
 * Blocks merges that would make an object too large in any plane. Initialize converts
 * MaximumObjectSize into a voxel count per plane: an area of 50 with 0.5 × 0.5 pixels gives 50 /
 * 0.25 = 200. It also resets a cache of per-plane voxel counts that Finish drops, so Initialize
 * must run before either check. A mask takes part in merging only if none of its planes exceeds
 * the threshold. Two masks may merge only if their counts together stay within it on every shared
 * plane.
 */
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;


namespace calnera.analysis.segmentation.mergers.validators
{
    public class SizeBasedMergingValidator : MergingValidator
    {
        private SizeBasedMergingSettings m_settings = new SizeBasedMergingSettings();
        private Dictionary<RegionMask, long> m_regionMaskVoxelCount;
        private double m_sizeThreshold = 1.0;

        public override bool IsMultiThreadingSafe
        {
            get { return false; } // because of m_regionMaskVoxelCount
        }

        public UnitSetting MaximumObjectSize
        {
            get { return m_settings.MaximumObjectSize; }
            set
            {
                if (MaximumObjectSize != value)
                {
                    m_settings.MaximumObjectSize = value;
                }
            }
        }

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return RegionMaskWorkingComplexity;
        }

        public override void Initialize()
        {
            PixelSize pixelSize = Request.InputVoxelStorage.Extent.PixelSize;
            m_sizeThreshold = UnitConverter.GetArea(MaximumObjectSize) / (pixelSize.X * pixelSize.Y);
            m_regionMaskVoxelCount = new Dictionary<RegionMask, long>();
        }

        public override void Finish()
        {
            m_regionMaskVoxelCount = null;
        }

        protected long GetVoxelCount(RegionMask mask)
        {
            // Counts are cached per plane mask, since the same planes are queried again across
            // candidate pairs.
            if (!m_regionMaskVoxelCount.TryGetValue(mask, out long count))
            {
                count = mask.GetVoxelCount();
                m_regionMaskVoxelCount[mask] = count;
            }
            return count;
        }

        public override bool ApplicableForMerging(RegionMask3D mask)
        {
            for (int z = mask.Z1; z <= mask.Z2; ++z)
            {
                if (GetVoxelCount(mask.GetRegionMask(z)) > m_sizeThreshold) return false;
            }
            return true;
        }

        public override bool MergeAllowed(RegionMask3D maskA, RegionMask3D maskB)
        {
            // Only planes that both masks cover are summed; masks with no common plane are
            // allowed.
            int z1 = Math.Max(maskA.Z1, maskB.Z1);
            int z2 = Math.Min(maskA.Z2, maskB.Z2);
            for (int z = z1; z <= z2; ++z)
            {
                if ((GetVoxelCount(maskA.GetRegionMask(z)) + GetVoxelCount(maskB.GetRegionMask(z))) > m_sizeThreshold) return false;
            }
            return true;
        }

        private class SizeBasedMergingSettings
        {
            public UnitSetting MaximumObjectSize = new() { Type = UnitType.Area, Value = 1.0 };
        }
    }
}
