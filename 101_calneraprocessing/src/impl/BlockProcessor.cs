/*
 * Moves voxel data between typed image arrays and double accumulation buffers, block by block. The
 * abstract base holds the shared index mapping and the float intermediate copy. One subclass per
 * scalar pixel type casts the untyped Array to its element type, and GetTypedProcessor picks the
 * subclass for a pixel type. SumTo adds input voxels into a double buffer, and CopyTo writes a
 * double buffer back into a typed array. Both run one Parallel.For iteration per destination
 * voxel, so each iteration writes a distinct element.
 */
using System;
using calnera.processing.data;
using System.Threading.Tasks;

namespace calnera.processing.impl
{
    public abstract class BlockProcessor
    {
        public abstract void SumTo(Array input, BlockBounds inputBounds, BlockBounds outputBounds, double[] output, ParallelOptions parallelOptions);

        public abstract void CopyTo(BlockBounds inputBounds, double[] input, BlockBounds outputBounds, Array output, ParallelOptions parallelOptions);

        #region factory

        /// <summary>
        /// Only the four scalar types are mapped; any other value, compound types included, throws.
        /// A new processor is created on each call.
        /// </summary>
        public static BlockProcessor GetTypedProcessor(ImageAbstraction.PixelType pixelType) => pixelType switch
        {
            ImageAbstraction.PixelType.UInt8 => new UInt8BlockProcessor(),
            ImageAbstraction.PixelType.UInt16 => new UInt16BlockProcessor(),
            ImageAbstraction.PixelType.UInt32 => new UInt32BlockProcessor(),
            ImageAbstraction.PixelType.Float32 => new FloatBlockProcessor(),
            _ => throw new Exception("Invalid pixel type")
        };

        #endregion

        /// <summary>
        /// Maps a linear index inside the source block to the linear index of the same absolute
        /// voxel inside the target block; both blocks are laid out x fastest, then y, then z.
        /// Example: source X1=10, Y1=0, Z1=0, SizeX=4, SizeY=3 with index 5 gives x=11, y=1, z=0; a
        /// target at X1=8, Y1=0, Z1=0 with SizeX=6 yields (0*SizeY+1)*6+3=9. The result is a valid
        /// index only when the source voxel lies inside the target block.
        /// </summary>
        protected long GetIndex(BlockBounds source, BlockBounds target, long index)
        {
            long x = index % source.SizeX + source.X1;
            long y = index / source.SizeX % source.SizeY + source.Y1;
            long z = index / (source.SizeX * source.SizeY) + source.Z1;
            return ((z - target.Z1) * target.SizeY + (y - target.Y1)) * target.SizeX + x - target.X1;
        }

        public void CopyTo(BlockBounds inputBounds, double[] input, IntermediateBlock output, int layer, ParallelOptions parallelOptions)
        {
            // Iterates over the destination block and reads the matching voxel from the input
            // block. Each double is narrowed to float when it is stored into the given layer row.
            Parallel.For(0, output.Bounds.Volume, parallelOptions, i =>
            {
                output.Buffers[layer, i] = (float)input[GetIndex(output.Bounds, inputBounds, i)];
            });
        }
    }

    class UInt8BlockProcessor : BlockProcessor
    {
        /// <summary>
        /// Reads each output voxel's counterpart from the input block and adds it. Output must
        /// therefore already hold zeros or a running sum, and repeated calls accumulate several
        /// inputs.
        /// </summary>
        public override void SumTo(Array input, BlockBounds inputBounds, BlockBounds outputBounds, double[] output, ParallelOptions parallelOptions)
        {
            byte[] buffer = (byte[])input;
            Parallel.For(0L, outputBounds.Volume, parallelOptions, i =>
            {
                output[i] += buffer[GetIndex(outputBounds, inputBounds, i)];
            });
        }

        public override void CopyTo(BlockBounds inputBounds, double[] input, BlockBounds outputBounds, Array output, ParallelOptions parallelOptions)
        {
            byte[] buffer = (byte[])output;
            // The loop bound is the typed array's length, and each index is decoded against
            // outputBounds, so the array is treated as laid out exactly as that block. Casting the
            // double discards any fractional part.
            Parallel.For(0, buffer.Length, parallelOptions, i =>
            {
                buffer[i] = (byte)input[GetIndex(outputBounds, inputBounds, i)];
            });
        }
    }

    class UInt16BlockProcessor : BlockProcessor
    {
        public override void SumTo(Array input, BlockBounds inputBounds, BlockBounds outputBounds, double[] output, ParallelOptions parallelOptions)
        {
            ushort[] buffer = (ushort[])input;
            Parallel.For(0L, outputBounds.Volume, parallelOptions, i =>
            {
                output[i] += buffer[GetIndex(outputBounds, inputBounds, i)];
            });
        }

        public override void CopyTo(BlockBounds inputBounds, double[] input, BlockBounds outputBounds, Array output, ParallelOptions parallelOptions)
        {
            ushort[] buffer = (ushort[])output;
            Parallel.For(0, buffer.Length, parallelOptions, i =>
            {
                buffer[i] = (ushort)input[GetIndex(outputBounds, inputBounds, i)];
            });
        }
    }

    class UInt32BlockProcessor : BlockProcessor
    {
        public override void SumTo(Array input, BlockBounds inputBounds, BlockBounds outputBounds, double[] output, ParallelOptions parallelOptions)
        {
            uint[] buffer = (uint[])input;
            Parallel.For(0L, outputBounds.Volume, parallelOptions, i =>
            {
                output[i] += buffer[GetIndex(outputBounds, inputBounds, i)];
            });
        }

        public override void CopyTo(BlockBounds inputBounds, double[] input, BlockBounds outputBounds, Array output, ParallelOptions parallelOptions)
        {
            uint[] buffer = (uint[])output;
            Parallel.For(0, buffer.Length, parallelOptions, i =>
            {
                buffer[i] = (uint)input[GetIndex(outputBounds, inputBounds, i)];
            });
        }
    }

    class FloatBlockProcessor : BlockProcessor
    {
        public override void SumTo(Array input, BlockBounds inputBounds, BlockBounds outputBounds, double[] output, ParallelOptions parallelOptions)
        {
            float[] buffer = (float[])input;
            Parallel.For(0L, outputBounds.Volume, parallelOptions, i =>
            {
                output[i] += buffer[GetIndex(outputBounds, inputBounds, i)];
            });
        }

        public override void CopyTo(BlockBounds inputBounds, double[] input, BlockBounds outputBounds, Array output, ParallelOptions parallelOptions)
        {
            float[] buffer = (float[])output;
            Parallel.For(0, buffer.Length, parallelOptions, i =>
            {
                buffer[i] = (float)input[GetIndex(outputBounds, inputBounds, i)];
            });
        }
    }
}
