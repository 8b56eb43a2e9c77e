using System;

namespace Colocalization.data
{
    /// <summary>
    /// Holds the results of a colocalization analysis.
    /// </summary>
    /// <remarks>
    /// To create a new statistic of an existing data set use the static <see cref="Calculate"/> method.
    /// </remarks>
    internal struct ColocStatistics
    {
        #region Raw statistics

        /// <summary>
        /// Number of voxels, considering the 2D bit depth histogram only, as a long integer.
        /// </summary>
        public long count;

        /// <summary>
        /// Number of voxels in the first channel, considering the 2D bit depth histogram only, as a long integer.
        /// </summary>
        public long countX;

        /// <summary>
        /// Number of voxels in the second channel, considering the 2D bit depth histogram only, as a long integer.
        /// </summary>
        public long countY;

        /// <summary>
        /// Number of voxels in both channels, considering the 2D bit depth histogram only, as a long integer.
        /// </summary>
        public long countXY;

        /// <summary>
        /// Sum of intensities in the first channel.
        /// </summary>
        public long sumX;

        /// <summary>
        /// Sum of intensities in the second channel.
        /// </summary>
        public long sumY;

        /// <summary>
        /// &Sigma; (Ch1*Ch2) as per <b>Manders' Overlap Coefficient</b>
        /// </summary>
        public long overlap_sumXY; 

        /// <summary>
        /// &Sigma; (Ch1*Ch1) as per <b>Manders' Overlap Coefficient</b>
        /// </summary>
        public long overlap_sumXX;

        /// <summary>
        /// &Sigma; (Ch2*Ch2) as per <b>Manders' Overlap Coefficient</b>
        /// </summary>
        public long overlap_sumYY;

        /// <summary>
        /// &Sigma; (Ch1 coloc Ch2) in Ch1 as per <b>Manders' Coefficients</b>
        /// </summary>
        /// <remarks>
        /// Ch1 Colocalized with Channel 2 = all voxels with intensity of Ch2 > 0 (i.e. Ymax is 1) regardless of Ch1 value/brightness.
        /// </remarks>
        public long m1_sumColocX;

        /// <summary>
        /// &Sigma; (Ch2 coloc Ch1) in Ch2 as per <b>Manders' Coefficients</b>
        /// </summary>
        /// <remarks>
        /// Ch2 Colocalized with Channel 1 = all voxels with intensity of Ch1 > 0 (i.e. Xmin is 1) regardless of Ch2 value/brightness.
        /// </remarks>
        public long m2_sumColocY;

        /// <summary>
        /// &Sigma; ((Ch1-Ch1_avg) * (Ch2-Ch2_avg)) as per <b>Pearson's correlation coefficient</b>
        /// </summary>
        public long pearson_sumXY;

        /// <summary>
        /// &Sigma; ((Ch1-Ch1_avg)*(Ch1-Ch1_avg)) as per <b>Pearson's correlation coefficient</b>
        /// </summary>
        public long pearson_sumXX;

        /// <summary>
        /// &Sigma; ((Ch2-Ch2_avg)*(Ch2-Ch2_avg)) as per <b>Pearson's correlation coefficient</b>
        /// </summary>
        public long pearson_sumYY;

        /// <summary>
        /// Raw average intensity in first channel
        /// </summary>
        public double avgX;

        /// <summary>
        /// Raw average intensity in second channel
        /// </summary>
        public double avgY;

        #endregion Raw statistics

        #region Calculated Statistics

        /// <summary>
        /// Percent of voxels (as computed from the sum of both scattergram values and the plot area).
        /// </summary>
        public float percentX { get { return ( (float)( countX / (double)count ) ); } }

        /// <summary>
        /// Percent of voxels (as computed from the sum of both scattergram values and the plot area).
        /// </summary>
        public float percentY { get { return ( (float)( countY / (double)count ) );} }

        /// <summary>
        /// Percent of voxels (as computed from the sum of both scattergram values and the plot area).
        /// </summary>
        public float percentXY { get { return ( (float)( countXY / (double)count ) );} }

        /// <summary>
        /// Manders' Overlap Coefficient (k-value): 
        /// 
        ///     k = (Sum(CH1 * CH2)) / SquareRoot(Sum(CH1*CH1) * Sum(CH2*CH2))
        /// </summary>
        public float overlap;

