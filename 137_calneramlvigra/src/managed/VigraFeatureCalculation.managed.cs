// Managed side of vigraInterop: the decompiled C++/CLI file (left out) called VIGRA's Gaussian
// filters natively; these are the same filters (separable Gaussian derivative kernels, reflected
// borders) in C# over calnera.ImageAbstraction.ImageBuffer (planar, channel-major layout).
using System;
using calnera.ImageAbstraction;

namespace vigraInterop
{
    public class VigraStepSize
    {
        public double StepSizeX;

        public double StepSizeY;

        public double StepSizeZ;

        public VigraStepSize(double step)
        {
            StepSizeX = step;
            StepSizeY = step;
            StepSizeZ = step;
        }

        public VigraStepSize(double stepX, double stepY, double stepZ)
        {
            StepSizeX = stepX;
            StepSizeY = stepY;
            StepSizeZ = stepZ;
        }
    }

    public class VigraSigma
    {
        public double SigmaX;

        public double SigmaY;

        public double SigmaZ;

        public VigraSigma(double sigma)
        {
            SigmaX = sigma;
            SigmaY = sigma;
            SigmaZ = sigma;
        }

        public VigraSigma(double sigmaX, double sigmaY, double simgaZ)
        {
            SigmaX = sigmaX;
            SigmaY = sigmaY;
            SigmaZ = simgaZ;
        }
    }

    /// <summary>
    /// Pixel features of one input channel. The output buffer has the input's size and one
    /// channel per feature sample (Float32). Sigmas are in physical units and are divided by the
    /// step sizes; the Ilastik variants use the scale in pixels on every axis.
    /// </summary>
    public class VigraFeatureCalculation
    {
        public VigraFeatureCalculation()
        {
        }

        public static void GaussianSmoothing(ImageBuffer src, ImageBuffer dst, VigraSigma sigma, VigraStepSize step)
        {
            var v = new Volume(src);
            Write(dst, 0, v.Filter(Pixels(src, sigma, step), 0, 0, 0));
        }

        public static void GaussianSmoothingIlastik(ImageBuffer src, ImageBuffer dst, double scale, VigraSigma sigma, VigraStepSize step)
        {
            GaussianSmoothing(src, dst, new VigraSigma(scale), new VigraStepSize(1));
        }

        public static void GaussianGradientMagnitude(ImageBuffer src, ImageBuffer dst, VigraSigma sigma, VigraStepSize step)
        {
            var v = new Volume(src);
            var s = Pixels(src, sigma, step);
            var gx = v.Filter(s, 1, 0, 0);
            var gy = v.Filter(s, 0, 1, 0);
            var gz = v.Is3D ? v.Filter(s, 0, 0, 1) : new float[gx.Length];
            var m = new float[gx.Length];
            for (int i = 0; i < m.Length; i++) m[i] = (float)Math.Sqrt(gx[i] * gx[i] + gy[i] * gy[i] + gz[i] * gz[i]);
            Write(dst, 0, m);
        }

        public static void GaussianGradientMagnitudeIlastik(ImageBuffer src, ImageBuffer dst, double scale, VigraSigma sigma, VigraStepSize step)
        {
            GaussianGradientMagnitude(src, dst, new VigraSigma(scale), new VigraStepSize(1));
        }

        public static void LaplacianOfGaussian(ImageBuffer src, ImageBuffer dst, VigraSigma sigma, VigraStepSize step)
        {
            var v = new Volume(src);
            var s = Pixels(src, sigma, step);
            var l = v.Filter(s, 2, 0, 0);
            Add(l, v.Filter(s, 0, 2, 0));
            if (v.Is3D) Add(l, v.Filter(s, 0, 0, 2));
            Write(dst, 0, l);
        }

        public static void LaplacianOfGaussianIlastik(ImageBuffer src, ImageBuffer dst, double scale, VigraSigma sigma, VigraStepSize step)
        {
            LaplacianOfGaussian(src, dst, new VigraSigma(scale), new VigraStepSize(1));
        }

