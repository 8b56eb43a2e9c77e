/*
 * Mask block holding one byte per pixel; it converts implicitly to a UInt8 ProcessingBlock that
 * shares the same buffer array and carries the same bounds.
 */
using calnera.ImageAbstraction;
using System;

namespace calnera.processing.data
{
    public class MaskProcessingBlock
    {
        public byte[] Buffer = null!;
        public BlockBounds Bounds;

        public static implicit operator ProcessingBlock(MaskProcessingBlock block)
        {
            return new ProcessingBlock
            {
                Bounds = block.Bounds,
                Buffer = block.Buffer,
                Type = PixelType.UInt8,
            };
        }
    }
}
