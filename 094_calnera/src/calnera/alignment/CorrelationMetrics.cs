using System;
using System.Collections.Generic;
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.alignment
{
    /// <summary>
    /// The measures the alignment algorithms compare two tiles with. A position is the place of the
    /// moving tile's first pixel in the fixed tile's pixels; only the pixels both tiles cover count.
    /// </summary>
    internal static class CorrelationMetrics
    {
        /// <summary>Fewer common pixels than this give no measure (weight 0).</summary>
        private const int MinimumOverlap = 4;

        /// <summary>The samples of the tiles being compared, read once per buffer.</summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ImageBuffer, double[]> s_samples = new System.Runtime.CompilerServices.ConditionalWeakTable<ImageBuffer, double[]>();

        /// <summary>The gray values of the buffer's first plane and channel, row after row.</summary>
        public static unsafe double[] Samples(ImageBuffer buffer)
        {
            int count = buffer.Width * buffer.Height;
            var samples = new double[count];
            IntPtr data = buffer.DataPtr;
            for (int i = 0; i < count; i++)
            {
                switch (buffer.PixelType)
                {
                    case PixelType.UInt8: samples[i] = ((byte*)data)[i]; break;
                    case PixelType.UInt16: samples[i] = ((ushort*)data)[i]; break;
                    case PixelType.UInt32: samples[i] = ((uint*)data)[i]; break;
                    case PixelType.Float32: samples[i] = ((float*)data)[i]; break;
                    default: throw new NotSupportedException("Tiles are aligned on gray values, not on " + buffer.PixelType + ".");
                }
            }
            return samples;
        }

        /// <summary>
        /// The positions the moving tile may take: its place by the tiles' bounds (nominal) and at
        /// most the maximum correction around it; without a maximum, half a tile.
        /// </summary>
        public static Rectangle SearchWindow(Rectangle fixedBounds, Rectangle movingBounds, SizeF maxCorrection, out Point nominal)
        {
            nominal = new Point(movingBounds.Left - fixedBounds.Left, movingBounds.Top - fixedBounds.Top);
            int maxX = maxCorrection.Width > 0 ? (int)maxCorrection.Width : movingBounds.Width / 2;
            int maxY = maxCorrection.Height > 0 ? (int)maxCorrection.Height : movingBounds.Height / 2;
            return new Rectangle(nominal.X - maxX, nominal.Y - maxY, 2 * maxX, 2 * maxY);
        }

        /// <summary>Calls visit(fixed value, moving value) for every pixel both tiles cover at the position; returns their number.</summary>
        private static int Overlap(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi, Action<double, double> visit)
        {
            Rectangle common = Rectangle.Intersect(new Rectangle(0, 0, fixedImage.Width, fixedImage.Height), new Rectangle(movingRoi.Location, new Size(movingImage.Width, movingImage.Height)));
            if (common.Width * common.Height < MinimumOverlap)
            {
                return 0;
            }
            double[] f = s_samples.GetValue(fixedImage, Samples);
            double[] m = s_samples.GetValue(movingImage, Samples);
            for (int y = common.Top; y < common.Bottom; y++)
            {
                for (int x = common.Left; x < common.Right; x++)
                {
                    visit(f[y * fixedImage.Width + x], m[(y - movingRoi.Y) * movingImage.Width + (x - movingRoi.X)]);
                }
            }
            return common.Width * common.Height;
        }

        /// <summary>Pearson's correlation coefficient of the common pixels (-1..1), 0 without enough of them or without contrast.</summary>
        public static double CrossCorrelationCoefficient(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi)
        {
            double sf = 0, sm = 0, sff = 0, smm = 0, sfm = 0;
            int n = Overlap(fixedImage, movingImage, movingRoi, (f, m) => { sf += f; sm += m; sff += f * f; smm += m * m; sfm += f * m; });
            if (n == 0)
            {
                return 0;
            }
            double covariance = sfm - sf * sm / n;
            double variance = (sff - sf * sf / n) * (smm - sm * sm / n);
            return variance <= 0 ? 0 : covariance / Math.Sqrt(variance);
        }

        /// <summary>The negative mean squared difference of the common pixels (higher is better).</summary>
        public static double SumOfSquaredDifferencesGain(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi)
        {
            double sum = 0;
            int n = Overlap(fixedImage, movingImage, movingRoi, (f, m) => sum += (f - m) * (f - m));
            return n == 0 ? float.MinValue : -sum / n;
        }

        /// <summary>
        /// As <see cref="SumOfSquaredDifferencesGain"/>, after the moving values are fitted to the
        /// fixed ones by least squares (gain and offset), so tiles of different brightness compare.
        /// </summary>
        public static double SumOfSquaredDifferencesLeastSquaresFitGain(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi)
        {
            double sf = 0, sm = 0, smm = 0, sfm = 0, sff = 0;
            int n = Overlap(fixedImage, movingImage, movingRoi, (f, m) => { sf += f; sm += m; smm += m * m; sfm += f * m; sff += f * f; });
            if (n == 0)
            {
                return float.MinValue;
            }
            double denominator = n * smm - sm * sm;
            double gain = denominator == 0 ? 0 : (n * sfm - sf * sm) / denominator;
            double offset = (sf - gain * sm) / n;
            // Residual sum of squares of f - (gain * m + offset).
            double residual = sff - 2 * gain * sfm - 2 * offset * sf + gain * gain * smm + 2 * gain * offset * sm + n * offset * offset;
            return -Math.Max(0, residual) / n;
        }

        /// <summary>(H(fixed) + H(moving)) / H(fixed, moving) over 32 gray-value bins each (1..2, higher is better).</summary>
        public static double NormalizedMutualInformation(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi)
        {
            var pairs = new List<KeyValuePair<double, double>>();
            if (Overlap(fixedImage, movingImage, movingRoi, (f, m) => pairs.Add(new KeyValuePair<double, double>(f, m))) == 0)
            {
                return 0;
            }
            const int bins = 32;
            double fMin = double.MaxValue, fMax = double.MinValue, mMin = double.MaxValue, mMax = double.MinValue;
            foreach (var pair in pairs)
            {
                fMin = Math.Min(fMin, pair.Key); fMax = Math.Max(fMax, pair.Key);
                mMin = Math.Min(mMin, pair.Value); mMax = Math.Max(mMax, pair.Value);
            }
            var joint = new double[bins, bins];
            var fh = new double[bins];
            var mh = new double[bins];
            foreach (var pair in pairs)
            {
                int i = fMax > fMin ? (int)Math.Min(bins - 1, (pair.Key - fMin) / (fMax - fMin) * bins) : 0;
                int j = mMax > mMin ? (int)Math.Min(bins - 1, (pair.Value - mMin) / (mMax - mMin) * bins) : 0;
                joint[i, j]++; fh[i]++; mh[j]++;
            }
            double n = pairs.Count, hf = 0, hm = 0, hj = 0;
            for (int i = 0; i < bins; i++)
            {
                if (fh[i] > 0) hf -= fh[i] / n * Math.Log(fh[i] / n);
                if (mh[i] > 0) hm -= mh[i] / n * Math.Log(mh[i] / n);
                for (int j = 0; j < bins; j++)
                {
                    if (joint[i, j] > 0) hj -= joint[i, j] / n * Math.Log(joint[i, j] / n);
                }
            }
            return hj == 0 ? 2 : (hf + hm) / hj;
        }

        /// <summary>
        /// The position in the window with the highest correlation coefficient, found by trying each
        /// one; the nominal position stays unless another one correlates better.
        /// </summary>
        public static AlignmentCorrection BestInWindow(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle window, Point nominal)
        {
            var best = new AlignmentCorrection(0f, 0f, (float)CrossCorrelationCoefficient(fixedImage, movingImage, new Rectangle(nominal, Size.Empty)));
            for (int y = window.Top; y <= window.Bottom; y++)
            {
                for (int x = window.Left; x <= window.Right; x++)
                {
                    double ccc = CrossCorrelationCoefficient(fixedImage, movingImage, new Rectangle(x, y, 0, 0));
                    if (ccc > best.Weight)
                    {
                        best = new AlignmentCorrection(x - nominal.X, y - nominal.Y, (float)ccc);
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Candidate positions of the moving tile by correlation in the frequency domain: the
        /// highest peaks of the (phase-normalised, for the phase correlation method) cross
        /// correlation of the zero-mean tiles, each read in its four wrap-around meanings and kept
        /// where it lies in the window. Weights are the peak heights relative to the highest.
        /// </summary>
        public static AlignmentCorrection[] FourierCandidates(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle window, Point nominal, bool phaseOnly, int peaks)
        {
            int n = NextPowerOfTwo(Math.Max(fixedImage.Width, movingImage.Width));
            int m = NextPowerOfTwo(Math.Max(fixedImage.Height, movingImage.Height));
            double[] fr = Padded(fixedImage, n, m), fi = new double[n * m];
            double[] mr = Padded(movingImage, n, m), mi = new double[n * m];
            Fft2D(fr, fi, n, m, false);
            Fft2D(mr, mi, n, m, false);
            // F * conj(M)
            for (int k = 0; k < n * m; k++)
            {
                double re = fr[k] * mr[k] + fi[k] * mi[k];
                double im = fi[k] * mr[k] - fr[k] * mi[k];
                if (phaseOnly)
                {
                    double magnitude = Math.Sqrt(re * re + im * im);
                    if (magnitude > 1e-12) { re /= magnitude; im /= magnitude; } else { re = im = 0; }
                }
                fr[k] = re; fi[k] = im;
            }
            Fft2D(fr, fi, n, m, true);

            var order = new List<int>();
            for (int k = 0; k < n * m; k++) order.Add(k);
            order.Sort((a, b) => fr[b].CompareTo(fr[a]));
            double top = fr[order[0]];
            var candidates = new List<AlignmentCorrection>();
            for (int p = 0; p < Math.Min(peaks, order.Count); p++)
            {
                int px = order[p] % n, py = order[p] / n;
                float weight = top > 0 ? (float)(fr[order[p]] / top) : 0f;
                foreach (int x in new[] { px, px - n })
                {
                    foreach (int y in new[] { py, py - m })
                    {
                        if (x >= window.Left && x <= window.Right && y >= window.Top && y <= window.Bottom)
                        {
                            candidates.Add(new AlignmentCorrection(x - nominal.X, y - nominal.Y, weight));
                        }
                    }
                }
            }
            return candidates.ToArray();
        }

        private static int NextPowerOfTwo(int value)
        {
            int result = 1;
            while (result < value) result <<= 1;
            return result;
        }

        /// <summary>The zero-mean samples in the top left corner of an n by m field of zeros.</summary>
        private static double[] Padded(ImageBuffer image, int n, int m)
        {
            double[] samples = Samples(image);
            double mean = 0;
            foreach (double s in samples) mean += s;
            mean /= Math.Max(1, samples.Length);
            var field = new double[n * m];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    field[y * n + x] = samples[y * image.Width + x] - mean;
            return field;
        }

        /// <summary>In-place 2-D FFT of an n by m field (both powers of two); the inverse is scaled by 1/(n m).</summary>
        private static void Fft2D(double[] re, double[] im, int n, int m, bool inverse)
        {
            var rowRe = new double[n]; var rowIm = new double[n];
            for (int y = 0; y < m; y++)
            {
                Array.Copy(re, y * n, rowRe, 0, n); Array.Copy(im, y * n, rowIm, 0, n);
                Fft(rowRe, rowIm, inverse);
                Array.Copy(rowRe, 0, re, y * n, n); Array.Copy(rowIm, 0, im, y * n, n);
            }
            var colRe = new double[m]; var colIm = new double[m];
            for (int x = 0; x < n; x++)
            {
                for (int y = 0; y < m; y++) { colRe[y] = re[y * n + x]; colIm[y] = im[y * n + x]; }
                Fft(colRe, colIm, inverse);
                for (int y = 0; y < m; y++) { re[y * n + x] = colRe[y]; im[y * n + x] = colIm[y]; }
            }
            if (inverse)
            {
                double scale = 1.0 / (n * m);
                for (int k = 0; k < n * m; k++) { re[k] *= scale; im[k] *= scale; }
            }
        }

        /// <summary>Iterative radix-2 Cooley-Tukey FFT (length a power of two), unscaled.</summary>
        private static void Fft(double[] re, double[] im, bool inverse)
        {
            int length = re.Length;
            for (int i = 1, j = 0; i < length; i++)
            {
                int bit = length >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            for (int size = 2; size <= length; size <<= 1)
            {
                double angle = 2 * Math.PI / size * (inverse ? 1 : -1);
                double wRe = Math.Cos(angle), wIm = Math.Sin(angle);
                for (int start = 0; start < length; start += size)
                {
                    double uRe = 1, uIm = 0;
                    for (int k = 0; k < size / 2; k++)
                    {
                        int a = start + k, b = a + size / 2;
                        double tRe = re[b] * uRe - im[b] * uIm;
                        double tIm = re[b] * uIm + im[b] * uRe;
                        re[b] = re[a] - tRe; im[b] = im[a] - tIm;
                        re[a] += tRe; im[a] += tIm;
                        double next = uRe * wRe - uIm * wIm;
                        uIm = uRe * wIm + uIm * wRe;
                        uRe = next;
                    }
                }
            }
        }
    }
}
