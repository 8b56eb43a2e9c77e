/*
 * Helpers for 4-D float tensors laid out as channel, z, y, x (dimension 0 is looped as channels
 * and dimension 1 takes the z offset), used to process an image in 2-D tiles from one z plane.
 * Tiles are cut out with ExtractTile2D or ExtractScaledTile2D; both reflect coordinates that fall
 * past the image edge through Mirror, and the scaled variant also samples bilinearly. Results go
 * back either by plain copy (WriteTile2DFast) or by BlendTile2D, which adds window-weighted values
 * into a shared average buffer and a matching weights buffer. ResolveAverage then divides those
 * sums once blending is done. Transpose, Scale, Batch and Export reorder, resize, slice or dump
 * tensors around that flow.
 */
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.IO;

namespace calnera.analysis.operations.cellpose;

public static class TensorUtil
{
    /// <summary>
    /// Returns entry i along the first dimension as a tensor of one rank lower.
    /// </summary>
    public static DenseTensor<T> Batch<T>(this DenseTensor<T> tensor, int i)
    {
        if (tensor.Dimensions.Length < 2)
        {
            throw new ArgumentException("Invalid tensor dimensions.");
        }

        // For shape [4, 3, 64, 64] the first stride is 3*64*64 = 12288, so entry 2 starts at
        // element 24576.
        var elementsPerBatch = tensor.Strides[0];
        // The result wraps a slice of the same Memory, so writes through it change the parent
        // tensor. An i past the first dimension makes Slice throw.
        return new DenseTensor<T>(tensor.Buffer.Slice(i * elementsPerBatch, elementsPerBatch), tensor.Dimensions.Slice(1), false);
    }

    /// <summary>
    /// Copies a tile of shape [C, Y, X] from plane sourceOffsetZ of a [C, Z, Y, X] source, starting
    /// at the given x/y offset. The loops run over the source's channel count, so the tile needs at
    /// least that many channels.
    /// </summary>
    public static void ExtractTile2D<T>(this DenseTensor<T> source, int sourceOffsetX, int sourceOffsetY, int sourceOffsetZ, DenseTensor<T> tile)
    {
        // The fast path needs the whole tile inside the source in x and y. The z offset is not
        // checked on either path.
        if (sourceOffsetX >= 0 && sourceOffsetX + tile.Dimensions[2] <= source.Dimensions[3] && sourceOffsetY >= 0 && sourceOffsetY + tile.Dimensions[1] <= source.Dimensions[2])
        {
            // Offset of the tile's top-left element within channel 0. Each channel adds its own
            // stride below.
            var tileOffset = sourceOffsetX + sourceOffsetY * source.Strides[2] + sourceOffsetZ * source.Strides[1];
            for (var c = 0; c < source.Dimensions[0]; ++c)
            {
                var i = c * source.Strides[0] + tileOffset;
                var j = c * tile.Strides[0];
                for (var y = 0; y < tile.Dimensions[1]; ++y)
                {
                    // Whole rows can be copied as spans because the innermost stride of these
                    // tensors is 1. The next row is one y stride further on.
                    source.Buffer.Slice(i, tile.Dimensions[2]).Span.CopyTo(tile.Buffer.Slice(j, tile.Dimensions[2]).Span);
                    i += source.Strides[2];
                    j += tile.Strides[1];
                }
            }
        }
        else
        {
            // Slow path, used when the tile overhangs an edge. Each row and column index outside
            // the source is reflected with Mirror, so the padding mirrors the image instead of
            // filling in zeros.
            for (var c = 0; c < source.Dimensions[0]; ++c)
            {
                var tileOffset = c * tile.Strides[0];
                var sourceOffset = c * source.Strides[0] + sourceOffsetZ * source.Strides[1];
                for (var y = 0; y < tile.Dimensions[1]; ++y)
                {
                    var scaledY = y + sourceOffsetY;
                    if (scaledY < 0 || scaledY >= source.Dimensions[2])
                    {
                        scaledY = Mirror(scaledY, source.Dimensions[2] - 1);
                    }

                    var syo = sourceOffset + scaledY * source.Strides[2];
                    // The span covers the full source row, so the reflected column sx can index it
                    // directly.
                    var source_span = source.Buffer.Slice(syo, source.Dimensions[3]).Span;
                    var tile_span = tile.Buffer.Slice(tileOffset, tile.Dimensions[2]).Span;
                    for (var x = 0; x < tile.Dimensions[2]; ++x)
                    {
                        var sx = x + sourceOffsetX;
                        if (sx < 0 || sx >= source.Dimensions[3])
                        {
                            sx = Mirror(sx, source.Dimensions[3] - 1);
                        }
                        tile_span[x] = source_span[sx];
                    }
                    tileOffset += tile.Strides[1];
                }
            }
        }
    }

