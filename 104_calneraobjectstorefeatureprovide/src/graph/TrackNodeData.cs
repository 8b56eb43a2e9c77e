/*
 * Plain data record: X, Y, Z coordinates, a Frame number and T.
 */
namespace calnera.objectstore.featureprovider.graph
{
    public class TrackNodeData
    {
        public double X;
        public double Y;
        public double Z;
        public int Frame;
        public double T;
    }
}
