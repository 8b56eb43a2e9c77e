/*
 * Holds a float buffer together with its block bounds, and converts implicitly to a
 * ProcessingBlock typed Float32 that references the same array.
 */
using calnera.ImageAbstraction;

namespace calnera.processing.data;

public class DistanceMapProcessingBlock
{
    public float[] Buffer;
    public BlockBounds Bounds;

    public static implicit operator ProcessingBlock(DistanceMapProcessingBlock block)
    {
        return new ProcessingBlock() { Bounds = block.Bounds, Buffer = block.Buffer, Type = PixelType.Float32 };
    }

    public float this[int index] => Buffer[index];
}
