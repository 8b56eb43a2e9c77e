/*
 * Holds one EVE channel's transfer function as a 256-entry buffer of 4 bytes per entry, with
 * colors in the first three bytes and opacity in the fourth, plus a 256×256 pre-integration table
 * built from those opacities. Opacity is stored as normalized curve points. buildATF scales them
 * to 0–255 through the data reader's channel range, rasterizes them into byte 3 of each entry and
 * then regenerates the table. The table therefore matches the buffer only after buildATF has run.
 * Colors come from the data reader (buildITF), a rainbow lookup or a copied buffer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using calnera.eve;
using calnera.eve.support;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.core;

namespace calnera.eveviewer.OpacityHandling
{
    internal class EveItf : IntensityTransferFunction
    {
        private SisDataReader m_dataReader;
        private int m_eveChannel;

        private PointF[] m_normalizedOpacityPoints;

        /// <summary>
        /// 256 entries of 4 bytes each: GetRGBValueForIntensity reads bytes 0, 1 and 2 as blue,
        /// green and red, and buildATF writes opacity into byte 3.
        /// </summary>
        private byte[] m_itfBuffer;
        private byte[] m_preIntegrationMap;

        private PointF[] GetScaledOpacityPoints()
        {
            bool is8Bit = m_dataReader.Scope.PixelType == PixelType.UInt8;
            var ch = (int)m_dataReader.GetSisChannel(m_eveChannel).Value;
            var cs = m_dataReader.Scope.GetChannelSettings(ch);
            return AtfPresets.MapTo8Bit(m_normalizedOpacityPoints, (float)cs.RangeMin, (float)cs.RangeMax, is8Bit);
        }

        #region properties

        /// <summary>
        /// A null value becomes an empty array, which buildATF then ignores because it needs at
        /// least two points.
        /// </summary>
        public PointF[] NormalizedOpacityPoints { get { return m_normalizedOpacityPoints; } set { m_normalizedOpacityPoints = value ?? Array.Empty<PointF>(); } }

        public void FillThumbnail(Image thumbnail)
        {
            // A 1×256 bitmap takes the 1024-byte buffer as one pixel per entry. Format32bppRgb
            // ignores the fourth byte, so only the colors show.
            using (Bitmap bmp = new Bitmap(1, 256, PixelFormat.Format32bppRgb))
            {
                BitmapData data = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.WriteOnly, bmp.PixelFormat);
                Marshal.Copy(m_itfBuffer, 0, data.Scan0, m_itfBuffer.Length);
                bmp.UnlockBits(data);
                bmp.RotateFlip(RotateFlipType.RotateNoneFlipY);
                using (var g = Graphics.FromImage(thumbnail))
                {
                    using (var tb = new TextureBrush(bmp))
                    {
                        tb.ScaleTransform(1, (float)thumbnail.Height / 256);
                        tb.WrapMode = System.Drawing.Drawing2D.WrapMode.Tile;
                        g.FillRectangle(tb, new Rectangle(Point.Empty, thumbnail.Size));
                    }
                }
            }
        }

        #endregion

        #region constructors


        /// <summary>
        /// Leaves the data reader null, so calling buildATF or CreateProperties on such an instance
        /// throws NullReferenceException. getDeepCopy creates its copies this way.
        /// </summary>
        internal EveItf(int eveChannel)
            : this(null, eveChannel)
        {
        }

        public EveItf(SisDataReader dataProvider, int eveChannel)
        {
            this.m_dataReader = dataProvider;
            this.m_eveChannel = eveChannel;
            init();
        }

        #endregion


        #region EVE required methods

        public void applyITF(IntensityTransferFunction itf)
        {
        }

        public IntensityTransferFunction getDeepCopy()
        {
            EveItf p = new EveItf(m_eveChannel);
            p.CopyITFBuffer(getITFBuffer());
            return p;
        }

        /// <summary>
        /// Returns the live array, not a copy. CopyITFBuffer and buildRaindbowItf replace the
        /// array, which leaves earlier references pointing at the old one.
        /// </summary>
        public byte[] getITFBuffer()
        {
            return m_itfBuffer;
        }

        public ItfProperties CreateProperties()
        {
            // Exports points in the scaled 0–255 form, not the normalized form stored here.
            return new ItfProperties() { OpacityPoints = GetScaledOpacityPoints() };
        }

        /// <summary>
        /// Normalizes the points against the channel's global intensity minimum and maximum, then
        /// rebuilds opacity and the pre-integration table.
        /// </summary>
        public void ApplyProperties(ItfProperties properties)
        {
            if (properties == null) { return; }

            float globalMin = (float)m_dataReader.GetGlobalMinIntensityValue(m_eveChannel);
            float globalMax = (float)m_dataReader.GetGlobalMaxIntensityValue(m_eveChannel);

            bool is8Bit = m_dataReader.Scope.PixelType == PixelType.UInt8;
            m_normalizedOpacityPoints = AtfPresets.Normalize(properties.OpacityPoints, globalMin, globalMax, is8Bit);

            buildATF();
        }

        #endregion


        #region private methods

        private void init()
        {
            m_itfBuffer = new byte[1024];
            m_preIntegrationMap = new byte[256 * 256];
            
            NormalizedOpacityPoints = AtfPresets.ThresholdMIP;
        }

        private void setDataProvider(SisDataReader dataReader)
        {
            this.m_dataReader = dataReader;
        }

        internal void buildATF()
        {
            PointF[] presetPoints = GetScaledOpacityPoints();

            // With fewer than two points, the buffer and the table keep their previous content.
            if (presetPoints.Length < 2)
            {
                return;
            }

            // Starts all zero. If the block below throws, entries not yet written stay zero and
            // are still copied into the buffer.
            byte[] intrinsic_itf = new byte[256];

            try
            {
                // X values serve as entry indices, and itf covers x0..xi through the offset len2 =
                // -x0. For example, points (50,0) and (150,255) give len 100 and 101 slots, and
                // entry 100 reads itf[50].
                int x0 = (int)presetPoints[0].X;
                int xi = (int)presetPoints[presetPoints.Length - 1].X;
                int len = xi - x0;
                int len2 = -x0;

                int[] itf = new int[len + 1];

                for (int i = 0; i < presetPoints.Length - 1; i++)
                {
                    Point pi = new Point((int)presetPoints[i].X, (int)presetPoints[i].Y);
                    Point pe = new Point((int)presetPoints[i + 1].X, (int)presetPoints[i + 1].Y);
                    int dx = pe.X - pi.X;

                    // Interpolates linearly and truncates to int: in the example, j=100 gives
                    // c=0.5 and 127.5, which is stored as 127. When two points share an X, the
                    // next segment overwrites that index with its own start value.
                    if (dx != 0)
                    {
                        for (int j = pi.X; j <= pe.X; j++)
                        {
                            float c = (float)(j - pi.X) / dx;
                            float valueY = (1 - c) * pi.Y + c * pe.Y;
                            itf[len2 + j] = (int)valueY;
                        }
                    }
                    else
                    {
                        itf[len2 + pi.X] = pi.Y;
                    }
                }


                // Below the first point opacity is 0, and above the last point it is the last
                // point's Y. In the example, entry 20 gets 0 and entry 200 gets 255.
                for (int i = 0; i < 256; i++)
                {
                    if (i < x0)
                    {
                        intrinsic_itf[i] = 0x00;
                    }
                    else if (i > xi)
                    {
                        var max = presetPoints[presetPoints.Length - 1].Y;
                        intrinsic_itf[i] = (byte)max;
                    }
                    else
                    {
                        int value = itf[i + len2];
                        intrinsic_itf[i] = (byte)value;
                    }
                }
            }
            catch
            {
            }


            for (int i = 0; i < 256; i++)
            {
                m_itfBuffer[i * 4 + 3] = intrinsic_itf[i];
            }

            // Must come after the alpha writes, because the table is derived from them.
            GeneratePreintegrationMap();
        }

        private void SetPreintegrationMap(byte[] preIntMap)
        {
            this.m_preIntegrationMap = new byte[256 * 256];
            Array.Copy(preIntMap, m_preIntegrationMap, m_preIntegrationMap.Length);
        }

        private void GeneratePreintegrationMap()
        {
            float[] firstPass = new float[256];

            // firstPass[i] is the trapezoid sum of opacity over the entries before i. With
            // constant opacity 100, firstPass[i] is 100*i. The last entry pairs with itself.
            float span = 0;
            for (int i = 0; i < 256; i++)
            {
                int index = i * 4 + 3;
                int index2 = Math.Min(i + 1, 255) * 4 + 3;
                float value = (m_itfBuffer[index] + m_itfBuffer[index2]) * 0.5f;

                firstPass[i] = span;
                span += value;
            }

            byte[] table = new byte[256 * 256];
            for (int back = 0; back < 256; back++)
            {
                for (int front = 0; front < 256; front++)
                {
                    int idx = back * 256 + front;
                    byte value = 0;

                    // The diagonal holds the entry's own opacity. Other cells hold the mean
                    // opacity between the two entries, whatever their order: with constant 100,
                    // (100*i1 - 100*i0)/(i1 - i0) gives 100.
                    if (back == front)
                    {
                        value = m_itfBuffer[back * 4 + 3];
                    }
                    else
                    {
                        int i0 = back;
                        int i1 = front;

                        if (i0 > i1)
                        {
                            int temp = i0; i0 = i1; i1 = temp;
                        }

                        float v = (firstPass[i1] - firstPass[i0]) / (i1 - i0);
                        value = (byte)Math.Min(255.0f, v);
                    }

                    table[idx] = value;
                }
            }


            // Arrays handed out earlier by GetPreintegrationMap are not updated.
            this.m_preIntegrationMap = table;
        }

        /// <summary>
        /// Copies exactly 1024 bytes into a new array, and a shorter source throws
        /// IndexOutOfRangeException. Opacity and the table are not rebuilt.
        /// </summary>
        public void CopyITFBuffer(byte[] itfBuffer)
        {
            m_itfBuffer = new byte[1024];

            for (int i = 0; i < 1024; i++)
            {
                m_itfBuffer[i] = itfBuffer[i];
            }
        }

        internal void buildITF()
        {
            // A failure is only logged. buildATF still rewrites byte 3 from the opacity points
            // either way.
            try
            {
                m_dataReader.fillItfBuffer(m_itfBuffer, m_eveChannel);
            }
            catch (Exception ex)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(LogManager.GetLogger(typeof(EveItf)), "Error applying the CTF.", ex);
            }

            buildATF();
        }

        internal void buildRaindbowItf()
        {
            // buildATF then writes up to index 1023 of the returned lookup.
            m_itfBuffer = Utilities.CreateRainbowLookup(0, 250, 256);
            buildATF();
        }

        /// <summary>
        /// Reads the bytes in blue, green, red order and returns full alpha. The intensity must lie
        /// in 0–255, or the index runs past the buffer.
        /// </summary>
        internal Color GetRGBValueForIntensity(int intensity)
        {
            if (m_itfBuffer == null) { return Color.Black; }

            var b = m_itfBuffer[intensity * 4];
            var g = m_itfBuffer[intensity * 4 + 1];
            var r = m_itfBuffer[intensity * 4 + 2];

            return Color.FromArgb(255, r, g, b);
        }

        public byte[] GetPreintegrationMap()
        {
            return m_preIntegrationMap;
        }

        #endregion
    }
}
