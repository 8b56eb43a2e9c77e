/*
 * Assigns rows to sections by listing them per frame and refining an initial tree order. Layout
 * lists each section in the layer of every frame it spans. It then seeds rows from
 * HierarchicalLayout, or, when SemiRandomLayout is set, numbers the last layer by Id. Each round,
 * BackwardPropagation pulls sections toward their branches' mean row, ForewardPropagation pulls
 * them toward their merges' mean row, and StretchSections splits rows whose sections overlap in
 * frames. The passes share state only through Section.Row and the layer lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// using ObjectStore; (not in this code base; nothing of it is used here)

using Microsoft.Extensions.Logging;

namespace calnera.trackeditor.layouts;



/// <summary>
/// Calculates a graph layout of a section tree.
/// </summary>
internal class LayeredGraphLayout
{
    /// <summary>
    /// Record for HierarchicalLayout: NumberOfLeaves counts leaves reachable through branches,
    /// MaxFrame is their latest LastFrame, and Weight is a mean built with AddWeight and fixed by
    /// Finish.
    /// </summary>
    private class SectionInformation
    {
        public int NumberOfLeaves;

        public int MaxFrame;

        public double Weight;

        private double m_weight;

        private int m_count;

        public void AddWeight(double weight)
        {
            m_weight += weight;
            m_count++;
        }

        /// <summary>
        /// Turns the collected sum into a mean and resets the accumulator; AddWeight(0) then
        /// AddWeight(3) gives Weight 1.5. With nothing added, Weight keeps its previous value.
        /// </summary>
        public void Finish()
        {
            if (m_count >= 1)
            {
                Weight = m_weight / m_count;
                m_weight = 0;
                m_count = 0;
            }
        }
    }

    /// <summary>
    /// Orders sections by Id; the shared Instance sorts the last layer.
    /// </summary>
    private class SectionIdComparer : IComparer<Section>
    {
        public int Compare(Section x, Section y)
        {
            return x.Id.CompareTo(y.Id);
        }

        public static SectionIdComparer Instance = new SectionIdComparer();
    }

    private static bool SemiRandomLayout;

    /// <summary>
    /// Determines a clean visual layout for tracked objects (or sections), based on their temporal
    /// and hierarchical relationships.
    /// </summary>
    /// <param name="sections">The sections to layout.</param>
    /// <remarks>Any necessary partial-order sort is done prior to layout.</remarks>
    public static void Layout(Section[] sections)
    {
        var changed = false;
        // The min of FirstFrame and the max of LastFrame make the window where layers are built.
        // Sections only partly inside it are clipped. An empty array throws here, because there is
        // no catch in this method.
        var minFrame = sections.Min(section => section.FirstFrame);
        var maxFrame = sections.Max(section => section.LastFrame);
        // Frames 10 to 14 give 5 layers, indexed by frame minus minFrame.
        var numberOfFrames = maxFrame - minFrame + 1;
        var layers = new List<Section>[numberOfFrames];
        for (var a = 0; a < numberOfFrames; ++a)
            layers[a] = new List<Section>();
        foreach (var section in sections)
        {
            // A section is listed from ExtendedFirstFrame through LastFrame, clipped to the
            // window.
            var firstFrame = section.ExtendedFirstFrame;
            var lastFrame = section.LastFrame;
            for (var frame = Math.Max(minFrame, firstFrame); frame <= Math.Min(maxFrame, lastFrame); ++frame)
                layers[frame - minFrame].Add(section);
        }
        if (SemiRandomLayout)
        {
            // Only sections in the last frame's layer get rows here; the rest keep their current
            // Row.
            layers[numberOfFrames - 1].Sort(LayeredGraphLayout.SectionIdComparer.Instance);
            var row = 0;
            foreach (var section in layers[numberOfFrames - 1])
            {
                section.Row = row;
                ++row;
            }
        }
        else
            HierarchicalLayout(sections);
        // At most 100 rounds; a round whose stretch makes no split ends the loop at once.
        var iterations = 100;
        while (iterations > 0)
        {
            // changed stays false, so BackwardPropagation runs every round and its result is
            // discarded.
            _ = changed || BackwardPropagation(layers, minFrame, maxFrame);
            ForewardPropagation(layers, minFrame, maxFrame);
            if (StretchSections(sections, minFrame, maxFrame))
                --iterations;
            else
                iterations = 0;
        }
    }

    /// <summary>
    /// Walks sections in Row order and hands each run of equal Row to PlaceInRow. Because row is
    /// shared by reference, rows are renumbered consecutively from 0 and gaps between old rows
    /// vanish. Returns true when any group had to be split.
    /// </summary>
    private static bool StretchSections(Section[] sections, int minFrame, int maxFrame)
    {
        var changed = false;
        var lastRow = -1;
        var row = 0;
        var newLayer = new Queue<Section>();
        // lastRow begins at -1, so the first PlaceInRow call normally receives an empty queue and
        // returns false.
        foreach (var section in sections.OrderBy(section => section.Row).ToList())
            if (section.Row == lastRow)
                newLayer.Enqueue(section);
            else
            {
                changed |= PlaceInRow(newLayer, ref row, minFrame, maxFrame);
                newLayer.Clear();
                newLayer.Enqueue(section);
                lastRow = section.Row;
            }
        changed |= PlaceInRow(newLayer, ref row, minFrame, maxFrame);
        return changed;
    }

    /// <summary>
    /// First-fit layout of one old row's group: a section takes the current row if none of its
    /// clipped frames is occupied, or else waits. When input runs out, the waiting sections become
    /// the next input on row + 1 with a fresh occupancy map. Example: A (frames 0-5), B (3-8) and C
    /// (6-9) put A and C on row r and B on r + 1, returning true.
    /// </summary>
    private static bool PlaceInRow(Queue<Section> sectionsOnRow, ref int row, int minFrame, int maxFrame)
    {
        if (sectionsOnRow.Count == 0)
            return false;
        var changed = false;
        var countOfFrame = maxFrame - minFrame + 1;
        var queueOfFrame = new Queue<Section>();
        var occupied = new bool[countOfFrame];
        while (sectionsOnRow.Count > 0)
        {
            var section = sectionsOnRow.Dequeue();
            var collision = false;
            var firstFrame = section.ExtendedFirstFrame;
            var lastFrame = section.LastFrame;
            firstFrame = Math.Max(firstFrame, minFrame);
            lastFrame = Math.Min(lastFrame, maxFrame);
            for (var frame = firstFrame - minFrame; frame <= lastFrame - minFrame; ++frame)
                if (occupied[frame])
                {
                    collision = true;
                    break;
                }
            if (collision)
                queueOfFrame.Enqueue(section);
            else
            {
                // A section moved to a new row number without a split does not set changed.
                section.Row = row;
                for (var frame = firstFrame - minFrame; frame <= lastFrame - minFrame; ++frame)
                    occupied[frame] = true;
            }

            if (sectionsOnRow.Count == 0 && queueOfFrame.Count > 0)
            {
                sectionsOnRow = queueOfFrame;
                queueOfFrame = new Queue<Section>();
                occupied = new bool[countOfFrame];
                ++row;
                changed = true;
            }
        }
        // Leaves row one past the last row used, so the next group starts on a fresh row.
        ++row;
        return changed;
    }

    /// <summary>
    /// Orders by weight, then sections with more merges first, then Id, so equal weights always
    /// sort the same way.
    /// </summary>
    private class SectionWeightMergeComparer : IComparer<Section>
    {
        public Dictionary<Section, int> Weights;

        public int Compare(Section x, Section y)
        {
            var compare = Weights[x].CompareTo(Weights[y]);
            if (compare != 0)
                return compare;
            var xMergeCount = x.Merges == null ? 0 : x.Merges.Length;
            var yMergeCount = y.Merges == null ? 0 : y.Merges.Length;
            compare = -xMergeCount.CompareTo(yMergeCount);
            if (compare != 0)
                return compare;
            return x.Id.CompareTo(y.Id);
        }
    }

    /// <summary>
    /// Orders by weight, then sections with fewer branches first, then Id.
    /// </summary>
    private class SectionWeightBranchComparer : IComparer<Section>
    {
        public Dictionary<Section, int> Weights;

        public int Compare(Section x, Section y)
        {
            var compare = Weights[x].CompareTo(Weights[y]);
            if (compare != 0)
                return compare;
            var xBranchCount = x.Branches == null ? 0 : x.Branches.Length;
            var yBranchCount = y.Branches == null ? 0 : y.Branches.Length;
            compare = xBranchCount.CompareTo(yBranchCount);
            if (compare != 0)
                return compare;
            return x.Id.CompareTo(y.Id);
        }
    }

    /// <summary>
    /// Sweeps layers from the second frame onward. Each section's row becomes its forward weight,
    /// and the sort places equal weights next to each other.
    /// </summary>
    private static bool ForewardPropagation(List<Section>[] layers,
        int minFrame, int maxFrame)
    {
        var changed = false;
        var comparer = new SectionWeightBranchComparer();
        for (var frame = minFrame + 1; frame <= maxFrame; ++frame)
        {
            var layer = layers[frame - minFrame];
            if (layer.Count == 0)
                continue;
            comparer.Weights = new Dictionary<Section, int>();
            foreach (var section in layer)
                comparer.Weights[section] = (int)DetermineForewardWeight(section, frame);
            layer.Sort(comparer);
            var lastRow = -1;
            foreach (var section in layer)
            {
                var row = comparer.Weights[section];
                // A section that got the same row as its predecessor moves one row on: weights 2,
                // 2, 5 give rows 2, 3, 5.
                if (row == lastRow)
                    ++row;
                if (section.Row != row)
                {
                    section.Row = row;
                    changed = true;
                }
                lastRow = row;
            }
        }
        return changed;
    }

    /// <summary>
    /// Mirror of ForewardPropagation from the second-to-last frame back to the first, using
    /// backward weights and the merge comparer.
    /// </summary>
    private static bool BackwardPropagation(List<Section>[] layers, int minFrame, int maxFrame)
    {
        var changed = false;
        var comparer = new SectionWeightMergeComparer();
        for (var frame = maxFrame - 1; frame >= minFrame; --frame)
        {
            var layer = layers[frame - minFrame];
            if (layer.Count == 0)
                continue;
            comparer.Weights = new Dictionary<Section, int>();
            foreach (var section in layer)
                comparer.Weights[section] = (int)DetermineBackwardWeight(section, frame);
            layer.Sort(comparer);
            var lastRow = -1;
            foreach (var section in layer)
            {
                var row = comparer.Weights[section];
                if (row == lastRow)
                    ++row;
                if (section.Row != row)
                {
                    section.Row = row;
                    changed = true;
                }
                lastRow = row;
            }
        }
        return changed;
    }

    /// <summary>
    /// A section moves only at or before its FirstFrame. Its row then becomes the mean row of its
    /// merges that end before this frame, so merges on rows 1 and 4 give 2.5. Otherwise the current
    /// row stands.
    /// </summary>
    private static double DetermineForewardWeight(Section section, int frame)
    {
        if (section.FirstFrame < frame)
            return section.Row;
        if (section.Merges == null || section.Merges.Length == 0)
            return section.Row;
        var weight = 0.0;
        var count = 0;
        foreach (var merge in section.Merges.Where(merge => merge.LastFrame < frame))
        {
            weight += merge.Row;
            ++count;
        }
        if (count > 0)
            return weight = weight / count;
        return section.Row;
    }

    /// <summary>
    /// A section moves only at or after its LastFrame, to the mean row of its branches starting
    /// after this frame; otherwise its row stands.
    /// </summary>
    private static double DetermineBackwardWeight(Section section, int frame)
    {
        if (section.LastFrame > frame)
            return section.Row;
        if (section.Branches == null || section.Branches.Length == 0)
            return section.Row;
        var weight = 0.0;
        var count = 0;
        foreach (var branch in section.Branches.Where(branch => branch.FirstFrame > frame))
        {
            weight += branch.Row;
            ++count;
        }
        if (count > 0)
            return weight = weight / count;
        return section.Row;
    }

    /// <summary>
    /// Seeds rows from the branch tree: roots (sections without merges) get spaced starting
    /// weights, and a section reached from several parents averages what they pass down. If any
    /// step throws, rows fall back to array order.
    /// </summary>
    private static void HierarchicalLayout(Section[] sections)
    {
        try
        {
            // Key: Section, Value: SectionInformation
            var sectionInformation = new Dictionary<Section, SectionInformation>();
            // Descending FirstFrame stores each branch's record before its parent reads it.
            foreach (var section in sections.OrderBy(section => -section.FirstFrame))
            {
                if (section.Branches == null || section.Branches.Length == 0)
                    sectionInformation[section] = new SectionInformation() { MaxFrame = section.LastFrame, NumberOfLeaves = 1 };
                else
                {
                    var numberOfLeaves = 0;
                    var maxFrame = 0;
                    foreach (var information in section.Branches.Select(branch => sectionInformation[branch]))
                    {
                        numberOfLeaves += information.NumberOfLeaves;
                        maxFrame = Math.Max(maxFrame, information.MaxFrame);
                    }
                    sectionInformation[section] = new SectionInformation() { MaxFrame = maxFrame, NumberOfLeaves = numberOfLeaves };
                }
            }
            var row = 0;
            // Roots are grouped by FirstFrame, earliest first, and within a group ordered by
            // descending MaxFrame. Each takes the running row, then advances it by its leaf count.
            // Roots R1 (3 leaves) and R2 (2 leaves) that start together, with R1 reaching further,
            // get 0 and 3.
            foreach (var frameGroup in sections.Where(section => section.Merges == null || section.Merges.Length == 0).GroupBy(section => section.FirstFrame).OrderBy(group => group.Key))
                foreach (var information in frameGroup.Select(root => sectionInformation[root]).OrderBy(info => -info.MaxFrame))
                {
                    information.AddWeight(row);
                    row += information.NumberOfLeaves;
                }
            // Parents come before branches. Finish averages the offsets a section received, then
            // each branch, furthest-reaching first, gets the parent's weight plus its earlier
            // siblings' leaf counts.
            foreach (var section in sections.OrderBy(section => section.FirstFrame))
            {
                var information = sectionInformation[section];
                information.Finish();
                if (section.Branches != null && section.Branches.Length != 0)
                {
                    var weight = information.Weight;
                    foreach (var branchInformation in section.Branches.Select(branch => sectionInformation[branch]).OrderBy(info => -info.MaxFrame))
                    {
                        branchInformation.AddWeight(weight);
                        weight += branchInformation.NumberOfLeaves;
                    }
                }
            }
            // Branches come before parents. The earlier Finish reset the accumulator, so a
            // parent's new Weight is the mean of its branches' weights alone.
            foreach (var section in sections.Where(section => section.Branches != null && section.Branches.Length != 0).OrderBy(section => -section.FirstFrame))
            {
                var information = sectionInformation[section];
                foreach (var branchInformation in section.Branches.Select(branch => sectionInformation[branch]))
                    information.AddWeight(branchInformation.Weight);
                information.Finish();
            }
            var r = 0;
            // The stable sort keeps FirstFrame order among equal weights.
            foreach (var section in sections.OrderBy(section => section.FirstFrame).OrderBy(section => sectionInformation[section].Weight))
                section.Row = r++;
        }
        catch (Exception ex)
        {
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(LayeredGraphLayout)), "Could not calculate track layout.", ex);
            var r = 0;
            foreach (var section in sections)
                section.Row = r++;
        }
    }
}
