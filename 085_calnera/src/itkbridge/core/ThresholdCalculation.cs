using System;

namespace calnera.itkbridge.core
{
    /// <summary>
    /// Automatic thresholds of a histogram by the methods of <see cref="ThresholdCalculator"/>:
    /// each returns the last bin of the background (the bins above it are the objects).
    /// </summary>
    internal static class ThresholdCalculation
    {
        /// <summary>
        /// The threshold intensity of the pixels by the method over bins histogram bins between
        /// their minimum and maximum: the upper edge of the background's last bin.
        /// </summary>
        public static double Calculate(ThresholdCalculator method, Array pixels, int bins)
        {
            double minimum = double.MaxValue, maximum = double.MinValue;
            foreach (object value in pixels)
            {
                double v = Convert.ToDouble(value);
                minimum = Math.Min(minimum, v);
                maximum = Math.Max(maximum, v);
            }
            if (pixels.Length == 0 || maximum <= minimum)
                return maximum;
            double width = (maximum - minimum) / bins;
            var histogram = new long[bins];
            foreach (object value in pixels)
                histogram[Math.Min(bins - 1, (int)((Convert.ToDouble(value) - minimum) / width))]++;
            return minimum + (Bin(method, histogram) + 1) * width;
        }

        public static int Bin(ThresholdCalculator method, long[] h)
        {
            switch (method)
            {
                case ThresholdCalculator.Huang: return Huang(h);
                case ThresholdCalculator.Li: return Li(h);
                case ThresholdCalculator.Triangle: return Triangle(h);
                case ThresholdCalculator.Yen: return Yen(h);
                default: return Otsu(h);
            }
        }

        /// <summary>The bin that maximises the variance between background and objects.</summary>
        private static int Otsu(long[] h)
        {
            double total = 0, sum = 0;
            for (int i = 0; i < h.Length; i++) { total += h[i]; sum += (double)i * h[i]; }
            double sumB = 0, wB = 0, best = -1;
            int threshold = 0;
            for (int i = 0; i < h.Length; i++)
            {
                wB += h[i];
                if (wB == 0) continue;
                double wF = total - wB;
                if (wF == 0) break;
                sumB += (double)i * h[i];
                double mB = sumB / wB, mF = (sum - sumB) / wF;
                double between = wB * wF * (mB - mF) * (mB - mF);
                if (between > best) { best = between; threshold = i; }
            }
            return threshold;
        }

        /// <summary>Huang's fuzzy thresholding: the bin of least fuzzy entropy.</summary>
        private static int Huang(long[] h)
        {
            int first = Array.FindIndex(h, v => v != 0), last = Array.FindLastIndex(h, v => v != 0);
            if (first < 0 || first == last) return Math.Max(first, 0);
            var s = new double[last + 1];
            var w = new double[last + 1];
            s[first] = h[first];
            w[first] = (double)first * h[first];
            for (int i = first + 1; i <= last; i++) { s[i] = s[i - 1] + h[i]; w[i] = w[i - 1] + (double)i * h[i]; }
            double c = last - first;
            var smu = new double[last + 1 - first];
            for (int i = 1; i < smu.Length; i++)
            {
                double mu = 1 / (1 + i / c);
                smu[i] = -mu * Math.Log(mu) - (1 - mu) * Math.Log(1 - mu);
            }
            int threshold = first;
            double bestEntropy = double.MaxValue;
            for (int t = first; t <= last; t++)
            {
                double entropy = 0;
                int mu = (int)Math.Round(w[t] / s[t]);
                for (int i = first; i <= t; i++) entropy += smu[Math.Abs(i - mu)] * h[i];
                if (s[last] - s[t] > 0)
                {
                    mu = (int)Math.Round((w[last] - w[t]) / (s[last] - s[t]));
                    for (int i = t + 1; i <= last; i++) entropy += smu[Math.Abs(i - mu)] * h[i];
                }
                if (entropy < bestEntropy) { bestEntropy = entropy; threshold = t; }
            }
            return threshold;
        }

