/*
 * Plain data holder pairing an id and a name with an ObjectBounds.
 */
using calnera.objectstore.geometry;

namespace calnera.objectstore
{
    public class FreeSpot
    {
        
        public long Id { get; set; }
        public string Name { get; set; }
        public ObjectBounds Bounds { get; set; }

    }
}
