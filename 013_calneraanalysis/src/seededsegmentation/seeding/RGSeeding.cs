/*
 * Seeding that computes seeds with a SeedingLabeler configured from SRGSettings and runs them
 * through the strategy of SeedingBase. The resulting objects then pass a border filter and an
 * optional size filter.
 */
using calnera.analysis.core;
using calnera.analysis.regiongrowing;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

namespace calnera.analysis.seededsegmentation.seeding
{
    /// <summary>
    /// Seeding used by region growing operations.
    /// </summary>
    internal class RGSeeding : SeedingBase
    {
        /// <summary>
        /// Id of the method.
        /// </summary>
        public const string ID = "calnera.analysis.segmentation.seeding.rgseeding";

        private readonly BorderFilter m_borderFilter = null;
        private readonly ActiveSizeFilter m_sizeFilter = null;
        
        public RGSeeding(InputPort input, SRGSettings settings) : base(input)
        {
            Id = ID;
                               
            // Any seeding method other than NucleusBased gives false.
            bool nucleusBased = (settings.SeedingMethod == SeedingType.NucleusBased);

            Labeler = new SeedingLabeler(nucleusBased) { Connectivity = settings.Connectivity, SeedDetection = settings.SeedDetection };
            
            m_borderFilter = new BorderFilter();
            
            m_sizeFilter = new ActiveSizeFilter
            {
                Active = settings.SizeFilterActive,
                Size = settings.SizeFilter
            };
            
            // Replaces the single BorderFilter set by the base constructor. The size filter stays
            // in the chain even when inactive.
            ObjectFilter = CompoundObjectFilter.FromFilters([m_borderFilter, m_sizeFilter]);
            // The base constructor has already run, so this replaces the majority-based touching
            // calculator it installed.
            ObjectMerger.TouchingCalculator = new NoneOverlapCalculator();
        }
    }
}
