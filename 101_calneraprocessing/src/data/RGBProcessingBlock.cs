using calnera.ImageAbstraction;

using System;

namespace calnera.processing.data
{
    /// <summary>
    /// RGB block holding one uint per pixel; it converts implicitly to a UInt32 ProcessingBlock
    /// that shares the same buffer array and carries the same bounds.
    /// </summary>
    public class RGBProcessingBlock
    {
        public uint[] Buffer = null!;
        public BlockBounds Bounds;

        public static implicit operator ProcessingBlock(RGBProcessingBlock block)
        {
            return new ProcessingBlock
            {
                Bounds = block.Bounds,
                Buffer = block.Buffer,
                Type = PixelType.UInt32,
            };
        }
    }
}