        /// <summary>
        /// Manders' k1 value (fraction of Ch1 intensity that colocalizes with Ch2): 
        /// 
        ///     Sum(CH1 * CH2) / (Sum(CH1 * CH1))
        /// </summary>
        public float overlap_k1;

        /// <summary>
        /// Manders' k2 value (fraction of Ch2 intensity that colocalizes with Ch1): 
        /// 
        ///     Sum(CH1 * CH2) / (Sum(CH2 * CH2))
        /// </summary>
        public float overlap_k2;

        /// <summary>
        /// Manders' m1 coefficient (fraction of Ch1 intensity that overlaps with Ch2 regardless of Ch2 brightness): 
        /// 
        ///     Sum(CH1_coloc_CH2) / Sum(CH1)
        /// </summary>
        public float m1;

        /// <summary>
        /// Manders' m2 coefficient (fraction of Ch2 intensity that overlaps with Ch1 regardless of Ch1 brightness): 
        /// 
        ///     Sum(CH2_coloc_CH1) / Sum(CH2)
        /// </summary>
        public float m2;

        /// <summary>
        /// Pearson's correlation coefficient: 
        /// 
        ///     r = Sum((Ch1-Ch1_avg) * (Ch2-Ch2_avg)) / SquareRoot(Sum((Ch1-Ch1_avg)*(Ch1-Ch1_avg)) * Sum((Ch2-Ch2_avg)*(Ch2-Ch2_avg)))
        /// </summary>
        public float pearson;

        #endregion Calculated Statistics

        #region Statistical Calculations

        /// <summary>
        /// Recomputes the statistical result completely.
        /// </summary>
        /// <remarks>
        /// Using "<c>DOI 10.1007/s12551-019-00581-2</c>" (Manders' abstracts) for cross validation.
        /// </remarks>
        public static void Calculate(long[,] data, int thresholdX, int thresholdY, ColocSelection selection,
            ref ColocStatistics total, ref ColocStatistics colocalized)
        {
            // Both results are reset so that stale sums from the caller are never added to.
            total = default; // X1 in the paper
            colocalized = default; // X2 (whole) / X3 (selected)

            // (i) SUMMARIZE INDIVIDUAL PIXELS

            for (int x = 0; x < 256; x++)
            {
                for (int y = 0; y < 256; y++)
                {
                    // Values at or below the threshold count as 0. With threshold 10, bin 10
                    // becomes 0 and bin 11 stays 11.
                    var thX = x > thresholdX ? x : 0;
                    var thY = y > thresholdY ? y : 0;

                    // data[x, y] is the voxel count of the bin. x is the first channel and y the
                    // second.
                    var bin = CalculateBin( data, x, y, thX, thY );

                    // Every bin goes into the total, whether or not it is selected.
                    total.Increment( ref bin ); // no "if" here, same for total and colocalized 
                    
                    // The selection is tested on the raw bin coordinates, not on the thresholded
                    // values.
                    if (selection.Contains( x, y ))
                    {
                        colocalized.Increment( ref bin );
                    }
                }
            }

            // (ii) AVERAGE INTENSITY

            total.CalcAverage();
            // The averages must exist before pass (iii), because the deviations are taken from
            // them. If the count is 0 they are NaN.
            colocalized.CalcAverage();

            // (iii) DEVIATIONS, i.e. PEARSON's CORRELATION COEFFICIENTS

            for (int x = 0; x < 256; x++)
            {
                for (int y = 0; y < 256; y++)
                {
                    // Pass (iii) weights by voxel count and uses the thresholded intensities, as
                    // the averages do.
                    var thX = x > thresholdX ? x : 0;
                    var thY = y > thresholdY ? y : 0;
                    long f = data[ x, y ];
                    double deltaX = (thX - total.avgX);
                    double deltaY = (thY - total.avgY);

                    // summarize up statistical components over whole image
                    total.pearson_sumXX += (long)( deltaX * deltaX * f );
                    // Each term is truncated to long before it is added, so the fractional parts
                    // are dropped bin by bin.
                    total.pearson_sumXY += (long)( deltaX * deltaY * f );
                    total.pearson_sumYY += (long)( deltaY * deltaY * f );

                    if (selection.Contains( x, y ))
                    {
                        // use updated average intensities 
                        deltaX = (thX - colocalized.avgX);
                        // The selected subset uses its own averages, not those of the whole image.
                        deltaY = (thY - colocalized.avgY);

                        colocalized.pearson_sumXX += (long)( deltaX * deltaX * f );
                        colocalized.pearson_sumXY += (long)( deltaX * deltaY * f );
                        colocalized.pearson_sumYY += (long)( deltaY * deltaY * f );
                    }
                }
            }

            // (iv) calculate coefficients, k, m, r, etc.

            // for whole image
            total.CalcCoefficients();

            // for selection only
            colocalized.CalcCoefficients();
        }

