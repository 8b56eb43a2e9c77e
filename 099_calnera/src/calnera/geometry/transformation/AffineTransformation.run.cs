using System;
using System.Drawing;

using calnera.ImageAbstraction;

namespace calnera.geometry.transformation
{
    public partial class AffineTransformation
    {
        /// <summary>
        /// Fills the output volume: each output voxel (absolute pixel position times the output
        /// voxel size, in microns) is mapped back through the inverse of the transformation into
        /// the source volume and sampled there (nearest neighbour or trilinear); voxels that map
        /// outside the source get 0. Frames and channels are paired by their index in the two
        /// volumes' ranges.
        /// </summary>
        public virtual void run(IProgressMonitor monitor)
        {
            if (m_input == null || m_output == null)
                throw new InvalidOperationException("Source and output volume have to be set first.");
            double[,] inverse = Invert(m_transformation.Matrix);
            if (inverse == null)
                throw new InvalidOperationException("The transformation cannot be inverted.");
            double[] offset = m_transformation.Offset;
            int frames = Math.Min(m_input.FrameCount, m_output.FrameCount);
            int channels = Math.Min(m_input.ChannelCount, m_output.ChannelCount);
            Rectangle inRect = m_input.Bounds;
            Rectangle outRect = m_output.Bounds;
            int inDepth = m_input.Depth;
            bool linear = m_interpolation == InterpolationMode.LINEAR;
            monitor?.BeginTask(m_description ?? "Affine transformation", (double)frames * channels * m_output.Depth);
            for (int f = 0; f < frames; f++)
            {
                int inFrame = m_input.Frames[f];
                int outFrame = m_output.Frames[f];
                for (int c = 0; c < channels; c++)
                {
                    int inChannel = m_input.Channels[c];
                    int outChannel = m_output.Channels[c];
                    float[][] source = new float[inDepth][];
                    for (int z = 0; z < inDepth; z++)
                        source[z] = ReadPlane(m_input, inRect, m_input.Z + z, inFrame, inChannel);
                    for (int z = 0; z < m_output.Depth; z++)
                    {
                        if (monitor != null && monitor.IsCanceled)
                            return;
                        float[] values = new float[outRect.Width * outRect.Height];
                        double pz = (m_output.Z + z) * m_output.PixelZ - offset[2];
                        for (int y = 0; y < outRect.Height; y++)
                        {
                            double py = (outRect.Y + y) * m_output.PixelY - offset[1];
                            for (int x = 0; x < outRect.Width; x++)
                            {
                                double px = (outRect.X + x) * m_output.PixelX - offset[0];
                                double sx = (inverse[0, 0] * px + inverse[0, 1] * py + inverse[0, 2] * pz) / m_input.PixelX - inRect.X;
                                double sy = (inverse[1, 0] * px + inverse[1, 1] * py + inverse[1, 2] * pz) / m_input.PixelY - inRect.Y;
                                double sz = (m_input.PixelZ > 0 ? (inverse[2, 0] * px + inverse[2, 1] * py + inverse[2, 2] * pz) / m_input.PixelZ : 0) - m_input.Z;
                                values[y * outRect.Width + x] = linear ? SampleLinear(source, inRect.Width, inRect.Height, sx, sy, sz) : SampleNearest(source, inRect.Width, inRect.Height, sx, sy, sz);
                            }
                        }
                        WritePlane(m_output, outRect, m_output.Z + z, outFrame, outChannel, values);
                        m_output.fireRegionModified(outRect, m_output.Z + z, outFrame);
                        monitor?.Worked(1);
                    }
                }
            }
        }

        private static float SampleNearest(float[][] source, int width, int height, double x, double y, double z)
        {
            int ix = (int)Math.Floor(x + 0.5), iy = (int)Math.Floor(y + 0.5), iz = (int)Math.Floor(z + 0.5);
            if (ix < 0 || iy < 0 || iz < 0 || ix >= width || iy >= height || iz >= source.Length)
                return 0f;
            return source[iz][iy * width + ix];
        }

