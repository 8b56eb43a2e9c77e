/*
 * Estimates a histogram threshold that never falls below a floor taken from the histogram itself.
 * The floor is the larger of the value at `GetNthBin(2)` and the `minimumPercentile` quantile.
 * Otsu's threshold is then taken, and it is recomputed on a truncated copy of the histogram when
 * it lies above the floor.
 */
using System;

using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.ipl;
using calnera.analysis.core;

namespace calnera.analysis.tracing
{
    public static class HistogramUtil
    {
        public static double EstimateTreshold(Histogram histogram, double minimumPercentile, IProgressMonitor monitor)
        {
          // With zero or one bin there is nothing to split, so the histogram minimum is returned.
          if (histogram.NumberOfBins <= 1)
          {
            return histogram.Minimum;
          }

          var treshold = Math.Max(histogram.GetValue(histogram.GetNthBin(2)), HistogramThresholder.ComputeQuantile(minimumPercentile, histogram, monitor));
          var otsu = HistogramThresholder.ComputeOtsu(histogram, monitor);

          // Otsu is recomputed only over bins 0..i, where bin i is the first whose value exceeds
          // the first Otsu result. For example, if bin 4 is first, five frequencies are copied and
          // `Maximum` becomes bin 4's value. If no bin qualifies, the first result stays.
          if (otsu > treshold)
          {
            for (int i = 0; i < histogram.NumberOfBins; i++)
            {
              var val = histogram.GetValue(i);
              if (val > otsu)
              {
                var nBins = i + 1;
                var customHist = new Histogram()
                {
                  Minimum = histogram.Minimum,
                  Maximum = val,
                  NumberOfBins = nBins,
                  Frequencies = new long[nBins]
                };
                Array.Copy(histogram.Frequencies, customHist.Frequencies, nBins);
                otsu = HistogramThresholder.ComputeOtsu(customHist, monitor);
                break;
              }
            }
          }

          // Taking the maximum keeps the result at or above the floor.
          return Math.Max(otsu, treshold);
        }
    }
}
