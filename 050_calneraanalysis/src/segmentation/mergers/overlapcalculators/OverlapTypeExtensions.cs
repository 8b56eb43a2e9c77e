/*
 * Classifies OverlapType values by kind (overlapping or touching) and by axis (X, Y or Z).
 */
namespace calnera.analysis.segmentation.mergers.overlapcalculators
{
    public static class OverlapTypeExtensions
    {
        public static bool IsOverlapping(this OverlapType type)
        {
            switch (type)
            {
                case OverlapType.OverlappingXAxis:
                case OverlapType.OverlappingYAxis:
                case OverlapType.OverlappingZAxis:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsTouching(this OverlapType type)
        {
            // Any value not in the overlapping set counts as touching, including values not listed
            // in IsOverlapping.
            return !type.IsOverlapping();
        }

        public static bool IsXAxis(this OverlapType type)
        {
            return type == OverlapType.OverlappingXAxis || type == OverlapType.TouchingXAxis;
        }
        public static bool IsYAxis(this OverlapType type)
        {
            return type == OverlapType.OverlappingYAxis || type == OverlapType.TouchingYAxis;
        }
        public static bool IsZAxis(this OverlapType type)
        {
            return type == OverlapType.OverlappingZAxis || type == OverlapType.TouchingZAxis;
        }
    }
}
