/*
 * Assigns each section a display row from its place in a branch tree (Layout) or a merge tree
 * (InverseLayout). Both methods fill one dictionary of per-section records in three passes. An
 * inward pass counts the ends reachable from each section and the extreme frame they reach. An
 * outward pass gives each child a starting weight offset by its siblings' end counts, and a second
 * inward pass sets each parent's weight to the mean of its children's. Rows are then numbered by
 * weight, and if any step throws, the error is logged and rows follow array order.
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
internal class HierarchyLayout
{
    /// <summary>
    /// Per-section record: NumberOfEnds counts the leaves reachable from the section, Frame holds
    /// the extreme frame they reach, and Weight is the sort key that becomes the row.
    /// </summary>
    private class SectionInformation
    {
        public int NumberOfEnds;

        public int Frame;

        public double Weight;
    }

    /// <summary>
    /// Determines a clean visual layout for tracked objects (or sections), based on their temporal
    /// and hierarchical relationships.
    /// </summary>
    /// <param name="sections">The sections to layout.</param>
    /// <remarks>Any necessary partial-order sort is done prior to layout.</remarks>
    public static void Layout(Section[] sections)
    {
        try
        {
            // Key: Section, Value: SectionInformation
            Dictionary<Section, SectionInformation> sectionInformation = new Dictionary<Section, SectionInformation>();
            // Descending FirstFrame visits branches before their parent, so each branch's record
            // is already stored; if a branch has not been visited yet, the lookup throws and the
            // catch assigns fallback rows.
            foreach (Section section in sections.OrderBy(section => -section.FirstFrame))
            {
                if (section.Branches == null || section.Branches.Length == 0)
                    sectionInformation[section] = new SectionInformation() { Frame = section.LastFrame, NumberOfEnds = 1, Weight = 0 };
                else
                {
                    var numberOfEnds = 0;
                    // Starts at 0, so Frame ends as the latest LastFrame among the leaves below
                    // this section.
                    var frame = 0;
                    foreach (var information in section.Branches.Select(branch => sectionInformation[branch]))
                    {
                        numberOfEnds += information.NumberOfEnds;
                        frame = Math.Max(frame, information.Frame);
                    }
                    sectionInformation[section] = new SectionInformation() { Frame = frame, NumberOfEnds = numberOfEnds, Weight = 0 };
                }
            }
            // Ascending FirstFrame settles each parent before its branches, and branches are
            // served by descending Frame: parent weight 0, A (Frame 50, 2 ends), B (Frame 30, 1
            // end) gives A 0 and B 2.
            foreach (var section in sections.OrderBy(section => section.FirstFrame))
            {
                var information = sectionInformation[section];
                if (section.Branches != null && section.Branches.Length != 0)
                {
                    var weight = information.Weight;
                    foreach (var branchInformation in section.Branches.Select(branch => sectionInformation[branch]).OrderBy(info => -info.Frame))
                    {
                        // Assigned rather than added, so a section listed under two parents keeps
                        // the value from the parent visited later.
                        branchInformation.Weight = weight;
                        weight += branchInformation.NumberOfEnds;
                    }
                }
            }
            // Descending FirstFrame settles branches before parents, so a parent becomes the mean
            // of its branches' weights; branches at 0 and 2 put it at 1. The filter keeps the
            // divisor above zero.
            foreach (var section in sections.Where(section => section.Branches != null && section.Branches.Length != 0).OrderBy(section => -section.FirstFrame))
            {
                var sectionInfo = sectionInformation[section];
                var weight = 0.0;
                foreach (var branchInformation in section.Branches.Select(branch => sectionInformation[branch]))
                    weight += branchInformation.Weight;
                sectionInfo.Weight = weight / section.Branches.Length;
            }
            var row = 0;
            // OrderBy is stable, so sections of equal Weight stay in FirstFrame order.
            foreach (var section in sections.OrderBy(section => section.FirstFrame).OrderBy(section => sectionInformation[section].Weight))
                section.Row = row++;
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing dictionary entry, still leaves every section with a
            // row, in array order.
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(HierarchyLayout)), "Could not calculate track layout.", ex);
            var r = 0;
            foreach (var section in sections)
                section.Row = r++;
        }
    }
    /// <summary>
    /// Determines a clean visual layout for tracked objects (or sections), based on their temporal
    /// and hierarchical relationships.
    /// </summary>
    /// <param name="sections">The sections to layout.</param>
    /// <remarks>Any necessary partial-order sort is done prior to layout.</remarks>
    public static void InverseLayout(Section[] sections)
    {
        try
        {
            // Key: Section, Value: SectionInformation
            Dictionary<Section, SectionInformation> sectionInformation = new Dictionary<Section, SectionInformation>();
            // Mirror of Layout over merges: ascending LastFrame stores merged-in sections first,
            // and Frame is the earliest FirstFrame among the leaves.
            foreach (Section section in sections.OrderBy(section => section.LastFrame))
            {
                if (section.Merges == null || section.Merges.Length == 0)
                    sectionInformation[section] = new SectionInformation() { Frame = section.FirstFrame, NumberOfEnds = 1, Weight = 0 };
                else
                {
                    var numberOfEnds = 0;
                    // Starts at int.MaxValue so Math.Min takes the first merge's Frame.
                    var frame = int.MaxValue;
                    foreach (var information in section.Merges.Select(merge => sectionInformation[merge]))
                    {
                        numberOfEnds += information.NumberOfEnds;
                        frame = Math.Min(frame, information.Frame);
                    }
                    sectionInformation[section] = new SectionInformation() { Frame = frame, NumberOfEnds = numberOfEnds, Weight = 0 };
                }
            }
            foreach (var section in sections.OrderBy(section => -section.LastFrame))
            {
                var information = sectionInformation[section];
                if (section.Merges != null && section.Merges.Length != 0)
                {
                    var weight = information.Weight;
                    foreach (var mergeInformation in section.Merges.Select(merge => sectionInformation[merge]).OrderBy(info => info.Frame))
                    {
                        // Added rather than assigned, so a section merging into several sections
                        // sums their offsets.
                        mergeInformation.Weight += weight;
                        weight += mergeInformation.NumberOfEnds;
                    }
                }
            }
            foreach (var section in sections.Where(section => section.Merges != null && section.Merges.Length != 0).OrderBy(section => section.LastFrame))
            {
                var sectionInfo = sectionInformation[section];
                var weight = 0.0;
                foreach (var mergeInformation in section.Merges.Select(merge => sectionInformation[merge]))
                    weight += mergeInformation.Weight;
                sectionInfo.Weight = weight / section.Merges.Length;
            }
            var row = 0;
            foreach (var section in sections.OrderBy(section => -section.LastFrame).OrderBy(section => sectionInformation[section].Weight))
                section.Row = row++;
        }
        catch (Exception ex)
        {
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(HierarchyLayout)), "Could not calculate track layout.", ex);
            var r = 0;
            foreach (var section in sections)
                section.Row = r++;
        }
    }
}
