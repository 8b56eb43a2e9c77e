/*
 * Nullable limits for a Selection, X1 through T2; Selection.Clone copies each value into a new
 * instance rather than sharing one.
 */
using calnera.objectstore.geometry;

namespace calnera.objectstore
{
    public class SelectionBounds
    {
        public int? X1 { get; set; }
        public int? X2 { get; set; }
        public int? Y1 { get; set; }
        public int? Y2 { get; set; }
        public int? Z1 { get; set; }
        public int? Z2 { get; set; }
        public int? T1 { get; set; }
        public int? T2 { get; set; }
    }
}
