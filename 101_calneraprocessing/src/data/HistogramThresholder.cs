/*
 * Chooses a threshold value from a Histogram using one of eight methods selected by Compute, and
 * also offers a quantile lookup. The eight methods work on bin positions and turn the chosen bin
 * back into a value with GetValue. Each of them returns histogram.Minimum for histograms with at
 * most one bin. All except ComputeMaximumPeak also return Minimum when the ICancelMonitor reports
 * cancellation between passes. Several methods break ties toward the higher bin by using >= or <=
 * comparisons.
 */
using calnera.ImageAbstraction;

namespace calnera.processing.data;

public static class HistogramThresholder
{
    /// <summary>
    /// Parallel to HistogramThresholdNames: the entry at each index pairs with the display name at
    /// the same index.
    /// </summary>
    public static readonly object[] HistogramThresholdIds = { HistogramThresholdType.Otsu, HistogramThresholdType.Huang, HistogramThresholdType.Li, HistogramThresholdType.Yen, HistogramThresholdType.MaximumPeak, HistogramThresholdType.Triangle, HistogramThresholdType.IsoData, HistogramThresholdType.ThreeSigma };
    public static readonly string[] HistogramThresholdNames = { "Otsu", "Huang", "Li", "Yen", "Maximum Peak", "Triangle", "Iso Data", "Three Sigma" };

    /// <summary>
    /// Any enum value without a case throws NotImplementedException.
    /// </summary>
    public static double Compute(HistogramThresholdType thresholder, Histogram histogram, ICancelMonitor monitor)
    {
        switch (thresholder)
        {
            case HistogramThresholdType.Huang:
                return ComputeHuang(histogram, monitor);

            case HistogramThresholdType.IsoData:
                return CoputeIsoData(histogram, monitor);

            case HistogramThresholdType.Li:
                return ComputeLi(histogram, monitor);

            case HistogramThresholdType.MaximumPeak:
                return ComputeMaximumPeak(histogram, monitor);

            case HistogramThresholdType.Otsu:
                return ComputeOtsu(histogram, monitor);

            case HistogramThresholdType.ThreeSigma:
                return ComputeThreeSigma(histogram, monitor);

            case HistogramThresholdType.Triangle:
                return ComputeTriangle(histogram, monitor);

            case HistogramThresholdType.Yen:
                return ComputeYen(histogram, monitor);

            default:
                throw new NotImplementedException("Unknown histogram thresholder: " + thresholder);
        }
    }

    /// <summary>
    /// Returns NaN when either extremum is NaN or infinite. Otherwise it returns the value of the
    /// first bin where the running count reaches the target fraction of all counts.
    /// </summary>
    public static double ComputeQuantile(double quantile, Histogram histogram, ICancelMonitor monitor)
    {
        if (double.IsNaN(histogram.Minimum) ||
            double.IsInfinity(histogram.Minimum) ||
            double.IsInfinity(histogram.Maximum) ||
            double.IsNaN(histogram.Maximum))
        {
            return double.NaN;
        }

        // The two branches differ at exact boundaries. With frequencies [5,5] and quantile 0.5,
        // the first branch needs more than 5, passes bin 0 and returns Maximum; the second accepts
        // 5 and returns the value of bin 0.
        if (BehaviorSettings.HistogramThresholder_ComputeQuantile == "4.3")
        {
            long threshold = (long)(quantile * histogram.Frequencies.Sum());
            long total = histogram.Frequencies[0];

            for (int i = 1; i < histogram.NumberOfBins; i++)
            {
                if (total > threshold)
                    return histogram.GetValue(i - 1);

                total += histogram.Frequencies[i];
            }
        }
        else
        {
            // The 0.1 floor means quantile 0 still requires a non-empty bin, so the first occupied
            // bin is returned.
            double threshold = Math.Max(0.1, quantile * histogram.Frequencies.Sum());
            long total = histogram.Frequencies[0];

            for (int i = 1; i < histogram.NumberOfBins; i++)
            {
                if (total >= threshold)
                    return histogram.GetValue(i - 1);

                total += histogram.Frequencies[i];
            }
        }

        // Reached when the target is met only by the last bin, whose value is Maximum anyway.
        return histogram.Maximum;
    }

