/*
 * Keeps the best capacity distances in order, starting from placeholders with id -1, not in range
 * and infinite distance. Every successful Add removes the last entry, so the length stays equal to
 * capacity.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysisoperations.coloc;
using calnera.units;

namespace calnera.analysisoperations.distance.details;

class OrderedDistanceList
{
    private LinkedList<KeyValuePair<int,DistanceInRange>> distances;

    public OrderedDistanceList(int capacity)
    {
        this.distances = new LinkedList<KeyValuePair<int, DistanceInRange>>();
        for (int i = 0; i < capacity; i++)
        {
            this.distances.AddLast(new KeyValuePair<int, DistanceInRange>(-1,
                new DistanceInRange(false, Length.Infinity)));
        }
    }

    /// <summary>
    /// Walks past entries that are no larger in both absolute and signed distance, then inserts
    /// before the first larger one and drops the tail. With capacity 2 holding 3 and 5, adding 7
    /// reaches the end and is dropped.
    /// </summary>
    public void Add(int id, DistanceInRange distance)
    {
        var node = this.distances.First;
        while (node != null &&
               node.Value.Value.AbsoluteDistance <= distance.AbsoluteDistance &&
               node.Value.Value.Distance < distance.Distance)
        {
            node = node.Next;
        }

        if (node is null)
            return;

        this.distances.AddBefore(node, new KeyValuePair<int, DistanceInRange>(id, distance));
        this.distances.RemoveLast();
    }

    public Length GetMaxDistance()
    {
        var lastNode = this.distances.Last;

        if (lastNode is null)
            return Length.Infinity;

        return lastNode.Value.Value.Distance;
    }

    public IEnumerable<KeyValuePair<int, DistanceInRange>> GetInRange()
    {
        return this.distances.Where(node => node.Value.InRange);
    }
}
