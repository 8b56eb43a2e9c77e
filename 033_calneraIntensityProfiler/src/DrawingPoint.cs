/*
 * Holds a point's X and Y values with four flags for maximum and minimum cutoffs per axis; a new
 * point starts at zero with every flag false.
 */
namespace calnera.IntensityProfiler
{
	class DrawingPoint
    {
        public DrawingPoint()
        {
            Xval = 0.0;
            Yval = 0.0;
            XcutOffMax = false;
            XcutOffMin = false;
            YcutOffMax = false;
            YcutOffMin = false;
        }
        public double Xval { get; set; }
        public double Yval { get; set; }
        /// <summary>
        /// Nothing in this class sets these flags from the values, so callers must keep them
        /// consistent.
        /// </summary>
        public bool XcutOffMax { get; set; }
        public bool XcutOffMin { get; set; }
        public bool YcutOffMax { get; set; }
        public bool YcutOffMin { get; set; }

    }
}