        /// <summary>
        /// Smoothing at sigma minus smoothing at 0.66 * sigma (the ilastik convention).
        /// </summary>
        public static void DifferenceOfGaussians(ImageBuffer src, ImageBuffer dst, VigraSigma sigma, VigraStepSize step)
        {
            var v = new Volume(src);
            var s = Pixels(src, sigma, step);
            var a = v.Filter(s, 0, 0, 0);
            var b = v.Filter(new[] { s[0] * 0.66, s[1] * 0.66, s[2] * 0.66 }, 0, 0, 0);
            for (int i = 0; i < a.Length; i++) a[i] -= b[i];
            Write(dst, 0, a);
        }

        public static void DifferenceOfGaussiansIlastik(ImageBuffer src, ImageBuffer dst, double scale, VigraSigma sigma, VigraStepSize step)
        {
            DifferenceOfGaussians(src, dst, new VigraSigma(scale), new VigraStepSize(1));
        }

        /// <summary>
        /// Tensor components xx, xy, yy in 2D; xx, xy, xz, yy, yz, zz in 3D.
        /// </summary>
        public static void HessianOfGaussian(ImageBuffer src, ImageBuffer dst, VigraSigma sigma, VigraStepSize step)
        {
            WriteAll(dst, Hessian(src, Pixels(src, sigma, step)));
        }

        public static void HessianOfGaussianIlastik(ImageBuffer src, ImageBuffer dst, double scale, VigraSigma sigma, VigraStepSize step)
        {
            HessianOfGaussian(src, dst, new VigraSigma(scale), new VigraStepSize(1));
        }

        public static void HessianOfGaussianEigenvalues(ImageBuffer src, ImageBuffer dst, VigraSigma sigma, VigraStepSize step)
        {
            WriteAll(dst, Eigenvalues(Hessian(src, Pixels(src, sigma, step))));
        }

        public static void HessianOfGaussianEigenvaluesIlastik(ImageBuffer src, ImageBuffer dst, double scale, VigraSigma sigma, VigraStepSize step)
        {
            HessianOfGaussianEigenvalues(src, dst, new VigraSigma(scale), new VigraStepSize(1));
        }

        /// <summary>
        /// Outer products of the gradient at the inner scale (half the sigma), smoothed at sigma.
        /// </summary>
        public static void StructureTensor(ImageBuffer src, ImageBuffer dst, VigraSigma sigma, VigraStepSize step)
        {
            WriteAll(dst, Structure(src, Pixels(src, sigma, step)));
        }

        public static void StructureTensorIlastik(ImageBuffer src, ImageBuffer dst, double scale, VigraSigma sigma, VigraStepSize step)
        {
            StructureTensor(src, dst, new VigraSigma(scale), new VigraStepSize(1));
        }

        public static void StructureTensorEigenvalues(ImageBuffer src, ImageBuffer dst, VigraSigma sigma, VigraStepSize step)
        {
            WriteAll(dst, Eigenvalues(Structure(src, Pixels(src, sigma, step))));
        }

        public static void StructureTensorEigenvaluesIlastik(ImageBuffer src, ImageBuffer dst, double scale, VigraSigma sigma, VigraStepSize step)
        {
            StructureTensorEigenvalues(src, dst, new VigraSigma(scale), new VigraStepSize(1));
        }

        private static double[] Pixels(ImageBuffer src, VigraSigma sigma, VigraStepSize step)
        {
            return new[] { sigma.SigmaX / step.StepSizeX, sigma.SigmaY / step.StepSizeY, sigma.SigmaZ / step.StepSizeZ };
        }

        private static float[][] Hessian(ImageBuffer src, double[] s)
        {
            var v = new Volume(src);
            if (!v.Is3D)
            {
                return new[] { v.Filter(s, 2, 0, 0), v.Filter(s, 1, 1, 0), v.Filter(s, 0, 2, 0) };
            }
            return new[] { v.Filter(s, 2, 0, 0), v.Filter(s, 1, 1, 0), v.Filter(s, 1, 0, 1),
                v.Filter(s, 0, 2, 0), v.Filter(s, 0, 1, 1), v.Filter(s, 0, 0, 2) };
        }

