/*
 * Builds and caches 16-bit gray lookup tables that map each input level 0..65535 through a
 * Low/High window and a gamma curve. Gray16TransformationTable builds its array on the first read
 * of Values. InvalidateTable throws the array away; the base class setters for Low, High and Gamma
 * call it, so the next read rebuilds the table. Levels up to the Low level become 0, levels from
 * the High level up become 65535, and the levels in between follow a line, a power curve or a
 * toe-adjusted curve, chosen by Gamma. Gray16TransformationTableCache shares instances keyed by
 * the three values and keeps at most ten.
 */
using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Lookup table to convert from 16-bit to 16-bit.
    /// </summary>
    public class Gray16TransformationTable : GrayTransformationTable
    {
        /// <summary>
        /// Cached 65536-entry table; null until the first read and again after each invalidation.
        /// </summary>
        private ushort[] values;

        /// <summary>
        /// Initializes a new instance from the specified definition.
        /// </summary>
        /// <param name="low">The lower end of the input range.</param>
        /// <param name="high">The upper end of the input range.</param>
        /// <param name="gamma">The gamma value that defines the slope of the transition between low and high.</param>
        public Gray16TransformationTable(double low, double high, double gamma)
            : base(low, high, gamma)
        {
        }

        /// <summary>
        /// Gets the lookup table.
        /// </summary>
        public ushort[] Values
        {
            // Builds the table only when it is null and returns the cached array itself, so writes
            // into it are seen by later readers until the next invalidation.
            get
            {
                if (values == null)
                {
                    values = Calculate(65536);
                }
                return values;
            }
        }

        /// <summary>
        /// Called by the base class whenever Low, High or Gamma changes; clearing the field makes
        /// the next Values read rebuild the table.
        /// </summary>
        protected override void InvalidateTable()
        {
            values = null;
        }

        /// <summary>
        /// Low and High are fractions of maxLevel: with Low 0.25 and High 0.75, low is
        /// (int)16383.75 = 16383, high is (int)49151.25 = 49151 and dac is 16383.75.
        /// </summary>
        private ushort[] Calculate(int range)
        {
            ushort[] dest = new ushort[range];

            int maxLevel = range - 1;
            // Truncated and then clamped to 0..maxLevel, so the fill loops stay inside dest even
            // when Low or High lie outside 0..1.
            int low = Math.Min(Math.Max((int)(Low * maxLevel), 0), maxLevel);
            int high = Math.Min(Math.Max((int)(High * maxLevel), 0), maxLevel);
            // Unrounded start of the window, subtracted from each index so the curve starts at the
            // exact Low position rather than at its truncated level.
            double dac = Low * maxLevel;
            double gamma = Gamma;

            {
                int i = 0;
                // Zero-fills up to and including low; the transition loop rewrites dest[low]
                // whenever low is below high.
                while (i <= low)
                {
                    dest[i] = (ushort)0;
                    i++;
                }
            }
            // Runs after the zero fill, so when High is at or below Low the entries from high
            // through low end up at maxLevel.
            for (int i = high; i < range; ++i)
            {
                dest[i] = (ushort)maxLevel;
            }

            // When this is 0, low equals high and no transition loop runs, so mul simply keeps its
            // default of 1.0.
            float range1 = (float)(High - Low);
            if (gamma == 1.0)
            {
                // line fit
                double mul = 1.0;
                if (range1 != 0)
                    mul = 1.0f / range1;

                // In the linear case mul is 1/range1 without maxLevel, so d is already an output
                // level: with the window above mul is 2, and index 32767 gives 2 × 16383.25 =
                // 32766.5, stored as 32767.
                for (int i = low; i < high; ++i)
                {
                    double d = mul * (i - dac);
                    if (d > maxLevel)
                        d = maxLevel;
                    if (d < 0)
                        d = 0;
                    // The cast truncates and d is never negative here, so adding 0.5 rounds to the
                    // nearest level.
                    dest[i] = (ushort)(d + 0.5);
                }
            }
            else
            {
                double mul = 1.0;
                // In both gamma branches mul also divides by maxLevel, so d runs from 0 at Low to
                // 1 at High, and each curve scales it back to levels.
                if (range1 != 0)
                    mul = 1.0 / (maxLevel * range1);
                // gamma line fit
                if (gamma < 1)
                {
                    // ToeSlopeAdjustment with approximation.
                    double param = GetParameterForToeSlopeAdjustment(gamma);  //  (a - 1)
                    // Scale makes d = 1 land on maxLevel: for gamma 0.5 the parameter is 224, (224
                    // + 1)^0.5 − 1 = 14, and scale is 65535 / 14, about 4681.
                    double scale = maxLevel / (Math.Pow(param + 1, gamma) - 1);
                    for (int i = low; i < high; ++i)
                    {
                        double d = mul * (i - dac);
                        if (d < 0.0)
                            d = 0;
                        // The result is 0 at d = 0 and maxLevel at d = 1; negative d was clamped
                        // first, so the base of the power is at least 1.
                        double result = scale * (Math.Pow(param * d + 1, gamma) - 1);
                        if (result > maxLevel)
                            result = maxLevel;
                        if (result < 0.0)
                            result = 0;
                        dest[i] = (ushort)(result + 0.5);
                    }
                }
                else
                {
                    for (int i = low; i < high; ++i)
                    {
                        double d = mul * (i - dac);
                        if (d < 0.0)
                            d = 0;
                        // Plain power curve: d = 0.5 with gamma 2 gives 65535 × 0.25 = 16383.75,
                        // stored as 16384.
                        double result = maxLevel * Math.Pow(d, gamma);
                        if (result > maxLevel)
                            result = maxLevel;
                        if (result < 0)
                            result = 0;
                        dest[i] = (ushort)(result + 0.5);
                    }
                }
            }
            return dest;
        }
    }

    /// <summary>
    /// Thread-safe cache for Gray16TransformationTable objects.
    /// </summary>
    public class Gray16TransformationTableCache : Collection<Gray16TransformationTable>
    {
        /// <summary>
        /// Private, so the only instance is the one that Lazy creates behind Instance.
        /// </summary>
        private Gray16TransformationTableCache()
        {
        }

        public static Gray16TransformationTableCache Instance
        {
            get { return Lazy.Value; }
        }

        /// <summary>
        /// Lazy in its default mode creates exactly one instance even when several threads reach
        /// Instance first.
        /// </summary>
        private static readonly Lazy<Gray16TransformationTableCache> Lazy = new Lazy<Gray16TransformationTableCache>(() =>
        {
            return new Gray16TransformationTableCache();
        });

        /// <summary>
        /// Limit on held tables; GetItem removes the oldest-added entry once an Add pushes Count
        /// past it.
        /// </summary>
        private const int MaxCache = 10;
        /// <summary>
        /// Held across the scan, the insertion and the trim in GetItem, so they act as one step.
        /// </summary>
        private readonly object accessLock = new object();

        /// <summary>
        /// Gets a Gray16TransformationTable for the specified parameters.
        /// </summary>
        /// <remarks>
        /// Entries are cached and reused if the parameters are equal. The cache is limited to 10 entries.
        /// </remarks>
        public Gray16TransformationTable GetItem(double low, double high, double gamma)
        {
            Gray16TransformationTable retVal;
            int i;

            lock (accessLock)
            {
                // Linear scan with Match, which compares all three values within 0.00001; a hit
                // does not reorder the list, so eviction follows insertion order rather than use.
                for (i = 0; i < Count; ++i)
                {
                    if ((this[i] != null) && this[i].Match(low, high, gamma))
                        return this[i];
                }

                // The table is not computed here; the first read of Values builds the 65536
                // entries.
                retVal = new Gray16TransformationTable(low, high, gamma);

                Add(retVal);

                if (this.Count > MaxCache)
                {
                    // Index 0 is the oldest addition, so the eleventh distinct request evicts the
                    // first one.
                    RemoveAt(0);
                }
            }
            // The returned table is shared, so setting Low, High or Gamma on it changes the cached
            // entry and what later lookups match.
            return retVal;
        }
    }
}
