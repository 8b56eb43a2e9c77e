/*
 * Label block holding one uint per pixel; it converts implicitly to a UInt32 ProcessingBlock that
 * shares the same buffer array and carries the same bounds.
 */
using calnera.ImageAbstraction;
using System;

namespace calnera.processing.data
{
    public class LabelProcessingBlock
    {
        public uint[] Buffer = null!;
        public BlockBounds Bounds;

        public static implicit operator ProcessingBlock(LabelProcessingBlock block)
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
