/*
 * Follows a roughly cylindrical structure in sampled volume data along a straight path and
 * returns, per step, the detected center and radius as a Vector4 (xyz center, w radius). At evenly
 * spaced positions it samples the data on a disk perpendicular to the path, using a fixed disk
 * pattern built once from correlated multi-jittered samples driven by a Mersenne Twister
 * generator. Samples above a threshold give a value-weighted centroid and mean radius, which are
 * smoothed against the previous step. The smoothing state and the stopwatch are instance fields
 * reset by each public Detect call.
 */
using calnera.ImageAbstraction;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace calnera.objectstore.edit.utils
{
    public class LineTracer : ILineTracer, IDisposable
    {
        public event EventHandler CalculationStepFinished;

        public bool CalculationRunning { get; private set; } = false;

        public IDataManager DataManager { get; private set; }

        public bool IsPointInAvailableArea(Vector3 point)
        {
            return true;
        }

        #region Constructors
        
        public LineTracer(IDataManager dataManager, int numberOfSamples = 256)
        {
            this.DataManager = dataManager;

            // Seeding from Environment.TickCount gives each instance a different disk pattern, and
            // the CMJ seed p is 0.
            MersenneTwisterRandomNumberGenerator rng = new MersenneTwisterRandomNumberGenerator(Environment.TickCount);

            // Unit-square samples are mapped onto the unit disk. Data is a scratch buffer of the
            // same length, refilled at every position.
            Samples =
                CMJSampleSequence
                .EnumerateSamples(numberOfSamples, 0, rng)
                .Select(x => UniformDisk(x.X, x.Y))
                .ToArray();

            Data = new SampleData[numberOfSamples];
        }

        /// <summary>
        /// Disposes the data manager and clears it, so a second call does nothing. Detect
        /// dereferences DataManager, so it cannot run afterwards.
        /// </summary>
        public void Dispose()
        {
            if (DataManager != null)
            {
                DataManager.Dispose();
                DataManager = null;
            }
        }

        #endregion

        #region Properties

        private SampleData[] Data { get; }

        private Vector2[] Samples { get; }

        #endregion

        #region Tracing

        /// <summary>
        /// Detects the center and radius along the path from start to end for cylindrical objects.
        /// </summary>
        public IEnumerable<Vector4> Detect(Vector3 start, Vector3 end, out bool pathFound, bool detectStart = false, bool detectEnd = true,
            bool useTimeOut = false, IProgressMonitor monitor = null)
        {
            // A NaN moving radius tells the private Detect that no earlier result exists, so
            // smoothing and timing start fresh for each path.
            CalculationRunning = false;
            m_dataLoadingStopwatch.Reset();
            m_movingRadius = float.NaN;
            Vector3 dir = end - start;
            float pathLength = dir.Length();
            // The path length is divided by MinSubdivisionLength, rounded up and capped. For
            // example, length 25 with the default 2.0 gives 13 steps of about 1.92, and length 500
            // is capped at 100 steps of 5.
            int numberOfPoints = Math.Min(MaxNumberOfPoints, (int)Math.Ceiling(pathLength / MinSubdivisionLength));
            float stepLength = pathLength / numberOfPoints;
            float distance = detectStart ? 0.0f : stepLength;
            dir.Normalize();

            // construct local coordinate frame, represented by right and up vectors
            Vector3 reference = (Math.Abs(Vector3.Dot(dir, Vector3.ForwardLH)) > 0.7) ? Vector3.Up : Vector3.ForwardLH;
            // Using Up when the path is within about 46 degrees of ForwardLH (|cos| > 0.7) keeps
            // this cross product away from zero. right and the recomputed reference then span the
            // plane perpendicular to the path.
            Vector3 right = Vector3.Cross(dir, reference);
            reference = Vector3.Cross(right, dir); // null length if dir and reference are (anti)parallel, should not be the case

            // Step k lies at k*stepLength from start, so step 0 is the start point and step
            // numberOfPoints is the end. The flags only decide whether those two are included,
            // matching distance's initial value.
            int firstStep = detectStart ? 0 : 1;
            int lastStep = detectEnd ? numberOfPoints: (numberOfPoints - 1);

            var points = new List<Vector4>();
            for (int step = firstStep; step <= lastStep; ++step)
            {
                Vector3 center3D = start + distance * dir;
                // Steps where detection fails add nothing, so the result can hold fewer entries
                // than steps.
                if (Detect(center3D, right, reference, out Vector3 center, out float radius))
                {
                    points.Add(new Vector4(center, radius));
                }
                // The stopwatch runs only while data is sampled and accumulates over the whole
                // path. Past TimeOutInMilliSeconds the loop stops early, keeping the points found
                // so far.
                if (useTimeOut && m_dataLoadingStopwatch.ElapsedMilliseconds > TimeOutInMilliSeconds)
                {
                    CalculationRunning = true;
                    break;
                }
                distance += stepLength;
            }

            pathFound = true;
            return points;
        }

        private bool Detect(Vector3 pos, Vector3 right, Vector3 up, out Vector3 center, out float radius)
        {
            // Scaling both axes to SearchRadius turns the unit-disk samples into a disk of that
            // radius around pos, perpendicular to the path.
            right *= SearchRadius / right.Length();
            up *= SearchRadius / up.Length();
            m_dataLoadingStopwatch.Start();
            for (int i = 0; i < Samples.Length; ++i)
            {
                Data[i].P = pos + right * Samples[i].X + up * Samples[i].Y;
                Data[i].Value = DataManager.Sample(Data[i].P);
            }
            m_dataLoadingStopwatch.Stop();
            double threshold = Threshold;
            // With a NaN Threshold, a threshold is computed at each position from this disk's
            // values alone.
            if (double.IsNaN(threshold))
            {
                threshold = ComputeOtsu();
            }

            Vector3 weighedSum = Vector3.Zero;
            double weightSum = 0.0;
            int contributingPointsNumber = 0;
            for (int i = 0; i < Samples.Length; ++i)
            {
                if (Data[i].Value > threshold)
                {
                    weighedSum += Data[i].P * (float)Data[i].Value;
                    ++contributingPointsNumber;
                    weightSum += Data[i].Value;
                }
            }

            // The position is rejected when the weight is zero or the above-threshold count falls
            // outside the allowed band. With 256 samples and the defaults, 5 to 128 samples are
            // accepted. A rejection leaves the smoothing state untouched.
            if (weightSum == 0.0 || contributingPointsNumber < MinDataPointCount || contributingPointsNumber > MaxDataPointRatio * Samples.Length)
            {
                center = pos;
                radius = 0.0f;
                return false;
            }

            center = weighedSum / (float)weightSum;
            double sum = 0.0;
            for (int i = 0; i < Samples.Length; ++i)
            {
                if (Data[i].Value > threshold)
                {
                    float distToCenter = Vector3.Distance(center, Data[i].P);
                    sum += distToCenter * Data[i].Value;
                }
            }

            // The radius is the value-weighted mean distance of the above-threshold samples from
            // the centroid.
            radius = (float)(sum / weightSum);

            // The first accepted position seeds the moving values, and later ones blend with them.
            // For example, a previous radius of 4 and a new one of 6 give 5 at RadiusSmoothing
            // 0.5. The center keeps 25% of its old value at 0.75.
            if (float.IsNaN(m_movingRadius))
            {
                m_movingCenter = center;
                m_movingRadius = radius;
            }
            else
            {
                center = m_movingCenter = Vector3.Lerp(m_movingCenter, center, CenterSmoothing);
                radius = m_movingRadius = MathUtil.Lerp(m_movingRadius, radius, RadiusSmoothing);
            }
            return true;
        }

        /// <summary>
        /// Otsu threshold over the current Data values: values go into 256 bins, and the split with
        /// the largest between-class variance returns the lower edge of its bin.
        /// </summary>
        private double ComputeOtsu()
        {
            const int BINS = 256;
            double min_value = Data.Min(data => data.Value);
            double max_value = Data.Max(data => data.Value);
            // When all values are equal that value is returned, and since Detect keeps only values
            // strictly above it, the position is rejected.
            if (min_value == max_value) return min_value;
            // scale maps min to bin 0 and max exactly to bin 255. For example, min 10 and max 20
            // give 25.5, so value 15 lands in bin floor(127.5) = 127.
            double scale = (BINS - 1) / (max_value - min_value);
            var histogram = new long[BINS];
            foreach (var data in Data)
            {
                ++histogram[(int)Math.Floor((data.Value - min_value) * scale)];
            }

            long total_w = 0L;
            double w_sum = 0.0;
            for (int i = 0; i < BINS; ++i)
            {
                total_w += histogram[i];
                w_sum += histogram[i] * (min_value + i / scale);
            }

            long w0 = 0;
            long w1 = 0;
            double sum_0 = 0.0;
            double max_var_between = 0.0;
            int best_bin_index = 0;
            for (int i = 0; i < BINS; ++i)
            {
                w0 += histogram[i];
                // Class 0 holds bins 0 through i, and splits that leave either class empty are
                // skipped.
                if (w0 == 0 || w0 == total_w)
                    continue;
                w1 = total_w - w0;
                sum_0 += histogram[i] * (min_value + i / scale);
                double mu_0 = sum_0 / w0;
                double mu_1 = (w_sum - sum_0) / w1;
                // Omitting normalisation by the total count does not move the maximum, and >=
                // makes a tie pick the later bin.
                double var_between = w0 * w1 * (mu_0 - mu_1) * (mu_0 - mu_1);
                if (var_between >= max_var_between)
                {
                    max_var_between = var_between;
                    best_bin_index = i;
                }
            }
            return min_value + best_bin_index / scale;
        }
        #endregion

        #region Various utilities

        /// <summary>
        /// Taking the square root of u1 as the radius spreads points evenly by area. For example,
        /// u1 = 0.25 and u2 = 0.25 give radius 0.5 at angle pi/2, the point (0, 0.5).
        /// </summary>
        private static Vector2 UniformDisk(float u1, float u2)
        {
            float r = (float)Math.Sqrt(u1);
            float t = (float)(2.0 * Math.PI * u2);
            return new Vector2((float)(r * Math.Cos(t)), (float)(r * Math.Sin(t)));
        }

        #endregion

        public void StopCalculation()
        {
        }

        #region Configuration

        /// <summary>
        /// Threshold of value for which to consider points.
        /// A value of Double.NaN means computing the threshold via Otsu's method.
        /// The default value is Double.NaN.
        /// </summary>
        public double Threshold { get; set; } = double.NaN;

        /// <summary>
        /// MinSubdivisionLength specifies the minimum length between two points waiting
        /// to be optimized. The smaller the parameter is, the more points will be sampled,
        /// thus more points will be tested for optimization. The default value is 2.0.
        /// </summary>
        public float MinSubdivisionLength { get; set; } = 2.0f;

        /// <summary>
        /// The maximum number of discrete points between start and end.
        /// The default value is 100.
        /// </summary>
        public int MaxNumberOfPoints { get; set; } = 100;

        /// <summary>
        /// The search radius of a point to check if it can be replaced with a better one.
        /// The default value is 8.0.
        /// </summary>
        public float SearchRadius { get; set; } = 8.0f;

        /// <summary>
        /// MinDataPointCount specifies the minimum number of points having a valid value
        /// for an optimized point to be adopted. The default value is 5.
        /// </summary>
        public int MinDataPointCount { get; set; } = 5;

        /// <summary>
        /// MaxDataPointRatio specifies the maximum ratio of points having a valid value
        /// for an optimized point to be adopted. The default value is 0.5.
        /// </summary>
        public double MaxDataPointRatio { get; set; } = 0.5;

        /// <summary>
        /// TimeOutInMilliSeconds specifies the maximum time spent loading data before the
        /// whole operation is stopped without finishing. The default value is 1000.
        /// </summary>
        public int TimeOutInMilliSeconds { get; set; } = 1000;
        private Stopwatch m_dataLoadingStopwatch = new Stopwatch();

        /// <summary>
        /// Weight given to the new value when blending: 1 takes the new value as is, and 0 keeps
        /// the first value.
        /// </summary>
        public float CenterSmoothing = 0.75f;
        public float RadiusSmoothing = 0.5f;
        private Vector3 m_movingCenter;
        private float m_movingRadius;
        private struct SampleData
        {
            public Vector3 P { get; set; }
            public double Value { get; set; }
        }

        #endregion

    }

    /// <summary>
    /// A 624-word state is regenerated in one batch once every word has been used, and each output
    /// word is tempered by shifts and masks.
    /// </summary>
    public class MersenneTwisterRandomNumberGenerator : IRandomNumberGenerator
    {
        private const int N = 624;
        private const int M = 397;
        private static readonly uint[] MAG01 = { 0x0u, 0x9908b0dfu };
        private const uint UMASK = 0x80000000u;
        private const uint LMASK = 0x7fffffffu;

        private int index;
        private uint[] state;

        public MersenneTwisterRandomNumberGenerator()
        {
            Seed(160490);
        }

        public MersenneTwisterRandomNumberGenerator(int seed)
        {
            Seed(seed);
        }

        public void Seed(int seed)
        {
            // index starts past N, so the first draw regenerates the table before use.
            index = N + 1;
            state = new uint[N];
            // Masking with a uint literal widens both sides to long, so a negative seed, such as a
            // wrapped TickCount, keeps its bit pattern.
            state[0] = (uint)(seed & 0xffffffff);
            for (int i = 1; i < N; i++)
            {
                state[i] = 1812433253u * (state[i - 1] ^ (state[i - 1] >> 30)) + (uint)(i);
                state[i] &= 0xffffffff;
            }
        }

        public int NextInt()
        {
            return (int)Random() & int.MaxValue;
        }

        public double Next()
        {
            // The low 24 bits are divided by 2^24, so results lie in [0, 1) in steps of 2^-24; for
            // example, 0x800000 gives 0.5.
            return (double)(Random() & 0x00ffffff) / 16777216.0;
        }

        private uint Random()
        {
            if (index >= N)
                UpdateStateTable();

            uint x = state[index++];
            uint y = x ^ (x >> 11);
            uint z = y ^ ((y << 7) & 0x9d2c5680);
            uint v = z ^ ((z << 15) & 0xefc60000);
            return v ^ (v >> 18);
        }

        private void UpdateStateTable()
        {
            // The first N-M words mix with the word M ahead. In the next loop the offset i+(M-N)
            // wraps to the start of the table, and the last word pairs with state[0].
            for (int i = 0; i < N - M; ++i)
            {
                var s = (state[i] & UMASK) | (state[i + 1] & LMASK);
                state[i] = state[i + M] ^ (s >> 1) ^ MAG01[s & 0x1];
            }

            for (int i = N - M; i < N - 1; ++i)
            {
                var s = (state[i] & UMASK) | (state[i + 1] & LMASK);
                state[i] = state[i + (M - N)] ^ (s >> 1) ^ MAG01[s & 0x1];
            }

            var x = (state[N - 1] & UMASK) | (state[0] & LMASK);
            state[N - 1] = state[M - 1] ^ (x >> 1) ^ MAG01[x & 0x1];

            index = 0;
        }
    }

    public static class CMJSampleSequence
    {
        public static Vector2[] GetSamples(int N, int p, IRandomNumberGenerator rng)
        {
            return EnumerateSamples(N, p, rng).ToArray();
        }

        /// <summary>
        /// Correlated multi-jittered sampling is an algorithm for
        /// distributing sample points on a screen.
        /// Reference: Kensler (2013) - Correlated multi-jittered sampling
        /// </summary>
        /// <param name="N">Number of samples</param>
        /// <param name="p">Seed</param>
        /// <param name="rng">Random number generator</param>
        /// <returns>Sample points</returns>
        public static IEnumerable<Vector2> EnumerateSamples(int N, int p, IRandomNumberGenerator rng)
        {
            // Determine number of subdivision along each axis based on sample number (N)
            uint m = (uint)Math.Sqrt(N);
            // m is floor(sqrt(N)) and n rounds N/m up, so m*n >= N; for example, N = 256 gives 16
            // by 16 and N = 10 gives 3 by 4. N must be at least 1, because m = 0 would make this
            // division throw.
            uint n = ((uint)N + m - 1) / m;
            for (uint s = 0; s < N; ++s)
                yield return GetSample(s, m, n, (uint)N, (uint)p, rng);
        }

        /// <summary>
        /// Maps i to an index in 0..l-1, keyed by p. w is the smallest all-ones mask covering l-1
        /// (l = 10 gives 15). The bits are mixed within w, and the mix repeats until the value
        /// falls below l.
        /// </summary>
        private static uint Permute(uint i, uint l, uint p)
        {
            uint w = l - 1;
            w |= w >> 1;
            w |= w >> 2;
            w |= w >> 4;
            w |= w >> 8;
            w |= w >> 16;
            do
            {
                i ^= p;
                i *= 0xe170893d;
                i ^= p >> 16;
                i ^= (i & w) >> 4;
                i ^= p >> 8;
                i *= 0x0929eb3f;
                i ^= p >> 23;
                i ^= (i & w) >> 1;
                i *= 1 | p >> 27;
                i *= 0x6935fa69;
                i ^= (i & w) >> 11;
                i *= 0x74dcb303;
                i ^= (i & w) >> 2;
                i *= 0x9e501cc3;
                i ^= (i & w) >> 2;
                i *= 0xc860a3df;
                i &= w;
                i ^= i >> 5;
            } while (i >= l);
            return (i + p) % l;
        }

        private static Vector2 GetSample(uint s, uint m, uint n, uint N, uint p, IRandomNumberGenerator rng)
        {
            // The sample index is shuffled over all N, then its column s % m and row s / m are
            // each shuffled within their own range. With p = 0, as LineTracer passes, all three
            // keys are 0.
            s = Permute(s, N, p * 0x51633e2d);
            uint sx = Permute(s % m, m, p * 0x68bc21eb);
            uint sy = Permute(s / m, n, p * 0x02e5be93);

            float jitter_x = (float)rng.Next();
            float jitter_y = (float)rng.Next();
            // x falls in column sx with a sub-offset taken from the row, and y falls in strip s of
            // N equal strips. Since sy + jitter < n and s + jitter < N, both stay below 1.
            return new Vector2((sx + ((sy + jitter_x) / n)) / m, (s + jitter_y) / N);
        }
    }
}
