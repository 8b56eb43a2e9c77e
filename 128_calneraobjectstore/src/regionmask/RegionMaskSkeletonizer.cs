/*
 * Thins a 3D voxel mask down to a skeleton by repeatedly peeling off border voxels whose removal a
 * precomputed 26-neighbour table allows. OpenThinningLookupTable unpacks the chosen table from an
 * embedded zip resource into one flag per neighbour configuration. RegionMaskSkeletonizer sweeps
 * six face directions in turn, deleting border voxels exposed on that side, and keeps a border set
 * of candidates near recent deletions. Rounds continue until a full sweep deletes nothing; the 2D
 * overload runs the same process on a single plane at z = 0.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Threading;
using calnera.objectstore.Shared;
using System.Diagnostics;

namespace calnera.objectstore.regionmask
{
    // open thinning with fixed lookup table

    internal class OpenThinningLookupTable
    {
        /// <summary>
        /// One flag per subset of the 26 neighbours, so 2^26 entries.
        /// </summary>
        private bool[] m_entries = new bool[1 << 26];

        public OpenThinningLookupTable(SkeletonLUT table)
        {
            byte[] resource;
            switch (table)
            {
                case SkeletonLUT.Simple:
                    resource = Resources.Thinning_Simple;
                    break;
                case SkeletonLUT.MedialAxis:
                    resource = Resources.Thinning_MedialAxis;
                    break;
                case SkeletonLUT.MedialSurface:
                    resource = Resources.Thinning_MedialSurface;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(table));
            }
            byte[] bytes;
            try
            {
                using (Stream stream = new MemoryStream(resource))
                using (ZipArchive archive = new ZipArchive(stream))
                using (Stream entryStream = archive.Entries.First().Open())
                using (BinaryReader bR = new BinaryReader(entryStream))
                {
                    // 2^23 bytes hold 2^26 bits, one per table entry.
                    bytes = bR.ReadBytes(1 << 23);
                }
            }
            catch
            {
                return;
            }
            m_entries = new bool[1 << 26];
            int i = 0;
            foreach (var b in bytes)
            {
                // Bits are unpacked most significant first, so bit 7 of byte 0 is entry 0 and bit
                // 0 is entry 7.
                m_entries[i++] = ((b >> 7) & 1) != 0;
                m_entries[i++] = ((b >> 6) & 1) != 0;
                m_entries[i++] = ((b >> 5) & 1) != 0;
                m_entries[i++] = ((b >> 4) & 1) != 0;
                m_entries[i++] = ((b >> 3) & 1) != 0;
                m_entries[i++] = ((b >> 2) & 1) != 0;
                m_entries[i++] = ((b >> 1) & 1) != 0;
                m_entries[i++] = ((b >> 0) & 1) != 0;
            }
        }

        /// <summary>
        /// Builds a 26-bit index from the occupied neighbours of (x, y, z), excluding the center,
        /// with z outermost and x innermost. Neighbour (x-1, y-1, z-1) adds 1, (x, y-1, z-1) adds
        /// 2, and (x+1, y+1, z+1) adds 2^25. Neighbours present in except count as empty, and the
        /// flag at the resulting index decides whether the voxel is deleted.
        /// </summary>
        public bool Get(RegionMask3D mask3D, RegionMask3DBuilder except, int x, int y, int z)
        {
            int i = 0;
            int exp = 1;
            for (int zd = -1, zc = z - 1; zd <= 1; zd++, zc++)
            {
                var planeZ = mask3D.GetRegionMask(zc);
                for (int yd = -1, yc = y - 1; yd <= 1; yd++, yc++)
                {
                    var scanLineY = planeZ.GetScanLineAt(yc);
                    for (int xd = -1, xc = x - 1; xd <= 1; xd++, xc++)
                    {
                        if (xd != 0 || yd != 0 || zd != 0)
                        {
                            if (scanLineY.Contains(xc))
                            {
                                // Don't count locations we know will be deleted still
                                if (except == null || !except.Contains(xc, yc, zc))
                                {
                                    i += exp;
                                }
                            }
                            // The weight advances for every non-center neighbour, occupied or not,
                            // so each position keeps a fixed bit.
                            exp <<= 1;
                        }
                    }
                }
            }
            return m_entries[i];
        }

    }

    public class RegionMaskSkeletonizer
    {
        public static RegionMask ExtractSkeleton(RegionMask mask, SkeletonLUT table, CancellationToken token)
        {
            var a = new RegionMask3D();
            a.Set(mask, 0, true);
            var result = ExtractSkeleton(a, table, token);
            // A cancelled run yields RegionMask.Empty instead of a partial skeleton.
            if (token.IsCancellationRequested) return RegionMask.Empty;
            return result.GetRegionMask(0);
        }

        public static RegionMask3D ExtractSkeleton(RegionMask3D mask, SkeletonLUT table, CancellationToken token)
        {
            var input = mask;
            var totalVoxelCount = input.GetVoxelCount();
            var deletedCount = 0L;
            // At first only border voxels are candidates; later the candidate set is rebuilt from
            // the neighbours of deleted voxels.
            var border = RegionMaskOperations3D.ExtractBorder(input, false, token);
            var lut = new OpenThinningLookupTable(table);
            if (token.IsCancellationRequested) return new RegionMask3D();

            var points = new int[][]
            {
                new int[] { -1, 0, 0 },
                new int[] { +1, 0, 0 },
                new int[] { 0, -1, 0 },
                new int[] { 0, +1, 0 },
                new int[] { 0, 0, -1 },
                new int[] { 0, 0, +1 },
            };
            bool repeat;
            do
            {
                System.Diagnostics.Trace.WriteLine($"Skeleton border candidates: {border.GetVoxelCount()}");
                var repeatVoxels = new RegionMask3D();
                for (int j = 0; j < 6; j++)
                {
                    var t = points[j];
                    var currentVoxelView = new RegionMask3DBuilder();
                    for (var z = border.Z1; z <= border.Z2; z++)
                    {
                        foreach (var (x, y) in border.GetRegionMask(z).Points())
                        {
                            // First pass for direction t: a border voxel qualifies when its
                            // neighbour at offset t lies outside the shape and the table allows
                            // deletion, judged against the unchanged input.
                            if (!input.Contains(x + t[0], y + t[1], z + t[2]) && lut.Get(input, null, x, y, z))
                            {
                                currentVoxelView.Add(x, y, z);
                            }
                        }
                        // Cancellation is checked after every plane and every step, and it returns
                        // an empty mask rather than a partial result.
                        if (token.IsCancellationRequested) { return new RegionMask3D(); }
                    }
                    var currentVoxelMask = currentVoxelView.GetRegionMask();
                    if (token.IsCancellationRequested) { return new RegionMask3D(); }

                    // The second pass re-tests the candidates one by one, treating those already
                    // accepted in this pass as gone. This way, deletions accepted earlier in the
                    // pass affect the decisions made later in it.
                    currentVoxelView = new RegionMask3DBuilder();
                    for (var z = currentVoxelMask.Z1; z <= currentVoxelMask.Z2; z++)
                    {
                        foreach (var (x, y) in currentVoxelMask.GetRegionMask(z).Points())
                        {
                            if (lut.Get(input, currentVoxelView, x, y, z))
                            {
                                currentVoxelView.Add(x, y, z);
                            }
                        }
                        if (token.IsCancellationRequested) { return new RegionMask3D(); }
                    }
                    var currentVoxelResult = currentVoxelView.GetRegionMask();
                    deletedCount += currentVoxelResult.GetVoxelCount();
                    System.Diagnostics.Trace.WriteLine($"Skeleton deleted along {j}: {deletedCount} / {totalVoxelCount} ({100.0 * deletedCount / totalVoxelCount}%)");
                    if (token.IsCancellationRequested) { return new RegionMask3D(); }
                    // Deletions are applied after each direction, so the next direction sees the
                    // thinner shape.
                    input = RegionMaskOperations3D.Difference(input, currentVoxelResult);
                    if (token.IsCancellationRequested) { return new RegionMask3D(); }
                    // The new border is the old border minus the deleted voxels, plus surviving
                    // voxels next to a deletion (dilation by one in x, y and z).
                    border = RegionMaskOperations3D.Union(RegionMaskOperations3D.Difference(border, currentVoxelResult), RegionMaskOperations3D.Intersection(RegionMaskOperations3D.Dilation(currentVoxelResult, 1, 1, 1, token), input));
                    repeatVoxels = RegionMaskOperations3D.Union(repeatVoxels, currentVoxelResult);
                }
                // If a full six-direction round deleted nothing, the shape is stable and the loop
                // ends. Otherwise the next round examines only survivors next to this round's
                // deletions.
                if (repeat = !repeatVoxels.IsEmpty)
                {
                    border = RegionMaskOperations3D.Intersection(RegionMaskOperations3D.Dilation(repeatVoxels, 1, 1, 1, token), input);
                }

            } while (repeat);
            return input;
        }
    }
}