        /// <summary>Li's iterative minimum cross entropy.</summary>
        private static int Li(long[] h)
        {
            double total = 0, sum = 0;
            for (int i = 0; i < h.Length; i++) { total += h[i]; sum += (double)i * h[i]; }
            double next = sum / total, old;
            int threshold;
            int guard = 0;
            do
            {
                old = next;
                threshold = (int)(old + 0.5);
                double sumBack = 0, numBack = 0, sumObj = 0, numObj = 0;
                for (int i = 0; i < h.Length; i++)
                {
                    if (i <= threshold) { sumBack += (double)i * h[i]; numBack += h[i]; }
                    else { sumObj += (double)i * h[i]; numObj += h[i]; }
                }
                double meanBack = numBack == 0 ? 0 : sumBack / numBack, meanObj = numObj == 0 ? 0 : sumObj / numObj;
                if (meanBack <= 0 || meanObj <= 0 || meanBack == meanObj) break;
                double temp = (meanBack - meanObj) / (Math.Log(meanBack) - Math.Log(meanObj));
                next = temp < -2.220446049250313E-16 ? (int)(temp - 0.5) : (int)(temp + 0.5);
            } while (Math.Abs(next - old) > 0.5 && ++guard < 1000);
            return Math.Min(Math.Max(threshold, 0), h.Length - 1);
        }

        /// <summary>The triangle method: the bin farthest from the line from the peak to the far end.</summary>
        private static int Triangle(long[] histogram)
        {
            long[] h = (long[])histogram.Clone();
            int n = h.Length, min = 0, max = 0, min2 = 0;
            long dmax = 0;
            for (int i = 0; i < n; i++) if (h[i] > 0) { min = i; break; }
            if (min > 0) min--;
            for (int i = n - 1; i > 0; i--) if (h[i] > 0) { min2 = i; break; }
            if (min2 < n - 1) min2++;
            for (int i = 0; i < n; i++) if (h[i] > dmax) { max = i; dmax = h[i]; }
            bool inverted = false;
            if (max - min < min2 - max)
            {
                inverted = true;
                Array.Reverse(h);
                min = n - 1 - min2;
                max = n - 1 - max;
            }
            if (min == max) return inverted ? n - 1 - min : min;
            double nx = h[max], ny = min - max, d = Math.Sqrt(nx * nx + ny * ny);
            nx /= d;
            ny /= d;
            d = nx * min + ny * h[min];
            int split = min;
            double splitDistance = 0;
            for (int i = min + 1; i <= max; i++)
            {
                double distance = nx * i + ny * h[i] - d;
                if (distance > splitDistance) { split = i; splitDistance = distance; }
            }
            split--;
            return Math.Max(0, inverted ? n - 1 - split : split);
        }

        /// <summary>Yen's maximum correlation criterion.</summary>
        private static int Yen(long[] h)
        {
            int n = h.Length;
            double total = 0;
            foreach (long v in h) total += v;
            var norm = new double[n];
            for (int i = 0; i < n; i++) norm[i] = h[i] / total;
            var p1 = new double[n];
            var p1Sq = new double[n];
            var p2Sq = new double[n];
            p1[0] = norm[0];
            p1Sq[0] = norm[0] * norm[0];
            for (int i = 1; i < n; i++) { p1[i] = p1[i - 1] + norm[i]; p1Sq[i] = p1Sq[i - 1] + norm[i] * norm[i]; }
            p2Sq[n - 1] = 0;
            for (int i = n - 2; i >= 0; i--) p2Sq[i] = p2Sq[i + 1] + norm[i + 1] * norm[i + 1];
            int threshold = 0;
            double best = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                double crit = -1.0 * (p1Sq[i] * p2Sq[i] > 0 ? Math.Log(p1Sq[i] * p2Sq[i]) : 0) + 2 * (p1[i] * (1 - p1[i]) > 0 ? Math.Log(p1[i] * (1 - p1[i])) : 0);
                if (crit > best) { best = crit; threshold = i; }
            }
            return threshold;
        }
    }
}
