/*
 * Samples image intensities along a 3D polyline. GetProfile picks the generic reader for the
 * image's pixel type and converts its values to double. The reader places equidistant sample
 * points along the line. For each plane in the bounds' Z range, it reads only the rectangle around
 * that plane's samples and copies each sample's pixel into its slot. A large rectangle is split
 * into 1024-pixel tiles that are read in parallel. For long lines in large volumes, coordinates
 * and image bounds are divided by a power-of-two factor before reading, and two helpers measure
 * the polyline in voxel or pixel-size units.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Math = System.Math;

namespace calnera.IntensityProfiler;

internal static class ReadProfile
{
    #region public methods

    /// <summary>
    /// SamplingRate is the number of samples, or -1 for one sample per unit of line length.
    /// Unsupported pixel types and any exception yield an empty array, and the exception is also
    /// logged.
    /// </summary>
    public static double[] GetProfile(IImage5D image, GeometryBounds bounds, List<Point3D> line3d, int frame, int plane, int channel, long SamplingRate)
    {
        try
        {
            switch (image.PixelType)
            {
                case PixelType.Gray8:
                    return GetProfileCore<byte>(image, bounds, line3d, frame, channel, SamplingRate).Select(a => (double)a).ToArray();
                case PixelType.Gray16:
                    return GetProfileCore<ushort>(image, bounds, line3d, frame, channel, SamplingRate).Select(a => (double)a).ToArray();
                case PixelType.Gray32:
                    return GetProfileCore<uint>(image, bounds, line3d, frame, channel, SamplingRate).Select(a => (double)a).ToArray();
                case PixelType.Gray32Float:
                    // Going through decimal keeps the float's short decimal form, so 0.1f becomes
                    // 0.1 rather than 0.100000001490116.
                    return GetProfileCore<float>(image, bounds, line3d, frame, channel, SamplingRate).Select(a => (double)(decimal)a).ToArray();
                default:
                    return new double[0];
            }
        }
        catch (Exception ex)
        {
            Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(ReadProfile)).Error("error loading intensity profile", ex);
            return new double[0];
        }
    }

    #endregion public methods

    #region private methods

    /// <summary>
    /// Returns one value per equidistant sample, in line order; samples whose Z lies outside the
    /// bounds' Z1 to Z2 range keep the default value zero.
    /// </summary>
    private static PixelType[] GetProfileCore<PixelType>(IImage5D image, GeometryBounds bounds, List<Point3D> line3d, int frame, int channel, long SamplingRate)
        where PixelType : unmanaged
    {
        var ps = image.PixelSize;
        if (image == null)
            return new PixelType[0];
        // A line needs at least two vertices to yield samples.
        if (line3d.Count < 2)
            return new PixelType[0];
        var equidistantPoints3d = CreateEquidistantPoints3D(line3d, SamplingRate);
        var l3d = GetLength3D(line3d);
        int tilesize = 1024;

        double factor = 1;
        // Doubles the divisor while the line length exceeds 4 × factor × SamplingRate and the
        // bounds volume divided by factor still exceeds 1024². A 4096×4096×1 volume with 100
        // samples on a line of length 1000 stops at 4, because 1000 > 1600 fails. With -1 samples
        // the length test always passes, so the same volume stops at 16.
        while (l3d > 4 * factor * SamplingRate && ((double)bounds.SizeX * bounds.SizeY * bounds.SizeZ) * 1 / factor > tilesize * tilesize)
        {
            factor *= 2;
        }

        List<int> CurPoints = new List<int>();

        PixelType[] result = new PixelType[equidistantPoints3d.Length];

        int minX = 0;
        int maxX = 0;
        int minY = 0;
        int maxY = 0;
        // Z2 is inclusive.
        for (int plane = bounds.Z1; plane < bounds.Z2 + 1; plane++)
        {
            CurPoints.Clear();

            // Resets the bounding box at the first sample on each plane, so that earlier planes do
            // not widen it.
            bool firstPoint = false;
            for (int i = 0; i < equidistantPoints3d.Length; i++)
            {
                if (equidistantPoints3d[i].Z == plane)
                {
                    CurPoints.Add(i);
                    if (firstPoint)
                    {
                        if (minX > equidistantPoints3d[i].X)
                        {
                            minX = equidistantPoints3d[i].X;
                        }
                        if (maxX < equidistantPoints3d[i].X)
                        {
                            maxX = equidistantPoints3d[i].X;
                        }
                        if (minY > equidistantPoints3d[i].Y)
                        {
                            minY = equidistantPoints3d[i].Y;
                        }
                        if (maxY < equidistantPoints3d[i].Y)
                        {
                            maxY = equidistantPoints3d[i].Y;
                        }
                    }
                    else
                    {
                        minX = equidistantPoints3d[i].X;
                        maxX = equidistantPoints3d[i].X;
                        minY = equidistantPoints3d[i].Y;
                        maxY = equidistantPoints3d[i].Y;
                        firstPoint = true;
                    }
                }
            }

            var ScoopeRectangle = Rectangle.FromLTRB(
                (int)(image.Bounds.Bounds2D.Left / factor), (int)(image.Bounds.Bounds2D.Top / factor),
                 (int)(image.Bounds.Bounds2D.Right / factor), (int)(image.Bounds.Bounds2D.Bottom / factor));
            // Bounding box of this plane's samples in divided coordinates. Width and height grow
            // by one so the rightmost and bottom samples fall inside; X from 10 to 12 gives width
            // 3.
            Rectangle regionBounds = Rectangle.FromLTRB((int)(minX / factor), (int)(minY / factor), (int)(maxX / factor), (int)(maxY / factor));
            regionBounds.Width += 1;
            regionBounds.Height += 1;
            // Regions over 1024² pixels are read tile by tile, only where samples fall.
            if (regionBounds.Width * (long)regionBounds.Height > tilesize * tilesize)
            {
                var numberOfWidthTiles = (int)Math.Ceiling(regionBounds.Width / (float)tilesize);
                var numberOfHeightTiles = (int)Math.Ceiling(regionBounds.Height / (float)tilesize);
                // Flags are laid out column by column: index = column × number of rows + row.
                var loadTile = new bool[numberOfHeightTiles * numberOfWidthTiles];
                for (int i = 0; i < numberOfHeightTiles * numberOfWidthTiles; i++)
                {
                    loadTile[i] = false;
                }
                for (int i = 0; i < CurPoints.Count; i++)
                {
                    int X = (int)(equidistantPoints3d[CurPoints[i]].X / factor) - regionBounds.X;
                    int Y = (int)(equidistantPoints3d[CurPoints[i]].Y / factor) - regionBounds.Y;
                    X = (int)Math.Floor(X / (float)tilesize);
                    Y = (int)Math.Floor(Y / (float)tilesize);
                    loadTile[X * numberOfHeightTiles + Y] = true;
                }
                IPixelReader2D reader = PixelAccessor.Get2D(image);
                // Tile columns run in parallel. Each sample lies in exactly one tile, so threads
                // write disjoint result entries.
                System.Threading.Tasks.Parallel.For(0, numberOfWidthTiles, k_x =>
                {
                    for (int k_y = 0; k_y < numberOfHeightTiles; k_y++)
                    {
                        if (loadTile[k_x * numberOfHeightTiles + k_y])
                        {
                            var tileRect = Rectangle.FromLTRB(regionBounds.X + k_x * tilesize, regionBounds.Y + k_y * tilesize, regionBounds.X + (k_x + 1) * tilesize, regionBounds.Y + (k_y + 1) * tilesize);
                            // A full 1024² buffer is read even when the tile extends past the
                            // region.
                            var buffer = new PixelType[tilesize * tilesize];
                            reader.ReadArray(ScoopeRectangle, tileRect, buffer, frame, plane, channel, Interpolation.NearestNeighbor);

                            for (int i = 0; i < CurPoints.Count; i++)
                            {
                                int X = (int)(equidistantPoints3d[CurPoints[i]].X / factor) - regionBounds.X;
                                int Y = (int)(equidistantPoints3d[CurPoints[i]].Y / factor) - regionBounds.Y;

                                // Copies only the samples that lie inside this tile.
                                if (k_x * tilesize <= X && (k_x + 1) * tilesize > X && k_y * tilesize <= Y && (k_y + 1) * tilesize > Y)
                                {
                                    // Offsets are relative to the tile's corner, row-major with
                                    // width 1024; a sample at X 1500, Y 300 falls in tile (1, 0)
                                    // at index 300 × 1024 + 476.
                                    result[CurPoints[i]] = buffer[(Y - k_y * tilesize) * tileRect.Width + X - k_x * tilesize];
                                }
                            }
                        }
                    }
                });
            }
            else
            {
                // A small region is read in one call into a buffer of exactly its size, indexed
                // row-major.
                var buffer = new PixelType[regionBounds.Width * regionBounds.Height];
                PixelAccessor.Get2D(image).ReadArray(ScoopeRectangle, regionBounds, buffer, frame, plane, channel, Interpolation.NearestNeighbor);
                for (int i = 0; i < CurPoints.Count; i++)
                {
                    int X = (int)(equidistantPoints3d[CurPoints[i]].X / factor) - regionBounds.X;
                    int Y = (int)(equidistantPoints3d[CurPoints[i]].Y / factor) - regionBounds.Y;
                    result[CurPoints[i]] = buffer[Y * regionBounds.Width + X];
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Spreads count points at equal arc-length steps along the polyline. The first and last points
    /// equal its end vertices, and interior points are truncated to integer coordinates.
    /// </summary>
    private static Point3D[] CreateEquidistantPoints3D(List<Point3D> line3d, long count)
    {
        var length = GetLength3D(line3d);
        // -1 asks for one point per unit of length: a length of 7.6 gives 8 points.
        if (count == -1)
            count = (int)length + 1;
        if (count == 0)
            return new Point3D[0];

        var equidistantPoints3d = new Point3D[count];

        // With no vertices the array stays filled with default points.
        if (line3d == null || line3d.Count == 0)
            return equidistantPoints3d;
        // A single vertex fills only the first slot.
        if (line3d.Count == 1)
        {
            equidistantPoints3d[0] = line3d[0];
            return equidistantPoints3d;
        }

        // With count 1 the step is infinite and the loop is skipped, so the single slot ends up
        // holding the last vertex.
        var step = length / (count - 1);
        var oldpixel = new Point3D();
        var newpixel = new Point3D();
        double partialDistance = 0;
        double distance;
        var index = 0;
        equidistantPoints3d[0] = line3d[0];


        // index and partialDistance carry over between iterations because target distances only
        // grow, so the walk never restarts from the first vertex. For (0,0,0) to (10,0,0) with
        // count 6, the step is 2 and interior points land at x = 2, 4, 6 and 8.
        for (var i = 1; i < count - 1; i++)
        {
            var currentLength = i * step;

            oldpixel = line3d[index];
            // Past the last vertex, the next vertex is taken from the start of the line.
            newpixel = line3d.Count > index + 1 ? line3d[index + 1] : line3d[0];
            double xDist = (newpixel.X - oldpixel.X);
            double yDist = (newpixel.Y - oldpixel.Y);
            double zDist = (newpixel.Z - oldpixel.Z);
            distance = Math.Sqrt(xDist * xDist + yDist * yDist + zDist * zDist);
            // Advances segment by segment until the target distance falls inside the current
            // segment.
            while (partialDistance + distance < currentLength)
            {
                partialDistance += distance;
                ++index;
                oldpixel = newpixel;
                newpixel = line3d.Count > index + 1
                    ? line3d[index + 1]
                    : line3d[0];
                xDist = (newpixel.X - oldpixel.X);
                yDist = (newpixel.Y - oldpixel.Y);
                zDist = (newpixel.Z - oldpixel.Z);
                distance = Math.Sqrt(xDist * xDist + yDist * yDist + zDist * zDist);
            }
            // Distance into the current segment, divided by its length to interpolate each axis.
            var scaleFactor = currentLength - partialDistance;
            double x = oldpixel.X + xDist * scaleFactor / distance;
            double y = oldpixel.Y + yDist * scaleFactor / distance;
            double z = oldpixel.Z + zDist * scaleFactor / distance;
            equidistantPoints3d[i] = new Point3D((int)x, (int)y, (int)z);
        }
        equidistantPoints3d[count - 1] = line3d[line3d.Count - 1];
        return equidistantPoints3d;
    }

    /// <summary>
    /// Sums Euclidean segment lengths in voxel units, giving 0 for zero or one vertex; (0,0,0),
    /// (3,4,0), (3,4,12) gives 5 + 12 = 17.
    /// </summary>
    public static double GetLength3D(List<Point3D> line3d)
    {
        double length = 0.0;
        int nrOfPoints = line3d.Count;
        if (nrOfPoints == 0)
        {
            return length;
        }
        Point3D startPoint = line3d[0];
        for (int i = 1; i < nrOfPoints; i++)
        {
            Point3D endPoint = line3d[i];
            double x = ((double)endPoint.X) - startPoint.X;
            double y = ((double)endPoint.Y) - startPoint.Y;
            double z = ((double)endPoint.Z) - startPoint.Z;
            length += Math.Sqrt(x * x + y * y + z * z);
            startPoint = endPoint;
        }
        return length;
    }

    /// <summary>
    /// Works like GetLength3D but scales each axis difference by the image's pixel size on that
    /// axis before taking the segment length.
    /// </summary>
    public static double GetLength3DinPixelSize(IImage5D image, List<Point3D> line3d)
    {
        double length = 0.0;
        PixelSize ps = image.PixelSize;
        double yy = ps.Y * ps.Y;
        double xx = ps.X * ps.X;
        double zz = ps.Z * ps.Z;
        int nrOfPoints = line3d.Count;
        if (nrOfPoints == 0)
        {
            return length;
        }
        Point3D startPoint = line3d[0];
        for (int i = 1; i < nrOfPoints; i++)
        {
            Point3D endPoint = line3d[i];
            double px = ((double)endPoint.X) - startPoint.X;
            double py = ((double)endPoint.Y) - startPoint.Y;
            double pz = ((double)endPoint.Z) - startPoint.Z;
            // With pixel size 0.5, 0.5 and 2, the step (3,4,1) gives √(2.25 + 4 + 4) ≈ 3.20.
            length += Math.Sqrt(px * px * xx + py * py * yy + pz * pz * zz);
            startPoint = endPoint;
        }
        return length;
    }

    #endregion private methods
}
