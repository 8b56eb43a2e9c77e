/*
 * Bundles the parameters of one AdvancedObjectModification run and classifies modification kinds
 * with three extension methods. Each method is a switch that lists a few kinds and sends every
 * other kind to its default arm, so a new enum member inherits that default answer.
 */
namespace calnera.objectstore.regionmask
{
    public class AdvancedObjectModificationSettings
    {
        public AdvancedObjectModification Modification { get; init; }
        public int StepsX { get; init; }
        public int StepsY { get; init; }
        public int StepsZ { get; init; }
        public long? MinimumInclusionSize { get; init; }
        public long? MaximumInclusionSize { get; init; }
        public StructuringElement Shape { get; init; }
        public SkeletonLUT SkeletonType { get; init; }
        public bool PerformPlaneWise { get; init; }
    }

    public static class AdvancedObjectModificationExtensions
    {
        public static bool UsesSteps(this AdvancedObjectModification modification)
        {
            // Every kind not listed here gets true, so a new kind that takes no step counts must
            // be added to this switch.
            return modification switch
            {
                AdvancedObjectModification.FillInclusions => false,
                AdvancedObjectModification.ExtractInclusions => false,
                AdvancedObjectModification.Skeleton => false,
                _ => true,
            };
        }

        public static bool ResultsInUnconnectedComponents(this AdvancedObjectModification modification)
        {
            // Unlisted kinds get false in this switch and in the next one, so both need a look
            // when a kind is added.
            return modification switch
            {
                AdvancedObjectModification.ExtractInclusions => true,
                AdvancedObjectModification.Erosion => true,
                AdvancedObjectModification.Opening => true,
                _ => false,
            };
        }

        public static bool ResultsInOverlappingObjects(this AdvancedObjectModification modification)
        {
            return modification switch
            {
                AdvancedObjectModification.FillInclusions => true,
                AdvancedObjectModification.Dilation => true,
                AdvancedObjectModification.Closing => true,
                _ => false,
            };
        }
    }
}
