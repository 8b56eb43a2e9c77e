/*
 * Smooths a 3D region mask by turning it into a dense byte volume, blurring that volume with a box
 * filter along each axis, and thresholding it back into a mask. Apply runs three steps in order.
 * ConvertBinaryToByte has FillInBuffer write 255 for the mask's voxels. SmoothDenseByteArray
 * averages every Z column, Y column and X row. ConvertByteToBinary keeps voxels of 128 or more as
 * scanline runs. Null comes back when allocation fails or the monitor reports cancellation.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using calnera.objectstore.geometry;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.regionmask;
using Microsoft.Extensions.Logging;
using SharpDX; 

namespace calnera.objectstore.meshing;

public static class BinarySmoothing
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(BinarySmoothing));
    public static RegionMask3D Apply(RegionMask3D regionMask, ObjectMeshingSettings settings, MeshingProgressMonitor monitor)
    {
        var x1 = regionMask.X1;
        var y1 = regionMask.Y1;
        var z1 = regionMask.Z1;
        var sizeX = regionMask.SizeX;
        var sizeY = regionMask.SizeY;
        var sizeZ = regionMask.SizeZ;
        // The volume is X-fastest: voxel (x, y, z) sits at z*strideZ + y*strideY + x, so with
        // sizeX 10 and sizeY 20, voxel (3, 2, 1) is at 200 + 20 + 3 = 223.
        var strideY = sizeX;
        var strideZ = sizeY * sizeX;
        var volume = ConvertBinaryToByte(regionMask, x1, y1, z1, sizeX, sizeY, sizeZ, monitor);
        if (volume == null)
            return null;

        if (monitor.IsCanceled)
            return null;

        SmoothDenseByteArray(volume, sizeX, sizeY, sizeZ, strideY, strideZ, monitor);

        // A cancelled stage can leave a partly smoothed volume, so it is discarded here rather
        // than converted.
        if (monitor.IsCanceled)
            return null;

        return ConvertByteToBinary(volume, x1, y1, z1, sizeX, sizeY, sizeZ, strideY, strideZ, monitor);
    }

    private static byte[] ConvertBinaryToByte(RegionMask3D regionMask, int x1, int y1, int z1, int sizeX, int sizeY, int sizeZ, MeshingProgressMonitor monitor)
    {
        try
        {
            // One byte per voxel of the bounding box; a product too large for int can surface as
            // OverflowException, which is caught below and turned into null.
            var volume = new byte[sizeZ * sizeY * sizeX];
            var bounds = new GeometryBounds
            {
                X1 = x1,
                Y1 = y1,
                Z1 = z1,

                X2 = x1 + sizeX - 1,
                Y2 = y1 + sizeY - 1,
                Z2 = z1 + sizeZ - 1
            };
            RegionMaskOperations3D.FillInBuffer<byte>(regionMask, bounds, volume, 255, monitor.Token);
            return volume;
        }
        catch (OverflowException)
        {
            Log.Debug($"Object volume size exceeds upper limit. Volume dimensions: X:{sizeX}, Y:{sizeY}, Z:{sizeZ}{sizeZ * sizeY * sizeX}");
            return null;
        }
        catch (ArgumentOutOfRangeException)
        {
            Log.Debug($"Object volume exceeds some limits. Volume dimensions: X:{sizeX}, Y:{sizeY}, Z:{sizeZ}");
            return null;
        }
    }

    private static RegionMask3D ConvertByteToBinary(byte[] volume, int x1, int y1, int z1, int sizeX, int sizeY, int sizeZ, int strideY, int strideZ, MeshingProgressMonitor monitor)
    {
        var creator = new RegionMask3DBuilderConcurrent(false);
        var po = new ParallelOptions { CancellationToken = monitor.Token };
        try
        {
            Parallel.For(0, sizeZ, po, (zi, state) =>
            {
                for (var y = 0; y < sizeY; y++)
                {
                    var index0 = -1;
                    var index = zi * strideZ + y * strideY;
                    // x runs one past the end so that the x == sizeX step reads as unset and
                    // closes a run touching the right edge; e.g. row [0, 200, 255] with sizeX 3
                    // emits a run x1+1..x1+2 at x == 3.
                    for (var x = 0; x <= sizeX; x++)
                    {
                        // 128 is half of the 255 fill, so a voxel stays set when at least half of
                        // its smoothing window was inside.
                        var val = x < sizeX && volume[index] >= 128;
                        index++;
                        if (val && index0 < 0)
                        {
                            index0 = x;
                        }
                        else if (!val && index0 >= 0)
                        {
                            creator.AddScanlineItem(y + y1, zi + z1, new ScanlineItem { X1 = x1 + index0, X2 = x1 + x - 1 });
                            index0 = -1;
                        }
                    }
                }
            });
        }
        catch (OperationCanceledException)
        {
                return null;
        }
        return creator.GetRegionMask3D();
    }

    private static void SmoothDenseByteArray(byte[] volume, int sizeX, int sizeY, int sizeZ, int strideY, int strideZ, MeshingProgressMonitor monitor)
    {
        var windowSize = MeshingPreferences.BinarySmoothingWindowSize;

        // With no smoothing the volume stays 0/255, so the threshold reproduces the input mask.
        if (windowSize <= 0)
        {
            Log.Debug($"Skipping binary smoothing due to non-positive or zero window size. Window size: {windowSize}");
            return;
        }

        var po = new ParallelOptions { CancellationToken = monitor.Token };
        try
        {
            // Pass 1 smooths along Z, one task per Y plane; for each x the Z column (step strideZ)
            // is gathered into cache, averaged and scattered back, and no two tasks touch the same
            // column.
            Parallel.For(0, sizeY, po, (i, state) =>
            {
                var cache = new byte[sizeZ];
                var smoothed = new byte[sizeZ];

                for (var j = 0; j < sizeX; j++)
                {
                    var index = i * strideY + j;
                    for (var k = 0; k < sizeZ; k++)
                    {
                        cache[k] = volume[index];
                        index += strideZ;
                    }

                    UniformMovingAverage(cache, windowSize, smoothed);
                    index = i * strideY + j;
                    for (var k = 0; k < sizeZ; k++)
                    {
                        volume[index] = smoothed[k];
                        index += strideZ;
                    }
                }
            });
        }
        catch (OperationCanceledException)
        {
            // A cancelled pass leaves the volume partly smoothed and skips the remaining passes.
            return;
        }

        try
        {
            // Pass 2 smooths along Y with the same gather/average/scatter scheme over pass 1's
            // output, so the three sequential passes form a separable 3D box filter.
            Parallel.For(0, sizeZ, po, (i, state) =>
            {
                var cache = new byte[sizeY];
                var smoothed = new byte[sizeY];

                for (var j = 0; j < sizeX; j++)
                {
                    var index = i * strideZ + j;
                    for (var k = 0; k < sizeY; k++)
                    {
                        cache[k] = volume[index];
                        index += strideY;
                    }

                    UniformMovingAverage(cache, windowSize, smoothed);
                    index = i * strideZ + j;
                    for (var k = 0; k < sizeY; k++)
                    {
                        volume[index] = smoothed[k];
                        index += strideY;
                    }
                }
            });
        }
        catch (OperationCanceledException)
        {
            return;
        }

        try
        {
            // Pass 3 smooths along X; rows are contiguous, so Array.Copy replaces the element-wise
            // gather.
            Parallel.For(0, sizeZ, po, (i, state) =>
            {
                var cache = new byte[sizeX];
                var smoothed = new byte[sizeX];

                for (var j = 0; j < sizeY; j++)
                {
                    var index = i * strideZ + j * strideY;
                    Array.Copy(volume, index, cache, 0, sizeX);
                    UniformMovingAverage(cache, windowSize, smoothed);
                    Array.Copy(smoothed, 0, volume, index, sizeX);
                }
            });
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Box filter over 2*(windowSize/2)+1 samples, clamped at the ends and kept as a running sum.
    /// Even sizes round down: 4 and 5 both average 5 samples, 1 copies the data. result must be a
    /// separate array, since data[start - 1] is read after earlier results are written. Example,
    /// windowSize 3 on [0,0,255,255,255]: 0/2, 255/3, 510/3, 765/3, 510/2 give [0,85,170,255,255].
    /// </summary>
    private static void UniformMovingAverage(byte[] data, int windowSize, byte[] result)
    {
        var kernelDim = windowSize / 2;
        var size = data.Length;

        var start = 0;
        var end = 0;
        var sum = 0;

        // A line no longer than the half-width is copied unsmoothed.
        if (kernelDim >= size)
        {
            Array.Copy(data, result, size);
            return;
        }

        // Primes data[0..kernelDim-1]; the first loop step adds data[kernelDim], completing the
        // window [0, kernelDim].
        for (var i = 0; i < kernelDim; ++i)
            sum += data[i];

        for (var i = 0; i < size; ++i)
        {
            // The divisor end - start + 1 counts only in-range samples, so edges average fewer
            // values instead of treating outside voxels as zero.
            start = Math.Max(0, i - kernelDim);
            end = Math.Min(size - 1, i + kernelDim);

            if (i + kernelDim < size) //Add pixel on the right side
            {
                sum += data[i + kernelDim];
            }
            if (start > 0) //Subtract pixel on the left side
            {
                sum -= data[start - 1];
            }

            //Calculate the average of the sum
            result[i] = (byte)(sum / (end - start + 1));
        }
    }
}