    public static double ComputeOtsu(Histogram histogram, ICancelMonitor monitor)
    {
        if (histogram.NumberOfBins <= 1)
            return histogram.Minimum;

        // Totals use bin values rather than bin indices, so the class means below are in value
        // units.
        long weightTotal = 0;
        double moment1Total = 0.0;

        for (int i = 0; i < histogram.NumberOfBins; i++)
        {
            weightTotal += histogram.Frequencies[i];
            moment1Total += histogram.Frequencies[i] * histogram.GetValue(i);
        }

        if (monitor.IsCanceled)
            return histogram.Minimum;

        long weight1;
        long weight2;
        double moment1;
        double variance;
        double maxVariance = 0.0;
        int threshold = 0;

        weight1 = 0;
        weight2 = 0;
        moment1 = 0.0;
        variance = 0.0;
        threshold = 0;

        for (int i = 0; i < histogram.NumberOfBins; i++)
        {
            weight1 += histogram.Frequencies[i];

            // Splits that leave either class empty are skipped, which keeps both divisions below
            // away from zero.
            if (weight1 == 0)
                continue;

            if (weight1 == weightTotal)
                continue;

            weight2 = weightTotal - weight1;

            moment1 += histogram.Frequencies[i] * histogram.GetValue(i);

            double mu1 = moment1 / weight1;
            double mu2 = (moment1Total - moment1) / weight2;

            // The between-class variance is weighted by raw counts rather than fractions. This
            // does not change which split scores highest.
            variance = weight1 * weight2 * (mu1 - mu2) * (mu1 - mu2);

            // Ties go to the later bin. If no split is valid, as with a single occupied bin, the
            // threshold stays at bin 0.
            if (variance >= maxVariance)
            {
                maxVariance = variance;
                threshold = i;
            }
        }

        return histogram.GetValue(threshold);
    }

    public static double ComputeHuang(Histogram histogram, ICancelMonitor monitor)
    {
        if (histogram.NumberOfBins <= 1)
            return histogram.Minimum;

        int first = 0;

        // Determine first occupied bin
        for (; first < histogram.NumberOfBins && histogram.Frequencies[first] == 0; first++) ;

        if (monitor.IsCanceled)
            return histogram.Minimum;

        int last = histogram.NumberOfBins - 1;

        // Determine last occupied bin
        for (; last > first && histogram.Frequencies[last] == 0; last--) ;

        if (monitor.IsCanceled)
            return histogram.Minimum;

        // A histogram with a single occupied bin returns that bin's value directly.
        if (first == last)
            return histogram.GetValue(first);

        // These are cumulative counts and index-weighted sums for bins 0..last, so the class means
        // below are in bin-index units.
        double[] cumulatedBinSizes = new double[last + 1];
        double[] accumulatedBinWeights = new double[last + 1];

        cumulatedBinSizes[0] = histogram.Frequencies[0];

        for (int i = 1; i <= last; i++)
        {
            cumulatedBinSizes[i] = cumulatedBinSizes[i - 1] + histogram.Frequencies[i];
            accumulatedBinWeights[i] = accumulatedBinWeights[i - 1] + i * histogram.Frequencies[i];
        }

        if (monitor.IsCanceled)
            return histogram.Minimum;

        // calculate the width of the fuzzy membership function
        double C = last - first;

        // Pre-calculates the fuzzy entropy for each possible gray level
        double[] smu = new double[last + 1 - first];

        // smu is indexed by a bin's distance from its class mean and covers every distance up to
        // last - first. smu[0] stays 0 because membership 1 has zero entropy. Example: with C = 10
        // and distance 5, mu = 1/1.5 ≈ 0.667.
        for (int i = 1; i < smu.Length; i++)
        {
            // uses Shannon's function to calculate the entropy
            double mu = 1.0 / (1.0 + i / C);
            smu[i] = -mu * Math.Log(mu) - (1.0 - mu) * Math.Log(1.0 - mu);
        }

        if (monitor.IsCanceled)
            return histogram.Minimum;

        int threshold = first;
        double entropy = double.MaxValue;

        for (int bin = first; bin <= last; bin++)
        {
            double currentEntropy = 0.0;

            // Calculates the entropy associated to the lower class

            // Finds the middle pixel's gray level associated to this class
            int m = (int)Math.Round(accumulatedBinWeights[bin] / cumulatedBinSizes[bin]);

            // Calculates each pixel's fuzzy membership value for the lower class
            for (int i = first; i <= bin; i++)
            {
                // Distance membership function
                // subtracts the gray level from the middle pixel's gray level
                int dist = Math.Abs(i - m);
                currentEntropy += smu[dist] * histogram.Frequencies[i];
            }

            if (monitor.IsCanceled)
                return histogram.Minimum;

            // Finds the middle pixel's gray level associated to this class
            m = (int)Math.Round((accumulatedBinWeights[last] - accumulatedBinWeights[bin]) / (cumulatedBinSizes[last] - cumulatedBinSizes[bin]));

            // Calculates each pixel's fuzzy membership value for the upper class
            for (int i = bin + 1; i <= last; i++)
            {
                // Distance membership function
                // subtracts the gray level from the middle pixel's gray level
                int dist = Math.Abs(i - m);
                currentEntropy += smu[dist] * histogram.Frequencies[i];
            }

            if (monitor.IsCanceled)
                return histogram.Minimum;

            // Keeps the split with the lowest total fuzzy entropy; ties go to the later bin.
            if (currentEntropy <= entropy)
            {
                entropy = currentEntropy;
                threshold = bin;
            }
        }

        return histogram.GetValue(threshold);
    }

