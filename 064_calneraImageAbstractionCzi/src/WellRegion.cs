/*
 * Holds a region's name and id, an index that starts at -1, and an optional parent.
 */
namespace calnera.ImageAbstraction.Czi;

internal class WellRegion
{
    public string name;

    public string id;

    public int idx = -1;

    public WellRegion parent = null;
}