        private static float[][] Structure(ImageBuffer src, double[] s)
        {
            var v = new Volume(src);
            var inner = new[] { s[0] * 0.5, s[1] * 0.5, s[2] * 0.5 };
            var g = v.Is3D
                ? new[] { v.Filter(inner, 1, 0, 0), v.Filter(inner, 0, 1, 0), v.Filter(inner, 0, 0, 1) }
                : new[] { v.Filter(inner, 1, 0, 0), v.Filter(inner, 0, 1, 0) };
            int d = g.Length;
            var result = new float[d * (d + 1) / 2][];
            int k = 0;
            for (int a = 0; a < d; a++)
            {
                for (int b = a; b < d; b++)
                {
                    var p = new float[g[0].Length];
                    for (int i = 0; i < p.Length; i++) p[i] = g[a][i] * g[b][i];
                    result[k++] = new Volume(p, v.Width, v.Height, v.Depth).Filter(s, 0, 0, 0);
                }
            }
            return result;
        }

        /// <summary>
        /// Eigenvalues of the symmetric tensor per pixel, largest first.
        /// </summary>
        private static float[][] Eigenvalues(float[][] t)
        {
            int n = t[0].Length;
            if (t.Length == 3)
            {
                var e1 = new float[n];
                var e2 = new float[n];
                for (int i = 0; i < n; i++)
                {
                    double xx = t[0][i], xy = t[1][i], yy = t[2][i];
                    double mean = (xx + yy) / 2, r = Math.Sqrt((xx - yy) * (xx - yy) / 4 + xy * xy);
                    e1[i] = (float)(mean + r);
                    e2[i] = (float)(mean - r);
                }
                return new[] { e1, e2 };
            }
            var e = new[] { new float[n], new float[n], new float[n] };
            for (int i = 0; i < n; i++)
            {
                double a = t[0][i], b = t[1][i], c = t[2][i], d = t[3][i], f = t[4][i], g = t[5][i];
                double p1 = b * b + c * c + f * f;
                double l1, l2, l3;
                if (p1 == 0)
                {
                    var diag = new[] { a, d, g };
                    Array.Sort(diag);
                    l1 = diag[2]; l2 = diag[1]; l3 = diag[0];
                }
                else
                {
                    double q = (a + d + g) / 3;
                    double p2 = (a - q) * (a - q) + (d - q) * (d - q) + (g - q) * (g - q) + 2 * p1;
                    double p = Math.Sqrt(p2 / 6);
                    double ba = (a - q) / p, bd = (d - q) / p, bg = (g - q) / p, bb = b / p, bc = c / p, bf = f / p;
                    double det = ba * (bd * bg - bf * bf) - bb * (bb * bg - bf * bc) + bc * (bb * bf - bd * bc);
                    double r = Math.Max(-1, Math.Min(1, det / 2));
                    double phi = Math.Acos(r) / 3;
                    l1 = q + 2 * p * Math.Cos(phi);
                    l3 = q + 2 * p * Math.Cos(phi + 2 * Math.PI / 3);
                    l2 = 3 * q - l1 - l3;
                }
                e[0][i] = (float)l1;
                e[1][i] = (float)l2;
                e[2][i] = (float)l3;
            }
            return e;
        }

        private static void Add(float[] a, float[] b)
        {
            for (int i = 0; i < a.Length; i++) a[i] += b[i];
        }

        private static void WriteAll(ImageBuffer dst, float[][] channels)
        {
            for (int c = 0; c < channels.Length && c < dst.Channels; c++) Write(dst, c, channels[c]);
        }

        private static unsafe void Write(ImageBuffer dst, int channel, float[] values)
        {
            if (dst.PixelType != PixelType.Float32)
            {
                throw new ArgumentException("feature buffers must be Float32");
            }
            float* p = (float*)((byte*)dst.DataPtr + dst.GetVoxelOffset(0, 0, 0, channel));
            long n = Math.Min(values.Length, dst.PixelCount);
            for (long i = 0; i < n; i++) p[i] = values[i];
        }