    public static double ComputeLi(Histogram histogram, ICancelMonitor monitor)
    {
        if (histogram.NumberOfBins <= 1)
            return histogram.Minimum;

        // Half a bin width in value units. It rounds estimates to the nearest bin and also serves
        // as the convergence tolerance. Example: range 0..255 with 256 bins gives 0.5.
        double refGraylevel = 0.5 * ((histogram.Maximum - histogram.Minimum) / (histogram.NumberOfBins - 1));

        // Calculate the mean gray-level
        long numPixels = 0;
        double sumPixels = 0.0;
        int threshold;
        double newThresh;

        for (int graylevel = 0; graylevel < histogram.NumberOfBins; graylevel++)
        {
            numPixels += histogram.Frequencies[graylevel];
            sumPixels += histogram.Frequencies[graylevel] * histogram.GetValue(graylevel);
        }

        if (monitor.IsCanceled)
            return histogram.Minimum;

        // Initial estimate for iteration:
        newThresh = numPixels > 0 ? sumPixels / numPixels : 0.0;
        double oldThresh = newThresh;

        do
        {
            oldThresh = newThresh;
            // Bin "threshold" itself is counted in the background class below.
            threshold = histogram.GetBin(newThresh + refGraylevel);

            // Calculate the means of background and object pixels
            // Background
            long currPixelBg = 0;
            double currSumPixelBg = 0.0;

            for (int graylevel = 0; graylevel <= threshold; graylevel++)
            {
                currPixelBg += histogram.Frequencies[graylevel];
                currSumPixelBg += histogram.Frequencies[graylevel] * histogram.GetValue(graylevel);
            }

            if (monitor.IsCanceled)
                return histogram.Minimum;

            double meanPixelBg = currPixelBg > 0 ? (double)currSumPixelBg / currPixelBg : 0.0;

            // Object
            long currPixelObj = 0;
            double currSumPixelObj = 0.0;

            for (int graylevel = threshold + 1; graylevel < histogram.NumberOfBins; graylevel++)
            {
                currPixelObj += histogram.Frequencies[graylevel];
                currSumPixelObj += histogram.Frequencies[graylevel] * histogram.GetValue(graylevel);
            }

            if (monitor.IsCanceled)
                return histogram.Minimum;

            double meanPixelObj = currPixelObj > 0 ? (double)currSumPixelObj / currPixelObj : 0.0;

            // Calculate new threshold: Equ (7) in Cross-Entropy
            newThresh = (meanPixelBg - meanPixelObj) / (Math.Log(meanPixelBg) - Math.Log(meanPixelObj));

            double tolerance = double.Epsilon;

            // Moves the new estimate half a bin further in the direction of its sign before it is
            // compared with the old one.
            if (newThresh < -tolerance)
                newThresh -= refGraylevel;
            else
                newThresh += refGraylevel;

        } while (Math.Abs(newThresh - oldThresh) >= refGraylevel);

        // threshold was derived from the estimate at the start of the final pass, not from the
        // last newThresh computed.
        return histogram.GetValue(threshold);
    }

