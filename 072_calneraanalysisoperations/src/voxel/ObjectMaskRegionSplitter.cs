/*
 * Divides a rectangle into a grid of tiles. The constructor fixes the number of columns and rows.
 * GetSplit returns the tile for a row-major index, with the last column and row taking any
 * rounding remainder so the tiles cover the region exactly.
 */
using System;
using System.Drawing;

namespace calnera.analysisoperations.voxel
{

    class ObjectMaskRegionSplitter
    {
        #region Members
        Rectangle m_Region = new Rectangle();
        /// <summary>
        /// Column count and row count; SplitCount is their product.
        /// </summary>
        int[] m_Splits = null;
        #endregion

        #region Constructors / Destructors
        public ObjectMaskRegionSplitter(Rectangle region, int requestNumberOfSplits)
        {
            m_Region = region;
            m_Splits = ComputeSplits(region, requestNumberOfSplits);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the number of splits
        /// </summary>
        public int SplitCount
        { get { return m_Splits[0] * m_Splits[1]; } }
        public Rectangle Region
        { get { return m_Region; } }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns a region for the given index
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public Rectangle GetSplit(int i)
        {
            if (i < 0 || i >= SplitCount)
            { throw new ArgumentOutOfRangeException("i"); }

            // Row-major order: with 3 columns, index 4 is column 1, row 1.
            int x = i % (m_Splits[0]);
            int y = i / (m_Splits[0]);

            double ww = m_Region.Width / (double)m_Splits[0];
            double hh = m_Region.Height / (double)m_Splits[1];

            int x0 = (int)(x * ww);
            int y0 = (int)(y * hh);
            // For example, a width of 1001 in 2 columns gives ww = 500.5, tile 0 at 0 with width
            // 500, and tile 1 at 500 with the remaining 501.
            int wRat = (x < m_Splits[0] - 1) ? (int)((x + 1) * ww) - x0 : m_Region.Width - x0;
            int hRat = (y < m_Splits[1] - 1) ? (int)((y + 1) * hh) - y0 : m_Region.Height - y0;

            return new Rectangle(m_Region.X + x0, m_Region.Y + y0, wRat, hRat);
        }
        #endregion

        #region Private Methods
        static int[] ComputeSplits(Rectangle region, int requestNumberOfSplits)
        {
            // Splits one axis at a time, always the one whose tiles are currently larger (X on a
            // tie). Each step adds as many tiles as the other axis has splits, until the total
            // reaches the request or that axis is down to one-pixel tiles.
            int[] splits = new[] { 1, 1 };
            int[] max = new[] { region.Width, region.Height };
            int[] size = new[] { region.Width, region.Height };


            int total = 1;
            // Runs at least once, so a request of 1 still splits a region wider or taller than one
            // pixel; for example, 3000×500 with a request of 2 gives 2 columns and 1 row.
            do
            {
                int min = 0;
                for (int i = 0; i < 2; i++)
                {
                    if (size[min] < size[i])
                    {
                        min = i;
                    }
                }
                int mul = 1;
                for (int i = 0; i < 2; i++)
                {
                    if (i != min)
                    {
                        mul *= splits[i];
                    }
                }

                total += mul;
                if (splits[min] == max[min])
                {
                    return splits;
                }
                splits[min]++;
                size[min] = max[min] / splits[min];
            } while (total < requestNumberOfSplits);
            
            return splits;
        }

        #endregion
    }
}
