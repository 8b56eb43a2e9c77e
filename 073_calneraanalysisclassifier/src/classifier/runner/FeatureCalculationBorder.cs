/*
 * Holds the per-axis pixel margins that feature calculation needs around a region; Z stays zero
 * for 2D.
 */
namespace calnera.analysis.classifier.classifier.runner
{
    public class FeatureCalculationBorder
    {
        public int X { set; get; }
        public int Y { set; get; }
        public int Z { set; get; }

        public FeatureCalculationBorder(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
