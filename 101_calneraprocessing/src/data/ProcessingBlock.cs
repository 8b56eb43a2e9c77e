/*
 * Defines the general pixel block, an untyped array plus a pixel type and bounds. Extensions fill
 * the block with one value or widen integer buffers to float. The Type field decides how Buffer is
 * cast, so the two must agree.
 */
using calnera.ImageAbstraction;

using System;


namespace calnera.processing.data
{
    public class ProcessingBlock
    {
        public Array Buffer = null!;
        public PixelType Type;
        public BlockBounds Bounds;

        /// <summary>
        /// Forwards to the volume of the bounds and does not consult the buffer length.
        /// </summary>
        public long Volume => Bounds.Volume;
    }

    public static class ProcessingBlockExtensions
    {
        /// <summary>
        /// Clamps the value to the target type's range, then casts, which truncates; for UInt8, 300
        /// becomes 255, -5 becomes 0 and 2.7 becomes 2. Float32 values are not clamped, and other
        /// pixel types leave the buffer untouched.
        /// </summary>
        public static void FillBlock(this ProcessingBlock block, double value)
        {
            switch (block.Type)
            {
                case PixelType.UInt8:
                    FillBlockCore(
                        (block.Buffer as byte[])!,
                        (byte)Math.Max(0, Math.Min(byte.MaxValue, value)));
                    break;
                case PixelType.UInt16:
                    FillBlockCore(
                        (block.Buffer as ushort[])!,
                        (ushort)Math.Max(0, Math.Min(ushort.MaxValue, value)));
                    break;
                case PixelType.UInt32:
                    FillBlockCore(
                        (block.Buffer as uint[])!,
                        (uint)Math.Max(0, Math.Min(uint.MaxValue, value)));
                    break;
                case PixelType.Float32:
                    FillBlockCore(
                        (block.Buffer as float[])!,
                        (float)value);
                    break;
            }
        }

        /// <summary>
        /// Writes the value to every element; an empty array is left as it is.
        /// </summary>
        public static void FillBlockCore<T>(T[] buffer, T value) 
        {
            for (int i = 0; i < buffer.Length; ++i)
            {
                buffer[i] = value;
            }
        }

        /// <summary>
        /// Float32 input returns the same instance rather than a copy. Other input gets a new float
        /// array of equal length, with the bounds copied. UInt32 values above 2^24 can round, so
        /// 16777217 becomes 16777216.
        /// </summary>
        public static ProcessingBlock ToFloatBlock(this ProcessingBlock block)
        {
            if (block.Type == PixelType.Float32)
            {
                return block; // Already a float
            }
            ProcessingBlock floatBlock = new ProcessingBlock
            {
                Bounds = block.Bounds,
                Type = PixelType.Float32,
                Buffer = new float[block.Buffer.Length]
            };
            var floatBuffer = floatBlock.Buffer as float[];
            switch (block.Type)
            {
                case PixelType.UInt8:
                    var byteBuffer = block.Buffer as byte[];
                    for (int i = 0; i < block.Buffer.Length; ++i)
                    {
                        floatBuffer![i] = byteBuffer![i];
                    }
                    break;
                case PixelType.UInt16:
                    var ushortBuffer = block.Buffer as ushort[];
                    for (int i = 0; i < block.Buffer.Length; ++i)
                    {
                        floatBuffer![i] = ushortBuffer![i];
                    }
                    break;
                case PixelType.UInt32:
                    var uintBuffer = block.Buffer as uint[];
                    for (int i = 0; i < block.Buffer.Length; ++i)
                    {
                        floatBuffer![i] = uintBuffer![i];
                    }
                    break;
            }
            return floatBlock;
        }
    }
}
