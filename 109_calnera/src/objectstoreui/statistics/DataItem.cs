/*
 * Plain data holders for statistics plots: points with an id and color, groups of such points, and
 * a numeric range with validity checks.
 */
using calnera.objectstore.styles;

namespace calnera.objectstoreui.statistics
{
    public class DataItem
    {
        public long Id = -1;
        public double X;
        public double Y;
        public StyleColor Color = StyleColor.Invalid;
    };

    public class DataGroup
    {
        public long Id = -1;
        public DataItem[] Items;
        public StyleColor Color = StyleColor.Invalid;
    };

    public struct DataRange
    {
        public double Min;
        public double Max;
        public double Diff { get { return Max - Min; } }

        public static bool IsValidNumber(double d)
        {
            if (double.IsNaN(d)) return false;
            if (double.IsInfinity(d)) return false;
            return true;
        }

        /// <summary>
        /// Requires finite Min and Max with Max strictly above Min, so Min 2 and Max 2 is invalid.
        /// </summary>
        public bool IsValid { get {
                if (!IsValidNumber(Min)) return false;
                if (!IsValidNumber(Max)) return false;
                if (Diff <= 0) return false;
                return true;
        } }

        /// <summary>
        /// Inclusive at both ends and false for NaN; a range of 0 to 1 contains both 0 and 1.
        /// </summary>
        public bool Contains(double value)
        {
            if (double.IsNaN(value)) return false;
            if (value < Min) return false;
            if (value > Max) return false;
            return true;
        }

        public static DataRange Invalid =
            new DataRange() {  Min = double.NaN, Max = double.NaN};
    };
};