        /// <summary>
        /// Adds only the raw sums and counts. Averages and Pearson sums are filled in separately,
        /// in passes (ii) and (iii).
        /// </summary>
        private void Increment(ref ColocStatistics other)
        {
            count += other.count;

            countX += other.countX;
            countY += other.countY;
            countXY += other.countXY;

            sumX += other.sumX;
            sumY += other.sumY;

            overlap_sumXY += other.overlap_sumXY;
            overlap_sumXX += other.overlap_sumXX;
            overlap_sumYY += other.overlap_sumYY;

            m1_sumColocX += other.m1_sumColocX;
            m2_sumColocY += other.m2_sumColocY;
        }

        private void CalcAverage()
        {
            // Averages of thresholded intensities over all voxels, zeros included. Example: sumX
            // 100 over a count of 10 gives 10.0.
            avgX = sumX / (double)count;
            avgY = sumY / (double)count;
        }

        private void CalcCoefficients()
        {
            // (iv) calculate coefficients, k, m, r, etc.

            overlap = (float)( overlap_sumXY / Math.Sqrt( (double)overlap_sumXX * overlap_sumYY ) );

            overlap_k1 = (float)( overlap_sumXY / (double)overlap_sumXX );
            overlap_k2 = (float)( overlap_sumXY / (double)overlap_sumYY );

            // Each m value is the intensity share of one channel in bins where the other channel
            // is above its threshold.
            m1 = (float)( m1_sumColocX / (double)sumX ); // "Fraction of intensities (DNA) in the red or green mode that colocalises with appropriate partner channel."
            m2 = (float)( m2_sumColocY / (double)sumY );

            pearson = (float)( pearson_sumXY / Math.Sqrt( (double)pearson_sumXX * pearson_sumYY ) );
        }

        #endregion Statistical Calculations

        #region Helper Methods

        /// <summary>
        /// Calculates the data related to one bin of the 2D histogram.
        /// </summary>
        private static ColocStatistics CalculateBin(long[,] data, int x, int y, int thX, int thY)
        {
            var result = new ColocStatistics();
            // One bin stands for count voxels that share the same intensity pair.
            result.count = data[ x, y ];

            // Count binary mask groups
            result.countX = thX > 0 && thY == 0 ? result.count : 0;
            result.countY = thY > 0 && thX == 0 ? result.count : 0;
            result.countXY = thX > 0 && thY > 0 ? result.count : 0;

            // sum up both thresholded intensities
            result.sumX = result.count * thX;
            // Example: 5 voxels with thX = 20 give sumX = 100.
            result.sumY = result.count * thY;

            // colocalization graph "Ch1=Ch2"

            result.overlap_sumXY = result.sumX * thY;

            result.overlap_sumXX = result.sumX * thX;
            result.overlap_sumYY = result.sumY * thY;

            // Manders' coefficients M1 and M2 "Ch1 intensities which colocalize with Ch2 hence if Y-coord>0 but X = 0 then div neglect also avg intts=0"

            if (thY > 0)
            {
                // All Ch1 intensity of the bin counts as colocalised as soon as Ch2 passes its
                // threshold, however bright Ch2 is.
                result.m1_sumColocX = result.sumX;
            }
            else
            {
                result.m1_sumColocX = 0;
            }

            // Manders' coefficients M1 and M2 "Ch2 intensities which colocalize with Ch1 hence if X-coord>0 but Y = 0 then div neglect also avg intts=0"

            if (thX > 0)
            {
                // The same rule mirrored for Ch2, which needs Ch1 above its threshold.
                result.m2_sumColocY = result.sumY;
            }
            else
            {
                result.m2_sumColocY = 0;
            }

            return result;
        }

        #endregion Helper Methods
    }
}
