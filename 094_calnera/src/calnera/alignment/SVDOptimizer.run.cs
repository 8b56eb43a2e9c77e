using System;
using System.Collections.Generic;
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.alignment;

public partial class SVDOptimizer
{
    /// <summary>
    /// The tile positions that agree best, by weighted least squares, with all measured
    /// corrections between neighbours (relations without weight or beyond the maximum correction
    /// do not count). The first tile of each connected group keeps its place; a tile without usable
    /// relations stays where its bounds put it.
    /// </summary>
    void run(AlignmentAlgorithm algorithm, Tile[] tiles, IProgressMonitor monitor)
    {
        monitor.BeginTask("Optimizing tile locations", tiles.Length + 1);
        Dictionary<Tile, int> ids = getIDs(tiles);
        var links = new List<(int from, int to, double dx, double dy, double weight)>();
        foreach (Tile tile in tiles)
        {
            foreach (TileRelation relation in tile.Relations ?? new TileRelation[0])
            {
                AlignmentCorrection c = relation.Correction;
                if (c.Weight > 0 && relation.Neighbor != null && ids.ContainsKey(relation.Neighbor) && checkBounds((int)c.DeltaX, (int)c.DeltaY))
                {
                    links.Add((ids[tile], ids[relation.Neighbor], c.DeltaX, c.DeltaY, c.Weight));
                }
            }
        }

        // One anchor per group of linked tiles.
        var anchored = new bool[tiles.Length];
        var group = new int[tiles.Length];
        for (int i = 0; i < tiles.Length; i++) group[i] = -1;
        for (int i = 0; i < tiles.Length; i++)
        {
            if (group[i] >= 0) continue;
            anchored[i] = true;
            var queue = new Queue<int>();
            queue.Enqueue(i);
            group[i] = i;
            while (queue.Count > 0)
            {
                int current = queue.Dequeue();
                foreach (var link in links)
                {
                    int other = link.from == current ? link.to : link.to == current ? link.from : -1;
                    if (other >= 0 && group[other] < 0)
                    {
                        group[other] = i;
                        queue.Enqueue(other);
                    }
                }
            }
        }

        // Offsets o from the tiles' bounds with o[from] - o[to] = correction; Gauss-Seidel sweeps
        // over the normal equations until the largest change is below a hundredth of a pixel.
        var ox = new double[tiles.Length];
        var oy = new double[tiles.Length];
        for (int sweep = 0; sweep < 10000; sweep++)
        {
            double change = 0;
            for (int i = 0; i < tiles.Length; i++)
            {
                if (anchored[i]) continue;
                double sx = 0, sy = 0, sw = 0;
                foreach (var link in links)
                {
                    if (link.from == i) { sx += link.weight * (ox[link.to] + link.dx); sy += link.weight * (oy[link.to] + link.dy); sw += link.weight; }
                    else if (link.to == i) { sx += link.weight * (ox[link.from] - link.dx); sy += link.weight * (oy[link.from] - link.dy); sw += link.weight; }
                }
                if (sw == 0) continue;
                change = Math.Max(change, Math.Max(Math.Abs(sx / sw - ox[i]), Math.Abs(sy / sw - oy[i])));
                ox[i] = sx / sw;
                oy[i] = sy / sw;
            }
            if (change < 0.01) break;
        }
        monitor.Worked();

        for (int i = 0; i < tiles.Length; i++)
        {
            Rectangle aligned = tiles[i].Bounds;
            aligned.Offset((int)Math.Round(ox[i]), (int)Math.Round(oy[i]));
            tiles[i].AlignedBounds = aligned;
            monitor.Worked();
        }
        monitor.Done();
    }
}
