// Writes the three lookup tables of the 3D thinning (src/regionmask/RegionMaskSkeletonizer.cs,
// OpenThinningLookupTable): Thinning_Simple.zip, Thinning_MedialAxis.zip, Thinning_MedialSurface.zip,
// which src/Properties/Resources.resx embeds. Run once; its output is committed:
//   cd 128_calneraobjectstore/tools && mcs -r:System.IO.Compression.dll ThinningTables.cs && mono ThinningTables.exe ../src/Properties
// Each zip holds one entry of 2^23 bytes = 2^26 bits, most significant bit first (bit 7 of byte k
// is entry 8k). An entry's index packs the 26 neighbours of a voxel as OpenThinningLookupTable.Get
// does: bit 0 at (-1,-1,-1), x fastest, the centre skipped. An entry is true where the centre voxel
// may be deleted: it is a simple point and not an end point of the table's kind.
//   simple point (26-connected foreground, 6-connected background; Bertrand & Malandain 1994):
//     C* = 1, the foreground of N26 less the centre is one 26-component, and
//     C-bar = 1, the background of N18 less the centre has one 6-component 6-adjacent to the centre.
//     An isolated voxel (C* = 0) and an interior voxel (C-bar = 0) are never simple.
//   Simple:        keeps line ends, voxels with exactly one neighbour.
//   MedialAxis:    keeps curve end points, voxels with exactly one 26-neighbour (the end point of
//                  Lee, Kashyap & Chu's medial axis thinning, 1994), so its table equals Simple's.
//   MedialSurface: keeps surface end points, voxels with an opposite pair of 6-neighbours that are
//                  both background (the surface end point of directional surface thinning, as in
//                  Palagyi's: the object is one voxel thick across that axis), where each foreground
//                  6-neighbour across the other two axes is one voxel thick along that axis too.
//                  The second part is needed because the skeletonizer checks a pass's candidates a
//                  second time with the ones it already took counted as gone: the rim of a thick
//                  block whose face neighbours went first would otherwise pass for a sheet's edge.
//                  It holds on flat and on tilted one-voxel sheets, and for curves too.
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

internal static class ThinningTables
{
    private static readonly uint[] s_adjacent26 = new uint[26];
    private static readonly uint[] s_adjacent6 = new uint[26];
    private static uint s_n18;
    private static uint s_faces;
    private static readonly uint[] s_oppositeFaces = new uint[3];

    private static int Bit(int dx, int dy, int dz)
    {
        int p = (dz + 1) * 9 + (dy + 1) * 3 + (dx + 1);
        return p < 13 ? p : p - 1;
    }

    private static void Prepare()
    {
        for (int a = 0; a < 27; a++)
        {
            if (a == 13) continue;
            int ax = a % 3 - 1, ay = a / 3 % 3 - 1, az = a / 9 - 1;
            int bitA = Bit(ax, ay, az);
            int taxi = Math.Abs(ax) + Math.Abs(ay) + Math.Abs(az);
            if (taxi <= 2) s_n18 |= 1u << bitA;
            if (taxi == 1) s_faces |= 1u << bitA;
            for (int b = 0; b < 27; b++)
            {
                if (b == 13 || b == a) continue;
                int bx = b % 3 - 1, by = b / 3 % 3 - 1, bz = b / 9 - 1;
                int ex = Math.Abs(ax - bx), ey = Math.Abs(ay - by), ez = Math.Abs(az - bz);
                if (ex <= 1 && ey <= 1 && ez <= 1) s_adjacent26[bitA] |= 1u << Bit(bx, by, bz);
                if (ex + ey + ez == 1) s_adjacent6[bitA] |= 1u << Bit(bx, by, bz);
            }
        }
        s_oppositeFaces[0] = (1u << Bit(-1, 0, 0)) | (1u << Bit(1, 0, 0));
        s_oppositeFaces[1] = (1u << Bit(0, -1, 0)) | (1u << Bit(0, 1, 0));
        s_oppositeFaces[2] = (1u << Bit(0, 0, -1)) | (1u << Bit(0, 0, 1));
    }

