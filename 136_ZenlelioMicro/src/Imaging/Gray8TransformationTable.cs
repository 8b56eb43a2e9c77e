/*
 * Builds and caches 256-entry byte gray lookup tables using the same window-and-gamma mapping as
 * the 16-bit table, with 255 as the top level. Gray8TransformationTable computes its array on the
 * first read of Values and discards it in InvalidateTable, which the base setters call when Low,
 * High or Gamma changes. Gray8TransformationTableCache is a single lazily created instance. It
 * returns a held table whose three values match within 0.00001, or else adds a new one and drops
 * the oldest once more than ten are held.
 */
using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Lookup table to convert from 16-bit to 8-bit.
    /// </summary>
    public class Gray8TransformationTable : GrayTransformationTable
    {
        /// <summary>
        /// Initializes a new instance from the specified definition.
        /// </summary>
        /// <param name="low">The lower end of the input range.</param>
        /// <param name="high">The upper end of the input range.</param>
        /// <param name="gamma">The gamma value that defines the slope of the transition between low and high.</param>
        public Gray8TransformationTable(double low, double high, double gamma)
            :
                base(low, high, gamma)
        {
        }

        /// <summary>
        /// Null until the first read of Values and again after each invalidation.
        /// </summary>
        private byte[] values;

        /// <summary>
        /// Gets the lookup table.
        /// </summary>
        public byte[] Values
        {
            get
            {
                if (values == null)
                {
                    // Built at most once between invalidations; callers get the same array each
                    // time.
                    values = Calculate();
                }
                return values;
            }
        }

        /// <summary>
        /// Base class setters call this, so the next Values read computes the table with the new
        /// settings.
        /// </summary>
        protected override void InvalidateTable()
        {
            values = null;
        }

        /// <summary>
        /// Low 0.1 and High 0.9 give low = (int)25.5 = 25, high = (int)229.5 = 229 and dac = 25.5;
        /// entries 0..25 start at 0 and entries 229..255 at 255.
        /// </summary>
        private byte[] Calculate()
        {
            byte[] dest = new byte[256];

            int low = (int)Math.Max(Low * (double)byte.MaxValue, (double)0);
            int high = (int)Math.Max(High * (double)byte.MaxValue, (double)0);

            // Clamped after truncation, so out-of-range Low or High still yields indices within
            // 0..255.
            low = Math.Max(0, Math.Min(low, 255));
            high = Math.Max(0, Math.Min(high, 255));

            // Exact start of the window; subtracting it keeps the fractional offset that the
            // truncated low loses.
            double dac = Low * (double)byte.MaxValue;

            {
                int i = 0;
                while (i <= low)
                {
                    dest[i] = (byte)0;
                    i++;
                }
            }
            // Written after the zero run, so an inverted window (high at or below low) leaves the
            // overlap at 255.
            for (int i = high; i < 256; ++i)
            {
                dest[i] = (byte)255;
            }

            // When this is 0, low equals high and no transition index is written, so mul keeps its
            // default.
            double range1 = (High - Low);

            if (Gamma == 1.0)
            {
                // line fit
                double mul = 1.0;
                if (range1 != 0)
                    mul = 1.0 / range1;

                // Linear case: mul is 1/range1, so d is already in output levels; with the window
                // above mul is 1.25, and index 128 gives 1.25 × 102.5 = 128.125, stored as 128.
                for (int i = low; i < high; ++i)
                {
                    double d = mul * (i - dac);
                    if (d > byte.MaxValue)
                        d = byte.MaxValue;

                    if (d < 0)
                        d = 0;

                    // Adding 0.5 before the truncating cast rounds to the nearest level.
                    dest[i] = (byte)(d + 0.5);
                }
            }
            else
            {
                double mul = 1.0;
                if (range1 != 0)
                    mul = 1.0 / (byte.MaxValue * range1);

                // gamma line fit
                if (Gamma < 1)
                {
                    // ToeSlopeAdjustment with approximation.
                    double param = GetParameterForToeSlopeAdjustment(Gamma);  //  (a - 1)
                    // For gamma 0.5 the parameter is 224, so the denominator is 15 − 1 = 14 and
                    // scale is 255 / 14, about 18.2, which puts d = 1 at 255.
                    double scale = byte.MaxValue / (Math.Pow(param + 1, Gamma) - 1);
                    for (int i = low; i < high; ++i)
                    {
                        double d = mul * (i - dac);
                        if (d < 0.0)
                            d = 0;

                        // Negative d is clamped first, so the base of the power is at least 1 and
                        // the result starts at 0.
                        double result = scale * (Math.Pow(param * d + 1, Gamma) - 1);
                        if (result > byte.MaxValue)
                            result = byte.MaxValue;
                        if (result < 0.0)
                            result = 0;

                        dest[i] = (byte)(result + 0.5);
                    }
                }
                else
                {
                    for (int i = low; i < high; ++i)
                    {
                        // Gamma above 1 with the same window and gamma 2: index 128 gives d =
                        // 102.5 / 204 ≈ 0.5025 and 255 × 0.2525 ≈ 64.4, stored as 64.
                        double result = byte.MaxValue * Math.Pow(Math.Max(0.0, mul * (i - dac)), Gamma);
                        if (result > byte.MaxValue)
                            result = byte.MaxValue;
                        if (result < 0)
                            result = 0;

                        dest[i] = (byte)(result + 0.5);
                    }
                }
            }
            return dest;
        }
    }

    /// <summary>
    /// Thread-safe cache for Gray8TransformationTable objects.
    /// </summary>
    public class Gray8TransformationTableCache : Collection<Gray8TransformationTable>
    {
        /// <summary>
        /// Private, so the Lazy field creates the only instance.
        /// </summary>
        private Gray8TransformationTableCache()
        {
        }

        public static Gray8TransformationTableCache Instance
        {
            get { return Lazy.Value; }
        }

        /// <summary>
        /// Lazy in its default mode creates the instance exactly once even under concurrent first
        /// access.
        /// </summary>
        private static readonly Lazy<Gray8TransformationTableCache> Lazy = new Lazy<Gray8TransformationTableCache>(() =>
        {
            return new Gray8TransformationTableCache();
        });

        /// <summary>
        /// Limit on held tables, enforced by trimming after each Add in GetItem.
        /// </summary>
        private const int MaxCache = 10;
        private readonly object accessLock = new object();

        /// <summary>
        /// Gets a Gray8TransformationTable for the specified parameters.
        /// </summary>
        /// <remarks>
        /// Entries are cached and reused if the parameters are equal. The cache is limited to 10 entries.
        /// </remarks>
        public Gray8TransformationTable GetItem(double low, double high, double gamma)
        {
            Gray8TransformationTable retVal;
            int i;

            // Scan, insertion and trim happen under this lock as one step.
            lock (accessLock)
            {
                for (i = 0; i < Count; ++i)
                {
                    // A hit returns the shared instance and leaves the order unchanged, so
                    // frequently used tables can still be evicted.
                    if ((this[i] != null) && this[i].Match(low, high, gamma))
                        return this[i];
                }

                // Values is not computed here; the first reader triggers the 256-entry build.
                retVal = new Gray8TransformationTable(low, high, gamma);

                Add(retVal);

                if (this.Count > MaxCache)
                {
                    // Removes the oldest-added table; the caller that received it keeps a working
                    // instance.
                    RemoveAt(0);
                }
            }
            return retVal;
        }
    }
}