    public static double ComputeYen(Histogram histogram, ICancelMonitor monitor)
    {
        if (histogram.NumberOfBins <= 1)
            return histogram.Minimum;

        long numPixels = 0;

        for (int i = 0; i < histogram.NumberOfBins; i++)
            numPixels += histogram.Frequencies[i];

        if (monitor.IsCanceled)
            return histogram.Minimum;

        double[] probHist = new double[histogram.NumberOfBins];

        for (int i = 0; i < histogram.NumberOfBins; i++)
            probHist[i] = histogram.Frequencies[i] / (double)numPixels;

        if (monitor.IsCanceled)
            return histogram.Minimum;

        double[] leftProb = new double[histogram.NumberOfBins];

        leftProb[0] = probHist[0];

        double[] squaredLeftProb = new double[histogram.NumberOfBins];

        squaredLeftProb[0] = probHist[0] * probHist[0];

        for (int i = 1; i < histogram.NumberOfBins; i++)
        {
            // These sums start from bin 0 and include probHist[0].
            leftProb[i] = leftProb[i - 1] + probHist[i];
            squaredLeftProb[i] = squaredLeftProb[i - 1] + probHist[i] * probHist[i];
        }

        if (monitor.IsCanceled)
            return histogram.Minimum;

        // Entry i holds the sum of squared probabilities strictly above bin i, so the last entry
        // is 0.
        double[] rightCumulativeSquaredProb = new double[histogram.NumberOfBins];

        rightCumulativeSquaredProb[histogram.NumberOfBins - 1] = 0;

        for (int i = histogram.NumberOfBins - 2; i >= 0; i--)
            rightCumulativeSquaredProb[i] = rightCumulativeSquaredProb[i + 1] + probHist[i + 1] * probHist[i + 1];

        if (monitor.IsCanceled)
            return histogram.Minimum;

        int bestRange = 0;
        double maxCriterion = double.MinValue;

        // Each split scores -ln(left squared sum × right squared sum) + 2·ln(P·(1−P)), and zero
        // arguments contribute 0 instead of a logarithm. At the last bin both terms become 0, so
        // the last bin scores 0. Ties go to the later bin.
        for (int i = 0; i < histogram.NumberOfBins; i++)
        {
            double SBe = squaredLeftProb[i] * rightCumulativeSquaredProb[i];
            double Hbe = leftProb[i] * (1.0 - leftProb[i]);

            double p1 = SBe > 0.0 ? Math.Log(SBe) : 0.0;
            double p2 = Hbe > 0.0 ? Math.Log(Hbe) : 0.0;

            double criterion = -1.0 * p1 + 2.0 * p2;

            if (criterion >= maxCriterion)
            {
                maxCriterion = criterion;
                bestRange = i;
            }
        }

        return histogram.GetValue(bestRange);
    }

    public static double ComputeMaximumPeak(Histogram histogram, ICancelMonitor monitor)
    {
        if (histogram.NumberOfBins <= 1)
            return histogram.Minimum;

        int maxIndex = 0;
        // Starting from long.MinValue means bin 0 is chosen even when all counts are zero. Strict
        // > keeps the first of several equal peaks.
        long max = long.MinValue;

        for (int i = 0; i < histogram.NumberOfBins; i++)
        {
            if (histogram.Frequencies[i] > max)
            {
                max = histogram.Frequencies[i];
                maxIndex = i;
            }
        }

        return histogram.GetValue(maxIndex);
    }

    private static double ComputeTriangle(Histogram histogram, ICancelMonitor monitor)
    {
        if (histogram.NumberOfBins <= 1)
            return histogram.Minimum;

        // calculate the maximum peak with highest amplitude
        long max = long.MinValue;
        int maxIndex = 0;

        for (int i = 0; i < histogram.NumberOfBins; i++)
        {
            long value = histogram.Frequencies[i];

            if (value > max)
            {
                max = value;
                maxIndex = i;
            }
        }

        if (monitor.IsCanceled)
            return histogram.Minimum;

        // find location of the lowest bin after the maximum peak
        long min = long.MaxValue;
        int minIndex = 0;

        // The search starts at the peak itself, and <= picks the farthest of several equal minima.
        for (int i = maxIndex; i < histogram.NumberOfBins; i++) // search from maximum peak
        {
            long value = histogram.Frequencies[i];

            if (value <= min)
            {
                min = value;
                minIndex = i;
            }
        }

        if (monitor.IsCanceled)
            return histogram.Minimum;

        int thresholdIndex = 0;
        double thresholdDistance = double.MinValue;
        // The line runs from (maxIndex, max) to (minIndex, min), mixing bin counts and bin indices
        // as coordinates.
        double distanceMaxMin = Math.Sqrt(Math.Pow(max - min, 2) + Math.Pow(minIndex - maxIndex, 2));

        for (int i = maxIndex + 1; i < histogram.NumberOfBins; i++)
        {
            // calculate triangle for the threshold
            long f = histogram.Frequencies[i];
            // a and b are the distances from point i to the peak and to the minimum. The law of
            // cosines gives the angle at the peak, and a·sin(beta) is the perpendicular distance
            // from point i to the line, which is maximised. If the peak is the last bin, the loop
            // does not run and bin 0 is used.
            double a = Math.Sqrt(Math.Pow(max - f, 2) + Math.Pow(i - maxIndex, 2));
            double b = Math.Sqrt(Math.Pow(f - min, 2) + Math.Pow(minIndex - i, 2));
            double beta = Math.Acos((a * a + distanceMaxMin * distanceMaxMin - b * b) / (2 * a * distanceMaxMin));
            double angle = a * Math.Sin(beta);

            if (angle > thresholdDistance)
            {
                thresholdDistance = angle;
                thresholdIndex = i;
            }
        }

        // The clamp keeps the result inside [Minimum, Maximum].
        return Math.Clamp(histogram.GetValue(thresholdIndex), histogram.Minimum, histogram.Maximum);
    }