    // The part of 'set' connected to 'seed' through the given adjacency.
    private static uint Component(uint seed, uint set, uint[] adjacent)
    {
        uint component = seed, front = seed;
        while (front != 0)
        {
            uint grown = 0;
            for (uint f = front; f != 0; f &= f - 1)
                grown |= adjacent[LowestBit(f)];
            front = grown & set & ~component;
            component |= front;
        }
        return component;
    }

    private static int LowestBit(uint v)
    {
        int i = 0;
        while ((v & 1) == 0) { v >>= 1; i++; }
        return i;
    }

    private static int Count(uint v)
    {
        int n = 0;
        for (; v != 0; v &= v - 1) n++;
        return n;
    }

    private static bool IsSimple(uint foreground)
    {
        if (foreground == 0) return false;
        if (Component(foreground & (0u - foreground), foreground, s_adjacent26) != foreground) return false;
        uint background = ~foreground & s_n18;
        uint backgroundFaces = background & s_faces;
        if (backgroundFaces == 0) return false;
        uint reached = Component(backgroundFaces & (0u - backgroundFaces), background, s_adjacent6);
        return (reached & backgroundFaces) == backgroundFaces;
    }

    private static bool IsSurfaceEnd(uint foreground)
    {
        for (int axis = 0; axis < 3; axis++)
        {
            if ((foreground & s_oppositeFaces[axis]) != 0) continue;
            bool thin = true;
            for (int other = 0; other < 3; other++)
            {
                if (other == axis) continue;
                for (int side = -1; side <= 1; side += 2)
                {
                    int[] d = new int[3], up = new int[3], down = new int[3];
                    d[other] = side;
                    d.CopyTo(up, 0); up[axis] = 1;
                    d.CopyTo(down, 0); down[axis] = -1;
                    if (Has(foreground, d) && (Has(foreground, up) || Has(foreground, down))) thin = false;
                }
            }
            if (thin) return true;
        }
        return false;
    }

    private static bool Has(uint foreground, int[] d)
    {
        return (foreground >> Bit(d[0], d[1], d[2]) & 1) != 0;
    }

    private static void Write(string file, byte[] bits)
    {
        using (var stream = new FileStream(file, FileMode.Create))
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            var entry = archive.CreateEntry(Path.GetFileNameWithoutExtension(file) + ".bin", CompressionLevel.Optimal);
            entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
            using (var entryStream = entry.Open())
                entryStream.Write(bits, 0, bits.Length);
        }
        Console.WriteLine(file + ": " + new FileInfo(file).Length + " bytes");
    }

    private static int Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : ".";
        Prepare();
        var simple = new byte[1 << 23];
        var medialAxis = new byte[1 << 23];
        var medialSurface = new byte[1 << 23];
        Parallel.For(0, 1 << 15, block =>
        {
            for (int k = block << 8; k < (block + 1) << 8; k++)
            {
                int s = 0, a = 0, m = 0;
                for (int j = 0; j < 8; j++)
                {
                    uint foreground = (uint)(8 * k + j);
                    if (!IsSimple(foreground)) continue;
                    int bit = 0x80 >> j;
                    int neighbours = Count(foreground);
                    if (neighbours != 1) s |= bit;
                    if (neighbours != 1) a |= bit;
                    if (!IsSurfaceEnd(foreground)) m |= bit;
                }
                simple[k] = (byte)s;
                medialAxis[k] = (byte)a;
                medialSurface[k] = (byte)m;
            }
        });
        Write(Path.Combine(folder, "Thinning_Simple.zip"), simple);
        Write(Path.Combine(folder, "Thinning_MedialAxis.zip"), medialAxis);
        Write(Path.Combine(folder, "Thinning_MedialSurface.zip"), medialSurface);
        return 0;
    }
}
