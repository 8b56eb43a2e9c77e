/*
 * Maps a level in 0..1 to the split sensitivity 1 - log_b(level·(b-1) + 1) and back: level 0 gives
 * 1, level 1 gives 0, and sensitivity 0.5 with b 100 gives level 9/99.
 */
using System;

namespace calnera.analysis.utils
{
    public static class SplitSensitivityConverter
    {
        public static double ToSplitSensitivity(double level, double conversionBase = 100)
        {
            return 1.0 - (Math.Log((level * (conversionBase - 1.0)) + 1.0, conversionBase));
        }

        public static double ToLevel(double splitSensitivity, double conversionBase = 100)
        {
            return (Math.Pow(conversionBase, 1.0 - splitSensitivity) - 1.0) / (conversionBase - 1.0);
        }
    }
}