    /// <summary>
    /// Fills the tile by bilinear sampling of one z plane of the source. The offsets are given in
    /// scaled space, and each tile pixel maps back to source coordinate (d + offset) / scaling.
    /// </summary>
    public static void ExtractScaledTile2D(this DenseTensor<float> unscaledSource, int scaledSourceOffsetX, int scaledSourceOffsetY, int sourceOffsetZ, double scalingX, double scalingY, DenseTensor<float> tile)
    {
        for (var c = 0; c < tile.Dimensions[0]; ++c)
        {
            for (var dy = 0; dy < tile.Dimensions[1]; ++dy)
            {
                // Example: scalingY 2, dy 3, offset 0 gives sy_real 1.5, so rows 1 and 2 are used,
                // each with weight 0.5. When sy_real is a whole number, ty1 equals ty2 and wy1 is
                // 0.
                var sy_real = (dy + scaledSourceOffsetY) / scalingY;
                var ty1 = (int)Math.Floor(sy_real);
                var ty2 = (int)Math.Ceiling(sy_real);
                var wy1 = sy_real - ty1;
                var wy0 = 1.0 - wy1;
                // The weights have already been taken from the unreflected position. Reflection
                // only changes which pixels are read.
                if (ty1 < 0 || ty1 >= unscaledSource.Dimensions[2])
                {
                    ty1 = Mirror(ty1, unscaledSource.Dimensions[2] - 1);
                }
                if (ty2 < 0 || ty2 >= unscaledSource.Dimensions[2])
                {
                    ty2 = Mirror(ty2, unscaledSource.Dimensions[2] - 1);
                }

                for (var dx = 0; dx < tile.Dimensions[2]; ++dx)
                {
                    var sx_real = (dx + scaledSourceOffsetX) / scalingX;
                    var tx1 = (int)Math.Floor(sx_real);
                    var tx2 = (int)Math.Ceiling(sx_real);
                    var wx1 = sx_real - tx1;
                    var wx0 = 1.0 - wx1;
                    if (tx1 < 0 || tx1 >= unscaledSource.Dimensions[3])
                    {
                        tx1 = Mirror(tx1, unscaledSource.Dimensions[3] - 1);
                    }
                    if (tx2 < 0 || tx2 >= unscaledSource.Dimensions[3])
                    {
                        tx2 = Mirror(tx2, unscaledSource.Dimensions[3] - 1);
                    }

                    // The four weights are products of complementary pairs, so they always sum to
                    // 1.
                    var w00 = wx0 * wy0;
                    var w01 = wx1 * wy0;
                    var w10 = wx0 * wy1;
                    var w11 = wx1 * wy1;

                    var p00 = unscaledSource[c, sourceOffsetZ, ty1, tx1];
                    var p01 = unscaledSource[c, sourceOffsetZ, ty1, tx2];
                    var p10 = unscaledSource[c, sourceOffsetZ, ty2, tx1];
                    var p11 = unscaledSource[c, sourceOffsetZ, ty2, tx2];

                    tile[c, dy, dx] = (float)(w00 * p00 + w01 * p01 + w10 * p10 + w11 * p11);
                }
            }
        }
    }