    private static double ComputeThreeSigma(Histogram histogram, ICancelMonitor monitor)
    {
        if (histogram.NumberOfBins <= 1)
            return histogram.Minimum;

        // Mean and deviation are computed over bin indices, not values. Example: one count each at
        // bins 2 and 4 gives mean 3 and sample SD √2 ≈ 1.414; 3 + 3·1.414 = 7.24 truncates to bin
        // 7.
        long count = 0;
        long sum = 0;
        long sqSum = 0;

        for (int i = 0; i < histogram.NumberOfBins; ++i)
        {
            long f = histogram.Frequencies[i];

            if (f > 0)
            {
                count += f;
                sum += i * f;
                sqSum += i * i * f;
            }
        }

        if (monitor.IsCanceled)
            return histogram.Minimum;

        if (count == 0)
            return histogram.Minimum;

        double mean = (double)sum / (double)count;
        double standardDeviation = 0.0;

        if (count > 1)
        {
            double sqr = (double)sqSum / count - mean * mean;

            if (sqr > 0.0)
                standardDeviation = Math.Sqrt((double)count / (count - 1)) * Math.Sqrt(sqr);
        }

        // GetValue extrapolates for bins past the last one, so the clamp caps the result at
        // Maximum.
        return Math.Clamp(histogram.GetValue((int)(mean + 3.00 * standardDeviation)), histogram.Minimum, histogram.Maximum);
    }

    private static double CoputeIsoData(Histogram histogram, ICancelMonitor monitor)
    {
        if (histogram.NumberOfBins <= 1)
            return histogram.Minimum;

        // sum and collect
        long count = 0;
        long collector = 0;

        for (int i = 0; i < histogram.NumberOfBins; ++i)
        {
            long f = histogram.Frequencies[i];

            if (f > 0)
            {
                count += f;
                collector += i * f;
            }
        }

        if (count == 0)
            return histogram.Minimum;

        // initial estimate...
        int T1 = (int)((double)collector / (double)count + 0.5); // first estimate of threshold
        int T2 = 1; // initial step size

        // iterate!
        int counter = 0;

        // Runs at most 15 updates. It stops early when the estimate stops moving or when no counts
        // lie below it.
        while ((counter < 15) && (T2 != 0))
        {
            if (monitor.IsCanceled)
                return histogram.Minimum;

            long count1 = 0; // background count
            long collect1 = 0; // background collector

            // Bins below T1 form the background class; bins at or above T1 form the foreground
            // class.
            for (int i = 0; i < T1; ++i) // background values
            {
                long f = histogram.Frequencies[i];

                if (f > 0)
                {
                    count1 += f;
                    collect1 += i * f;
                }
            }

            if (count1 > 0) // background values were present...
            {
                double A1 = (double)collect1 / (double)count1;

                // foreground values:
                long count2 = 0; // foreground count
                long collector2 = 0; // foreground collector

                for (int i = T1; i < histogram.NumberOfBins; ++i) // foreground values
                {
                    long f = histogram.Frequencies[i];
                    count2 += f;
                    collector2 += i * f;
                }

                double A2 = (double)collector2 / (double)count2;

                // Example: A1 = 10.2 and A2 = 40.6 give (25.4 + 0.5) truncated to 25; T2 then
                // records how far the estimate moved.
                int T3 = (int)((A1 + A2) / 2.0 + 0.5); // new estimate at 50%
                T2 = T3 - T1;
                ++counter;
                T1 = T3;
            }
            else
            {
                T2 = 0;
            }
        }

        // found the threshold!
        return Math.Clamp(histogram.GetValue(T1), histogram.Minimum, histogram.Maximum);
    }
}
