/*
 * Returns a frame's blocks starting from the middle index on each axis and moving outward, with x
 * varying fastest.
 */
using calnera.analysis.imageProcessing.processing;

namespace calnera.analysis.imageProcessing.strategies;

public class SpiralStrategy : Strategy
{
    protected override IEnumerable<Block> GetBlocksAsEnumerable(Block[,,] blocks)
    {
        var dimX = blocks.GetLength(0);
        var dimY = blocks.GetLength(1);
        var dimZ = blocks.GetLength(2);
        for (var i = 0; i < blocks.Length; i++)
        {
            var z = i / (dimX * dimY);
            var y = (i % (dimX * dimY)) / dimX;
            var x = i % dimX;

            var tx = GetIndex(dimX, x);
            var ty = GetIndex(dimY, y);
            var tz = GetIndex(dimZ, z);

            yield return blocks[tx, ty, tz];
        }
    }

    /// <summary>
    /// Maps step i to an index that alternates around the middle. With splits = 5 (middle 2), i =
    /// 0..4 gives 2, 1, 3, 0, 4.
    /// </summary>
    protected static int GetIndex(int splits, int i)
    {
        var middle = splits / 2;
        if (i % 2 == 0)
        {
            return middle + i / 2;
        }

        return middle - (i + 1) / 2;
    }
}