    /// <summary>
    /// Reflects x into the range 0..l, where l is the last valid index, without repeating the edge
    /// pixel. With l = 9: -1 maps to 1 and 10 maps to 8. -12 would give 12 and is clamped to 9.
    /// With l = 0 every input maps to 0.
    /// </summary>
    private static int Mirror(int x, int l)
    {
        return Math.Min(l, Math.Abs(l - Math.Abs(x - l)));
    }

    /// <summary>
    /// Returns a copy of a 4-D tensor with dimension 0 kept in place and input dimensions dimZ,
    /// dimY and dimX moved to positions 1, 2 and 3. Only the rank is checked; with the three
    /// arguments a permutation of 1..3, every element is copied exactly once.
    /// </summary>
    internal static DenseTensor<float> Transpose(DenseTensor<float> input, int dimZ, int dimY, int dimX)
    {
        if (input.Dimensions.Length != 4)
        {
            throw new ArgumentException("Invalid tensor dimensions.");
        }

        // Example: input [2, 5, 6, 7] with dimZ 3, dimY 2, dimX 1 gives shape [2, 7, 6, 5].
        var resultShape = new int[4]
        {
            input.Dimensions[0],
            input.Dimensions[dimZ],
            input.Dimensions[dimY],
            input.Dimensions[dimX]
        };

        var result = new DenseTensor<float>(resultShape, false);

        var inputSpan = input.Buffer.Span;
        var resultSpan = result.Buffer.Span;

        for (var c = 0; c < input.Dimensions[0]; ++c)
        {
            for (var dz = 0; dz < result.Dimensions[1]; ++dz)
            {
                for (var dy = 0; dy < result.Dimensions[2]; ++dy)
                {
                    // Walking the input by the strides of the chosen dimensions reads it in the
                    // result's order, while the result is written sequentially.
                    var iidx = c * input.Strides[0] + dz * input.Strides[dimZ] + dy * input.Strides[dimY];
                    var ridx = c * result.Strides[0] + dz * result.Strides[1] + dy * result.Strides[2];
                    for (var dx = 0; dx < result.Dimensions[3]; ++dx)
                    {
                        resultSpan[ridx] = inputSpan[iidx];
                        iidx += input.Strides[dimX];
                        ridx += result.Strides[3];
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Resizes a [C, Y, X] tensor by bilinear interpolation, rounding each new extent up. Output
    /// pixel d samples source coordinate d / scaling.
    /// </summary>
    internal static DenseTensor<float> Scale(DenseTensor<float> input, double scalingX, double scalingY)
    {
        // Example: width 10 at scaling 1.5 gives nx = ceil(15.0) = 15.
        var nx = (int)Math.Ceiling(input.Dimensions[2] * scalingX);
        var ny = (int)Math.Ceiling(input.Dimensions[1] * scalingY);
        var dim = new int[3] { input.Dimensions[0], ny, nx };
        var output = new DenseTensor<float>(dim, false);
        for (var c = 0; c < input.Dimensions[0]; ++c)
        {
            for (var dy = 0; dy < ny; ++dy)
            {
                var sy_real = dy / scalingY;
                var ty1 = (int)Math.Floor(sy_real);
                var ty2 = (int)Math.Ceiling(sy_real);
                var wy1 = sy_real - ty1;
                var wy0 = 1.0 - wy1;
                if (ty1 < 0 || ty1 >= input.Dimensions[1])
                {
                    ty1 = Mirror(ty1, input.Dimensions[1] - 1);
                }
                if (ty2 < 0 || ty2 >= input.Dimensions[1])
                {
                    ty2 = Mirror(ty2, input.Dimensions[1] - 1);
                }

                for (var dx = 0; dx < nx; ++dx)
                {
                    var sx_real = dx / scalingX;
                    var tx1 = (int)Math.Floor(sx_real);
                    var tx2 = (int)Math.Ceiling(sx_real);
                    var wx1 = sx_real - tx1;
                    var wx0 = 1.0 - wx1;
                    if (tx1 < 0 || tx1 >= input.Dimensions[2])
                    {
                        tx1 = Mirror(tx1, input.Dimensions[2] - 1);
                    }
                    // Continuing that example: dx 14 gives sx_real 9.33, so tx2 is 10. Mirror
                    // turns 10 into 8, and that pixel blends columns 9 and 8.
                    if (tx2 < 0 || tx2 >= input.Dimensions[2])
                    {
                        tx2 = Mirror(tx2, input.Dimensions[2] - 1);
                    }

                    var w00 = wx0 * wy0;
                    var w01 = wx1 * wy0;
                    var w10 = wx0 * wy1;
                    var w11 = wx1 * wy1;

                    var p00 = input[c, ty1, tx1];
                    var p01 = input[c, ty1, tx2];
                    var p10 = input[c, ty2, tx1];
                    var p11 = input[c, ty2, tx2];

                    output[c, dy, dx] = (float)(w00 * p00 + w01 * p01 + w10 * p10 + w11 * p11);
                }
            }
        }
        return output;
    }

    /// <summary>
    /// Fast unblended tile write.
    /// Requires that tile Z/Y/X dimenensions are 1/2/3
    /// </summary>
    public static void WriteTile2DFast(this DenseTensor<float> tile, int offsetX, int offsetY, int offsetZ, DenseTensor<float> output)
    {
        if (tile is null)
        {
            throw new ArgumentNullException(nameof(tile));
        }
        if (output is null)
        {
            throw new ArgumentNullException(nameof(output));
        }
        if (tile.Dimensions.Length != 3)
        {
            throw new ArgumentException("Invalid tile buffer dimensions.");
        }
        // Unlike the extraction methods, this write does not clip or reflect. Any tile that would
        // reach past the output in x, y or z is rejected.
        if (offsetZ < 0 || offsetZ >= output.Dimensions[1] ||
            offsetX < 0 || offsetX + tile.Dimensions[2] > output.Dimensions[3] ||
            offsetY < 0 || offsetY + tile.Dimensions[1] > output.Dimensions[2])
        {
            throw new ArgumentException("Tile exceeds output buffer bounds.");
        }
        if (tile.Dimensions[0] != output.Dimensions[0])
        {
            throw new ArgumentException("Channel count for tile and output buffer doesn't match.");
        }

        // Offset of the tile's top-left element in output channel 0. Each channel then adds
        // output.Strides[0].
        var tileOffset = offsetX + offsetY * output.Strides[2] + offsetZ * output.Strides[1];
        for (var c = 0; c < tile.Dimensions[0]; ++c)
        {
            var ro = tileOffset + c * output.Strides[0];
            var io = c * tile.Strides[0];
            for (var y = 0; y < tile.Dimensions[1]; ++y)
            {
                var result_span = output.Buffer.Slice(ro, tile.Dimensions[2]).Span;
                var tile_span = tile.Buffer.Slice(io, tile.Dimensions[2]).Span;
                // Rows are copied as contiguous spans because x is the innermost dimension with
                // stride 1.
                tile_span.CopyTo(result_span);
                ro += output.Strides[2];
                io += tile.Strides[1];
            }
        }
    }

    /// <summary>
    /// Adds one tile into a running weighted sum. Each tile pixel is multiplied by a window factor
    /// from BlendUtil.Window, based on its position and the border sizes, and added to average[c,
    /// offsetZ, y, x]. The same factor is added to weights[offsetZ, y, x]. Tile parts outside the
    /// buffers in x or y are dropped.
    /// </summary>
    public static void BlendTile2D(this DenseTensor<float> tile, TileBorder2D border, int offsetX, int offsetY, int offsetZ, DenseTensor<float> average, DenseTensor<float> weights)
    {
        if (tile is null)
        {
            throw new ArgumentNullException(nameof(tile));
        }
        if (average is null)
        {
            throw new ArgumentNullException(nameof(average));
        }
        if (weights is null)
        {
            throw new ArgumentNullException(nameof(weights));
        }
        if (tile.Dimensions.Length != 3)
        {
            throw new ArgumentException("Invalid tile buffer dimensions.");
        }
        if (average.Dimensions.Length != 4)
        {
            throw new ArgumentException("Invalid average buffer dimensions.");
        }
        if (weights.Dimensions.Length != 3)
        {
            throw new ArgumentException("Invalid weights buffer dimensions.");
        }
        // Weights are shaped [Z, Y, X], matching average [C, Z, Y, X] without its channel
        // dimension.
        if (average.Dimensions[3] != weights.Dimensions[2] || average.Dimensions[2] != weights.Dimensions[1] || average.Dimensions[1] != weights.Dimensions[0])
        {
            throw new ArgumentException("Size of the average and weight buffer doen't match.");
        }
        // Only z is range-checked. Offsets in x and y may be negative or overhang, since those
        // rows and columns are clipped below.
        if (offsetZ < 0 || offsetZ >= average.Dimensions[1])
        {
            throw new ArgumentException("Tile exceeds average buffer bounds.");
        }

        // bx holds the per-column factor wx * wy for the current row. It is refilled on every row.
        var bx = new float[tile.Dimensions[2]];
        var tileOffset = 0;

        for (var y = 0; y < tile.Dimensions[1]; ++y)
        {
            var absoluteY = y + offsetY;
            // Rows above the buffer are skipped, but tileOffset still moves forward so later rows
            // read the right tile row. Rows past the bottom end the loop because every later row
            // is also outside.
            if (absoluteY < 0)
            {
                tileOffset += tile.Strides[1];
                continue;
            }
            if (absoluteY >= average.Dimensions[2])
            {
                break;
            }

            var wy = BlendUtil.Window(y, tile.Dimensions[1], border.Top, border.Bottom);
            for (var x = 0; x < bx.Length; ++x)
            {
                var wx = BlendUtil.Window(x, tile.Dimensions[2], border.Left, border.Right);
                bx[x] = wx * wy;
            }

            for (var c = 0; c < tile.Dimensions[0]; ++c)
            {
                var ao = absoluteY * average.Strides[2] + offsetZ * average.Strides[1] + c * average.Strides[0];
                var io = tileOffset + c * tile.Strides[0];

                // The span covers a whole x row of the average buffer, so absoluteX indexes it
                // directly.
                var ai = average.Buffer.Slice(ao, average.Strides[2]).Span;
                var ii = tile.Buffer.Slice(io, tile.Dimensions[2]).Span;

                for (var x = 0; x < tile.Dimensions[2]; ++x)
                {
                    var absoluteX = x + offsetX;
                    if (absoluteX < 0)
                    {
                        continue;
                    }
                    if (absoluteX >= average.Dimensions[3])
                    {
                        break;
                    }

                    ai[absoluteX] += ii[x] * bx[x];
                }
            }

            // The weights are added once per pixel rather than once per channel, so each channel's
            // sum can be divided by the same total.
            var wo = absoluteY * weights.Strides[1] + offsetZ * weights.Strides[0];
            var wi = weights.Buffer.Slice(wo, weights.Strides[1]).Span;

            for (var x = 0; x < tile.Dimensions[2]; ++x)
            {
                var absoluteX = x + offsetX;
                if (absoluteX < 0)
                {
                    continue;
                }
                if (absoluteX >= weights.Dimensions[2])
                {
                    break;
                }

                wi[absoluteX] += bx[x];
            }

            tileOffset += tile.Strides[1];
        }
    }

    /// <summary>
    /// Turns the sums built by BlendTile2D into weighted means by dividing every channel value by
    /// its pixel's total weight. It belongs after the last blend into these buffers; a later blend
    /// would mix means with sums.
    /// </summary>
    public static void ResolveAverage(this DenseTensor<float> average, DenseTensor<float> weights)
    {
        if (average is null)
        {
            throw new ArgumentNullException(nameof(average));
        }
        if (weights is null)
        {
            throw new ArgumentNullException(nameof(weights));
        }
        if (average.Dimensions.Length != 4)
        {
            throw new ArgumentException("Invalid average buffer dimensions.");
        }
        if (weights.Dimensions.Length != 3)
        {
            throw new ArgumentException("Invalid weights buffer dimensions.");
        }
        if (average.Dimensions[3] != weights.Dimensions[2] || average.Dimensions[2] != weights.Dimensions[1] || average.Dimensions[1] != weights.Dimensions[0])
        {
            throw new ArgumentException("Size of the average and weight buffer doen't match.");
        }

        for (var z = 0; z < weights.Dimensions[0]; ++z)
        {
            var wo = z * weights.Strides[0];
            var ao = z * average.Strides[1];
            for (var y = 0; y < weights.Dimensions[1]; ++y)
            {
                var wi = weights.Buffer.Slice(wo, weights.Dimensions[2]).Span;
                // co starts at channel 0 of row y in plane z and steps by the channel stride. This
                // lets one weights row serve all channels.
                var co = ao;
                for (var c = 0; c < average.Dimensions[0]; ++c)
                {
                    var ai = average.Buffer.Slice(co, weights.Dimensions[2]).Span;

                    for (var x = 0; x < weights.Dimensions[2]; ++x)
                    {
                        // Pixels with zero total weight keep their accumulated value instead of
                        // being divided by zero.
                        if (wi[x] != 0)
                        {
                            ai[x] = ai[x] / wi[x];
                        }
                    }

                    co += average.Strides[0];
                }

                wo += weights.Strides[1];
                ao += average.Strides[2];
            }
        }
    }

    /// <summary>
    /// Writes the tensor's elements as raw 32-bit floats with BinaryWriter, in memory order. It
    /// also writes a text sidecar named filename + ".rawinfo" describing the layout.
    /// </summary>
    public static void Export(string filename, DenseTensor<float> tensor)
    {
        using (var stream = new FileStream(filename, FileMode.Create))
        using (var writer = new BinaryWriter(stream))
        {
            var buffer = tensor.Buffer.Span;
            for (var i = 0; i < buffer.Length; i++)
            {
                writer.Write(buffer[i]);
            }
        }
        // The sizes are read from the last dimension backwards. For shape [2, 5, 64, 128] this
        // gives SizeX 128, SizeY 64, SizeZ 5, SizeT 2 and SizeC 1.
        File.WriteAllText(filename + ".rawinfo",
            $"{{ " +
            $"SizeX: {GetDimensionReverse(tensor, 0)}, " +
            $"SizeY: {GetDimensionReverse(tensor, 1)}, " +
            $"SizeZ: {GetDimensionReverse(tensor, 2)}, " +
            $"SizeT: {GetDimensionReverse(tensor, 3)}, " +
            $"SizeC: {GetDimensionReverse(tensor, 4)}, " +
            $"PixelType: \"Float32\", " +
            $"PixelSizeX: 1.0, " +
            $"PixelSizeY: 1.0, " +
            $"PixelSizeZ: 1.0, " +
            $"PixelSizeT: 1.0, " +
            $"HeaderOffset: 0, " +
            $"Name: \"{filename}\", " +
            $"RawFile: \"{filename}\"}}");
    }

    /// <summary>
    /// Returns the size of dimension i counted from the end, or 1 when the tensor has fewer than i
    /// + 1 dimensions.
    /// </summary>
    private static int GetDimensionReverse(Tensor<float> tensor, int i)
    {
        return tensor.Dimensions.Length > i ? tensor.Dimensions[tensor.Dimensions.Length - i - 1] : 1;
    }
}
