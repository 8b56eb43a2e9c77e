using System;
using System.Globalization;
using System.Linq;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Offers conversion-functions for the Phases parameter of the SIM images.
    /// 
    /// Phases are stored as pairs of double values in "phase;SMcorr" format,
    /// where the pairs are separated by a space.
    /// </summary>
    public static class PhasesConverter
    {
        /// <summary>
        /// Converts the phases string to double array.
        /// </summary>
        /// <param name="value">The value in pairs of "phase;SMcorr" format separated by a space.</param>
        /// <returns></returns>
        public static double[][] ConvertPhasesStringToDoubleArray(string value)
        {
            // Null, empty or whitespace-only input gives null rather than an empty array.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // Contains e.g. "0.0114432;1.26475".
            var result = value.Trim().Split(' ').Select(pair =>
            {
                // split down to the double elements
                return pair.Split(';').Select(e => double.Parse(e, CultureInfo.InvariantCulture)).ToArray();
            });

            return result.ToArray();
        }

        /// <summary>
        /// Converts the phases array to string.
        /// </summary>
        /// <param name="phases">The phases array to convert in pairs of "phase;SMcorr" format.</param>
        /// <returns></returns>
        public static string ConvertPhasesArrayToString(double[][] phases)
        {
            // Pairs not of length two are silently dropped; for example {{0.5,1.2}} becomes
            // "0.5;1.2 ".
            var result = phases.Where(pair => pair.Length == 2)
                .Select(pair => pair[0].ToString(CultureInfo.InvariantCulture) + ";" + pair[1].ToString(CultureInfo.InvariantCulture));
            return string.Join(" ", result) + " ";
        }
    }
}