        /// <summary>
        /// First channel of a buffer as floats, filtered axis by axis.
        /// </summary>
        private class Volume
        {
            private readonly float[] m_data;

            public readonly int Width, Height, Depth;

            public bool Is3D => Depth > 1;

            public unsafe Volume(ImageBuffer src)
            {
                Width = src.Width;
                Height = src.Height;
                Depth = src.Planes;
                m_data = new float[(long)Width * Height * Depth];
                byte* p = (byte*)src.DataPtr;
                for (long i = 0; i < m_data.Length; i++)
                {
                    switch (src.PixelType)
                    {
                        case PixelType.UInt8: m_data[i] = p[i]; break;
                        case PixelType.UInt16: m_data[i] = ((ushort*)p)[i]; break;
                        case PixelType.UInt32: m_data[i] = ((uint*)p)[i]; break;
                        case PixelType.Float32: m_data[i] = ((float*)p)[i]; break;
                        default: throw new NotSupportedException(src.PixelType.ToString());
                    }
                }
            }

            public Volume(float[] data, int width, int height, int depth)
            {
                m_data = data;
                Width = width;
                Height = height;
                Depth = depth;
            }

            public float[] Filter(double[] sigma, int orderX, int orderY, int orderZ)
            {
                int w = Width, h = Height;
                var r = Convolve(m_data, Kernel(sigma[0], orderX), 1, w, h * Depth, line => (long)line * w);
                r = Convolve(r, Kernel(sigma[1], orderY), w, h, w * Depth, line => (long)(line / w) * w * h + line % w);
                if (Is3D)
                {
                    r = Convolve(r, Kernel(sigma[2], orderZ), w * h, Depth, w * h, line => line);
                }
                return r;
            }

            /// <summary>
            /// 1D convolution of every line along one axis; start gives a line's first index.
            /// </summary>
            private static float[] Convolve(float[] src, double[] kernel, long stride, int length, int lines, Func<int, long> start)
            {
                var dst = new float[src.Length];
                int radius = kernel.Length / 2;
                for (int line = 0; line < lines; line++)
                {
                    long s = start(line);
                    for (int x = 0; x < length; x++)
                    {
                        double sum = 0;
                        for (int k = -radius; k <= radius; k++)
                        {
                            sum += kernel[k + radius] * src[s + Reflect(x - k, length) * stride];
                        }
                        dst[s + x * stride] = (float)sum;
                    }
                }
                return dst;
            }

            private static int Reflect(int i, int n)
            {
                if (n == 1) return 0;
                while (i < 0 || i >= n)
                {
                    if (i < 0) i = -i;
                    if (i >= n) i = 2 * n - 2 - i;
                }
                return i;
            }

            private static double[] Kernel(double sigma, int order)
            {
                if (sigma <= 0)
                {
                    return order == 0 ? new[] { 1.0 } : order == 1 ? new[] { 0.5, 0, -0.5 } : new[] { 1.0, -2, 1 };
                }
                int radius = (int)Math.Ceiling(3 * sigma + 0.5 * order);
                var k = new double[2 * radius + 1];
                double s2 = sigma * sigma;
                for (int i = -radius; i <= radius; i++)
                {
                    double g = Math.Exp(-i * i / (2 * s2)) / (Math.Sqrt(2 * Math.PI) * sigma);
                    // The kernel is applied as sum k[j] * f(x - j): derivatives carry their sign on j.
                    k[i + radius] = order == 0 ? g : order == 1 ? -i / s2 * g : (i * i - s2) / (s2 * s2) * g;
                }
                if (order == 0)
                {
                    double sum = 0;
                    foreach (var v in k) sum += v;
                    for (int i = 0; i < k.Length; i++) k[i] /= sum;
                }
                return k;
            }
        }
    }
}
