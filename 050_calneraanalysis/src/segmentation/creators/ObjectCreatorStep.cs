/*
 * Complete is -1, outside the range 0 to 2 used by Process, CloseHoles and Finalize.
 */
namespace calnera.analysis.segmentation.creators
{
    public static class ObjectCreatorStep
    {
        public const int Complete = -1;
        public const int Process = 0;
        public const int CloseHoles = 1;
        public const int Finalize = 2;
    }
}
