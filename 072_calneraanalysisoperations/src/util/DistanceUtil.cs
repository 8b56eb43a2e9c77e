namespace calnera.analysisoperations.util
{
    using System;

    /// <summary>
    ///   @brief Some distance utility methods
    /// </summary>
    public class DistanceUtil
    {
        /// <summary>
        ///   @brief  Gets the distance that should be used if no distance was specified by the user
        ///   @param  pixelSize  pixel size
        ///   @return limited distance
        /// </summary>
        public static double GetDefaultDistance(double pixelSize)
        {
            // The first loop scales small values up into [1, 10) and the second scales everything
            // down below 1.
            var distance = pixelSize * 20;
            var multiplier = 1d;
            while (distance < 1d)
            {
                distance *= 10;
                multiplier /= 10;
            }

            while (distance >= 1d)
            {
                distance /= 10;
                multiplier *= 10;
            }

            // This brings the value back to one leading digit before rounding, and the multiplier
            // compensates.
            if (distance != 1)
            {
                distance *= 10;
                multiplier /= 10;
            }
            distance = Math.Round(distance);
            distance *= multiplier;
            return distance;
        }
    }
}