        private static float SampleLinear(float[][] source, int width, int height, double x, double y, double z)
        {
            if (x < -0.5 || y < -0.5 || z < -0.5 || x > width - 0.5 || y > height - 0.5 || z > source.Length - 0.5)
                return 0f;
            x = Math.Max(0, Math.Min(width - 1, x));
            y = Math.Max(0, Math.Min(height - 1, y));
            z = Math.Max(0, Math.Min(source.Length - 1, z));
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y), z0 = (int)Math.Floor(z);
            int x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1), z1 = Math.Min(z0 + 1, source.Length - 1);
            double fx = x - x0, fy = y - y0, fz = z - z0;
            double c00 = source[z0][y0 * width + x0] * (1 - fx) + source[z0][y0 * width + x1] * fx;
            double c10 = source[z0][y1 * width + x0] * (1 - fx) + source[z0][y1 * width + x1] * fx;
            double c01 = source[z1][y0 * width + x0] * (1 - fx) + source[z1][y0 * width + x1] * fx;
            double c11 = source[z1][y1 * width + x0] * (1 - fx) + source[z1][y1 * width + x1] * fx;
            double c0 = c00 * (1 - fy) + c10 * fy;
            double c1 = c01 * (1 - fy) + c11 * fy;
            return (float)(c0 * (1 - fz) + c1 * fz);
        }

        private static float[] ReadPlane(VolumeData volume, Rectangle rect, int plane, int frame, int channel)
        {
            int size = rect.Width * rect.Height;
            float[] values = new float[size];
            switch (volume.PixelType)
            {
                case PixelType.UInt8:
                    byte[] b = new byte[size];
                    volume.ReadChannelData(rect, b, plane, frame, channel);
                    for (int i = 0; i < size; i++) values[i] = b[i];
                    break;
                case PixelType.UInt16:
                    ushort[] s = new ushort[size];
                    volume.ReadChannelData(rect, s, plane, frame, channel);
                    for (int i = 0; i < size; i++) values[i] = s[i];
                    break;
                case PixelType.UInt32:
                    uint[] u = new uint[size];
                    volume.ReadChannelData(rect, u, plane, frame, channel);
                    for (int i = 0; i < size; i++) values[i] = u[i];
                    break;
                default:
                    volume.ReadChannelData(rect, values, plane, frame, channel);
                    break;
            }
            return values;
        }

        private static void WritePlane(VolumeData volume, Rectangle rect, int plane, int frame, int channel, float[] values)
        {
            int size = values.Length;
            switch (volume.PixelType)
            {
                case PixelType.UInt8:
                    byte[] b = new byte[size];
                    for (int i = 0; i < size; i++) b[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(values[i])));
                    volume.WriteChannelData(b, rect, plane, frame, channel);
                    break;
                case PixelType.UInt16:
                    ushort[] s = new ushort[size];
                    for (int i = 0; i < size; i++) s[i] = (ushort)Math.Max(0, Math.Min(65535, Math.Round(values[i])));
                    volume.WriteChannelData(s, rect, plane, frame, channel);
                    break;
                case PixelType.UInt32:
                    uint[] u = new uint[size];
                    for (int i = 0; i < size; i++) u[i] = (uint)Math.Max(0, Math.Min(uint.MaxValue, Math.Round(values[i])));
                    volume.WriteChannelData(u, rect, plane, frame, channel);
                    break;
                default:
                    volume.WriteChannelData(values, rect, plane, frame, channel);
                    break;
            }
        }

        /// <summary>The inverse of a 3 x 3 matrix, or null for a singular one.</summary>
        internal static double[,] Invert(double[,] m)
        {
            double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                       - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                       + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            if (Math.Abs(det) < 1e-12)
                return null;
            double[,] r = new double[3, 3];
            r[0, 0] = (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1]) / det;
            r[0, 1] = (m[0, 2] * m[2, 1] - m[0, 1] * m[2, 2]) / det;
            r[0, 2] = (m[0, 1] * m[1, 2] - m[0, 2] * m[1, 1]) / det;
            r[1, 0] = (m[1, 2] * m[2, 0] - m[1, 0] * m[2, 2]) / det;
            r[1, 1] = (m[0, 0] * m[2, 2] - m[0, 2] * m[2, 0]) / det;
            r[1, 2] = (m[0, 2] * m[1, 0] - m[0, 0] * m[1, 2]) / det;
            r[2, 0] = (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]) / det;
            r[2, 1] = (m[0, 1] * m[2, 0] - m[0, 0] * m[2, 1]) / det;
            r[2, 2] = (m[0, 0] * m[1, 1] - m[0, 1] * m[1, 0]) / det;
            return r;
        }
    }
}
