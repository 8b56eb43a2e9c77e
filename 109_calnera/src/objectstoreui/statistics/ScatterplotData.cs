/*
 * Plain data holders: a base class with a width, a height, axis ranges and scales, and two
 * subclasses that hold per-key item arrays or group arrays.
 */
using System.Collections.Generic;

namespace calnera.objectstoreui.statistics
{
    public abstract class ScatterplotData
    {
        public int Width;
        public int Height;
        public DataRange RangeX;
        public DataRange RangeY;
        public double ScaleX;
        public double ScaleY;
    }

    public class ScatterplotItemData : ScatterplotData
    {
        public Dictionary<int, DataItem[]> Items;
    }

    public class ScatterPlotGroupData : ScatterplotData
    {
        public double MaxTimeX;
        public Dictionary<int, DataGroup[]> Groups;
    }
}
