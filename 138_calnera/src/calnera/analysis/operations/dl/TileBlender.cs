/*
 * Computes per-pixel weights for blending overlapping tiles. For each side that has a neighbouring
 * split, the weight ramps linearly from 0 at the tile edge to 1 where the neighbour ends (left and
 * top) or begins (right and bottom).
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;

namespace calnera.analysis.operations.dl
{
    internal class TileBlender
    {
        private ImageTileDef m_tile;

        private int m_leftBorderStart;
        private int m_topBorderStart;

        private int m_rightBorderStart;
        private int m_bottomBorderStart;

        private float m_leftFactorStep;
        private float m_topFactorStep;

        private float m_rightFactorStep;
        private float m_bottomFactorStep;

        internal TileBlender(FixedRegionSplitter splitter, ImageRegion region, ModelShape inputShape, ImageTileDef tile)
        {
            m_tile = tile;

            // -1 and size+1 lie outside 0..size-1, so a side without a neighbour never lowers the
            // factor.
            m_leftBorderStart = -1;
            m_topBorderStart = -1;
            m_rightBorderStart = tile.TileWithBorder.Width + 1;
            m_bottomBorderStart = tile.TileWithBorder.Height + 1;

            var leftSplit = splitter.GetSplitWithOffset(tile.TileIndex, -1, 0);
            if (leftSplit != null)
            {
                // The neighbour is grown with the model's X/Y/Z sizes, so the overlap comes from
                // that grown extent rather than from the raw split.
                var leftSplitComplete = RegionUtils.MaintainMinimumDimensionSize(leftSplit.Value, region, inputShape.X, inputShape.Y, inputShape.Z);
                // The overlap width is in tile-local X; for example, a neighbour Right of 120 and
                // a tile Left of 100 give 20 and a step of 1/20, so x=10 weighs 0.5.
                m_leftBorderStart = leftSplitComplete.Right - tile.TileWithBorder.Left;
                m_leftFactorStep = 1.0f / m_leftBorderStart;
            }
            var topSplit = splitter.GetSplitWithOffset(tile.TileIndex, 0, -1);
            if (topSplit !=  null)
            {
                var topSplitComplete = RegionUtils.MaintainMinimumDimensionSize(topSplit.Value, region, inputShape.X, inputShape.Y, inputShape.Z);
                m_topBorderStart = topSplitComplete.Bottom - tile.TileWithBorder.Top;
                m_topFactorStep = 1.0f / m_topBorderStart;
            }

            var rightSplit = splitter.GetSplitWithOffset(tile.TileIndex, 1, 0);
            if (rightSplit != null)
            {
                var rightSplitComplete = RegionUtils.MaintainMinimumDimensionSize(rightSplit.Value, region, inputShape.X, inputShape.Y, inputShape.Z);
                m_rightBorderStart = rightSplitComplete.Left - tile.TileWithBorder.Left;
                // The ramp runs down to the last column W-1; for example, W=128 and a start of 108
                // give a step of 1/19, with weight 1 at x=108 and 0 at x=127.
                m_rightFactorStep = 1.0f / (tile.TileWithBorder.Width - m_rightBorderStart - 1);
            }
            var bottomSplit = splitter.GetSplitWithOffset(tile.TileIndex, 0, 1);
            if (bottomSplit != null)
            {
                var bottomSplitComplete = RegionUtils.MaintainMinimumDimensionSize(bottomSplit.Value, region, inputShape.X, inputShape.Y, inputShape.Z);
                m_bottomBorderStart = bottomSplitComplete.Top - tile.TileWithBorder.Top;
                m_bottomFactorStep = 1.0f / (tile.TileWithBorder.Height - m_bottomBorderStart - 1);
            }
        }

        /// <summary>
        /// Multiplies the ramps of every side the pixel falls in, so a corner under two overlaps
        /// gets their product (for example 0.5*0.5=0.25), and pixels outside every overlap keep 1.
        /// </summary>
        public float GetBlendFactor(int xi, int yi)
        {
            float factor = 1;
            if (m_leftBorderStart >= xi)
            {
                factor *= (m_leftFactorStep * xi);
            }
            if (m_topBorderStart >= yi)
            {
                factor *= (m_topFactorStep * yi);
            }
            if (m_rightBorderStart <= xi)
            {
                factor *= (m_rightFactorStep * (m_tile.TileWithBorder.Width - xi - 1));
            }
            if (m_bottomBorderStart <= yi)
            {
                factor *= (m_bottomFactorStep * (m_tile.TileWithBorder.Height - yi - 1));
            }
            return factor;
        }
    }
}
