using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objecttrackeditor;
// using calnera.objecttrackeditor.api; (not in this code base; nothing of it is used here)
using calnera.objecttrackeditor.commands;
using calnera.objectstore;

namespace calnera.trackeditor;

/// <summary>
/// Helpers that edit tracks through the model's edit support. Every change goes into the given
/// TrackEditChanges, so the steps of one operation can be undone together. Most methods return
/// false or null as soon as a step fails, and steps already recorded stay in the command list.
/// </summary>
public static class TrackUtil
{
    /// <summary>
    /// Finds the first track whose sections contain the entry's spot, then points the entry at that
    /// track and section. The track is cleared first, so on false the entry has a null Track while
    /// its Section keeps the old value.
    /// </summary>
    private static bool UpdateSpotEntry(SpotEntry entry, IEnumerable<Track> tracks)
    {
        entry.Track = null;
        foreach (var track in tracks)
        {
            var section = track.Sections.FirstOrDefault(s => s.Spots.Contains(entry.Spot));
            if (section != null)
            {
                entry.Track = track;
                entry.Section = section;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Cuts the link between two neighbouring spots of the same track, so each side can become its
    /// own track. Both entries must be fully set and on the same track. Spots in one section must
    /// sit at adjacent indices.
    /// </summary>
    public static bool Split(
        ITrackEditSite model,
        SpotEntry entryA, SpotEntry entryB,
        TrackEditChanges commandList,
        out List<Track> splitTracks)
    {
        splitTracks = null;

        if (model == null || entryA == null || entryB == null)
        {
            return false;
        }

        if (entryA.Track == null || entryA.Section == null || entryA.Spot == null ||
            entryB.Track == null || entryB.Section == null || entryB.Spot == null)
        {
            return false;
        }

        if (entryA.Track != entryB.Track)
        {
            return false;
        }

        TrackEditSupport editSupport = model.EditSupport;
        if (editSupport == null)
        {
            return false;
        }

        Section splitSection = entryA.Section;

        // Within one section the cut goes before the spot with the higher index. For example, with
        // idxA = 3 and idxB = 4 the section splits at spot 4, and the part holding spot 3 stays in
        // entryA.Section.
        if (entryA.Section == entryB.Section)
        {
            // both spots are in the same section, just split the section
            var idxA = Array.IndexOf(entryA.Section.Spots, entryA.Spot);
            var idxB = Array.IndexOf(entryB.Section.Spots, entryB.Spot);

            if (Math.Abs(idxA - idxB) != 1)
            {
                return false;
            }

            // The split position is always the later spot, so the section passed in keeps the
            // earlier spots.
            var pos = idxA < idxB ? entryB.Spot : entryA.Spot;
            var section = editSupport.SplitSection(commandList, entryA.Track, entryA.Section, pos, false);
            if (section == null)
            {
                return false;
            }

            // splitSection must be the part that holds the lower-index spot, because SplitTrack
            // collects the connected sections starting from it.
            splitSection = idxA < idxB ? entryA.Section : section;
        }
        else
        {
            // sections are disconnected first
            Section firstSection;
            Section secondSection;
            // Disconnect takes the parent section first, so the entries are ordered by frame
            // before the call.
            if (entryA.Spot.Frame < entryB.Spot.Frame)
            {
                firstSection = entryA.Section;
                secondSection = entryB.Section;
                if (!editSupport.Disconnect(commandList, entryA.Track, entryA.Section, entryB.Section))
                {
                    return false;
                }
            }
            else
            {
                firstSection = entryB.Section;
                secondSection = entryA.Section;
                if (!editSupport.Disconnect(commandList, entryA.Track, entryB.Section, entryA.Section))
                {
                    return false;
                }
            }

            // if first Section is left solitary, merge it into the other part
            if (firstSection.Branches.Length == 1 && firstSection.Branches[0].Merges.Length == 1)
            {
                if (!editSupport.JoinSections(commandList, entryA.Track, firstSection, firstSection.Branches[0]))
                {
                    return false;
                }
            }

            // if second Section is left solitary, merge it into the other part
            if (secondSection.Merges.Length == 1 && secondSection.Merges[0].Branches.Length == 1)
            {
                if (!editSupport.JoinSections(commandList, entryA.Track, secondSection.Merges[0], secondSection))
                {
                    return false;
                }
            }

            // find section containing the spot of the first entry
            splitSection = entryA.Track.Sections.First(s => s.Spots.Contains(entryA.Spot));
        }

        splitTracks = new List<Track>();

        // make second part a new track
        if (!SplitTrack(model, entryA.Track, splitSection, splitTracks, commandList))
        {
            return false;
        }

        if (entryA.Track.Sections != null || entryA.Track.Sections.Length != 0)
        {
            if (!editSupport.MarkTrackAsEdited(commandList, entryA.Track))
            {
                return false;
            }
        }

        // Layout runs on every resulting track, including the original one when SplitTrack puts it
        // back into the list.
        foreach (var track in splitTracks)
        {
            TrackSectionLayouter.PerformLayout(track, null);
        }

        // final selection after all operation, after PerformLayout as that function
        // tends to change it's own selection at least for the last performed layout...
        var selection = splitTracks.Where(track => !track.IsFreeSpotTrack).Select(track => track.Id).ToList();
        // The selection holds the ids of the non-free-spot result tracks plus both spot ids.
        selection = selection.Concat([entryA.Spot.Id, entryB.Spot.Id]).ToList();
        model.Selection.SetRange(selection.ToArray());

        return true;
    }

    /// <summary>
    /// Splits a track before or after the given spot. Inside a section this becomes the two-entry
    /// Split using the neighbouring spot. At a section edge, every connection on that side is cut
    /// instead.
    /// </summary>
    public static bool Split(ITrackEditSite model, SpotEntry entry, bool before, TrackEditChanges commandList, out List<Track> splitTracks)
    {
        splitTracks = null;

        if (model == null || entry == null)
        {
            return false;
        }

        if (entry.Track == null || entry.Section == null || entry.Spot == null || entry.Section.Spots == null)
        {
            return false;
        }

        var idx = Array.IndexOf(entry.Section.Spots, entry.Spot);
        if (idx < 0)
        {
            return false;
        }

        TrackEditSupport editSupport = model.EditSupport;
        if (editSupport == null)
        {
            return false;
        }

        if (before)
        {
            // A spot at index 0 has no earlier spot in its section, so the cut is made at the
            // connections to the parent sections.
            if (idx > 0)
            {
                // --- split within the section

                SpotEntry newEntry = new()
                {
                    Track = entry.Track,
                    Section = entry.Section,
                    Spot = entry.Section.Spots[idx - 1]
                };
                return Split(model, newEntry, entry, commandList, out splitTracks);
            }
            else
            {
                if (entry.Section.Merges != null && entry.Section.Merges.Length != 0)
                {
                    // --- section to be split has connection to previous sections, disconnect
                    // and join to preceding sections

                    foreach (Section parent in entry.Section.Merges)
                    {
                        if (!editSupport.Disconnect(commandList, entry.Track, parent, entry.Section))
                        {
                            return false;
                        }

                        // if section is left solitary, merge it into the parent Section
                        if (parent.Branches.Length == 1 && parent.Branches[0].Merges.Length == 1)
                        {
                            if (!editSupport.JoinSections(commandList, entry.Track, parent, parent.Branches[0]))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // --- track has no sections before split point, thus nothing to split, simply
                    // return original track

                    splitTracks = new List<Track>();
                    splitTracks.Add(entry.Track);
                    return true;
                }
            }
        }
        else
        {
            // A spot at the last index has no later spot in its section, so the cut is made at the
            // connections to the child sections.
            if (idx < entry.Section.Spots.Length - 1)
            {
                // --- split within the section

                SpotEntry newEntry = new()
                {
                    Track = entry.Track,
                    Section = entry.Section,
                    Spot = entry.Section.Spots[idx + 1]
                };
                return Split(model, entry, newEntry, commandList, out splitTracks);
            }
            else
            {
                if (entry.Section.Branches != null && entry.Section.Branches.Length != 0)
                {
                    // --- section to be split has connection to following sections, disconnect
                    // and join to following sections

                    foreach (Section child in entry.Section.Branches)
                    {
                        if (!editSupport.Disconnect(commandList, entry.Track, entry.Section, child))
                        {
                            return false;
                        }

                        // if section is left solitary, merge it into the child Section
                        if (child.Merges.Length == 1 && child.Merges[0].Branches.Length == 1)
                        {
                            if (!editSupport.JoinSections(commandList, entry.Track, child.Merges[0], child))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // --- track has no sections after split point, thus nothing to split, simply
                    // return original track

                    splitTracks = new List<Track>();
                    splitTracks.Add(entry.Track);
                    return true;
                }
            }
        }

        splitTracks = new List<Track>();

        // make new parts a new tracks
        if (!SplitTrack(model, entry.Track, splitTracks, commandList))
        {
            return false;
        }
        if (entry.Track.Sections != null || entry.Track.Sections.Length != 0)
        {
            if (!editSupport.MarkTrackAsEdited(commandList, entry.Track))
            {
                return false;
            }
        }

        foreach (var track in splitTracks)
        {
            TrackSectionLayouter.PerformLayout(track, null);
        }

        // final selection after all operation, after PerformLayout as that function
        // tends to change it's own selection at least for the last performed layout...
        var selection = splitTracks.Where(track => !track.IsFreeSpotTrack).Select(track => track.Id).ToList();
        selection = selection.Concat([entry.Spot.Id]).ToList();
        model.Selection.SetRange(selection.ToArray());

        return true;
    }

    /// <summary>
    /// Only a spot that lies in the free-spot track can start a new track.
    /// </summary>
    public static Track CreateTrackFromFreeSpot(ITrackEditSite model, SpotEntry pos, TrackEditChanges commandList)
    {
        if (model == null || pos == null || pos.Track == null || pos.Spot == null || !pos.Track.IsFreeSpotTrack )
        {
            return null;
        }

        if (model.EditSupport == null)
        {
            return null;
        }

        SpotEntry[] sources = [pos];
        return CreateTrackFromFreeSpots(model, sources, commandList);
    }

    /// <summary>
    /// Records which two sections the Connect call will link. JoinSections is set when the two
    /// should merge into one section instead of being linked.
    /// </summary>
    class CrossTrackConnection
    {
        public CrossTrackConnection(Track trackA, Section sectionA, Track trackB, Section sectionB, bool join = false)
        {
            this.TrackA = trackA;
            this.SectionA = sectionA;
            this.TrackB = trackB;
            this.SectionB = sectionB;
            this.JoinSections = join;
        }

        public Track TrackA;
        public Section SectionA;
        public Track TrackB;
        public Section SectionB;
        public bool JoinSections;
    }

    /// <summary>
    /// Links posA's spot to posB's spot and returns the track holding both, or null on any failure.
    /// The spots must lie in different sections and different frames.
    /// </summary>
    public static Track Connect(ITrackEditSite model, SpotEntry posA, SpotEntry posB, TrackEditChanges commandList)
    {
        if (model == null || posA == null || posB == null)
        {
            return null;
        }

        if (posA.Track == null || posA.Section == null || posA.Spot == null || posB.Track == null || posB.Section == null || posB.Spot == null)
        {
            return null;
        }

        TrackEditSupport editSupport = model.EditSupport;
        if (editSupport == null)
        {
            return null;
        }

        if (posA.Section == posB.Section || posA.Spot.Frame == posB.Spot.Frame)
        {
            return null;
        }

        // source/target(=dest in code) handling only applies if one of the sections is
        // from the FreeSpot-Track; in case of 2 FreeSpot-sections always source is A
        // and target is B
        Track target = posA.Track;
        Track source = posB.Track;
        if (posA.Track.IsFreeSpotTrack)
        {
            target = posB.Track;
            source = posA.Track;
        }

        // The roles are fixed before this swap, so sorting by frame does not change which track is
        // the target.
        if (posA.Spot.Frame > posB.Spot.Frame)
        {
            // always sort in ascending order, sections are already known to be different
            (posB, posA) = (posA, posB);
        }

        if (posA.Track.IsFreeSpotTrack && posB.Track.IsFreeSpotTrack)
        {
            // only free-spot tracks involved?
            // -> simply get all spots and create a new track
            SpotEntry[] sources = [posA, posB];
            return CreateTrackFromFreeSpots(model, sources, commandList);
        }

        // do this before(!) creating the FreeSpotTrack sections, as those are added in
        // FreeSpotTrack and otherwise modified(!) for no reason
        commandList.BeginModifyTrack(target.Id);
        commandList.BeginModifyTrack(source.Id);

        // check if we need to split a section into new parts
        bool splitSectionA = posA.Spot.Frame != posA.Section.LastFrame;
        bool splitSectionB = posB.Spot.Frame != posB.Section.FirstFrame;

        CrossTrackConnection connection = null;

        if (splitSectionA)
        {
            Section sectionA = posA.Section;

            // first we split off the child sections after the clicked spot as we still know
            // that spot
            Spot childSpot = sectionA.Spots.First(spot => spot.Frame > posA.Spot.Frame);
            Section childSectionA = editSupport.SplitSection(commandList, posA.Track, sectionA, childSpot, true);
            if (childSectionA == null)
            {
                return null;
            }

            if (splitSectionB)
            {
                Section sectionB = posB.Section;

                // now we split the parent section before the clicked spot
                Section childSectionB = editSupport.SplitSection(commandList, posB.Track, sectionB, posB.Spot, true);
                if (childSectionB == null)
                {
                    return null;
                }

                connection = new(posA.Track, sectionA, posB.Track, childSectionB);
            }
            else
            {
                connection = new(posA.Track, sectionA, posB.Track, posB.Section);
            }
        }
        else if (splitSectionB)
        {
            Section sectionB = posB.Section;

            // now we split the parent section before the clicked spot
            Section childSectionB = editSupport.SplitSection(commandList, posB.Track, sectionB, posB.Spot, true);
            if (childSectionB == null)
            {
                return null;
            }

            connection = new(posA.Track, posA.Section, posB.Track, childSectionB);
        }
        else
        {
            // Two ends with no branch and no merge on the facing side can simply become one
            // section instead of a linked pair.
            bool joinSections = (posA.Section.Branches.Length == 0 && posB.Section.Merges.Length == 0);
            connection = new(posA.Track, posA.Section, posB.Track, posB.Section, joinSections);
        }

        if (connection != null)
        {
            // get the section from the FreeSpotTrack and rearrange it for processing
            Section section = (target == connection.TrackA) ? connection.SectionB : connection.SectionA;

            if (source.IsFreeSpotTrack)
            {
                SpotEntry newEntry = new()
                {
                    Track = model.FreeSpotTrack,
                    Section = section,
                    Spot = section.Spots[0]
                };

                // The free spot is copied into a new section of the target track. Both the entries
                // and the connection are redirected to it, because the old section object no
                // longer belongs to any track.
                Section newSection = editSupport.AddFreeSpotSection(commandList, newEntry, target);
                if (newSection == null)
                {
                    return null;
                }

                if (posA.Section == section) posA.Section = newSection;
                if (posB.Section == section) posB.Section = newSection;

                if (connection.SectionA == section) connection.SectionA = newSection;
                if (connection.SectionB == section) connection.SectionB = newSection;
                // reference to section is now dangling and must not be used!
            }
            else if (target != source)
            {
                // move all remaining sections (i.e. disconnected sections) from the selected
                // spot to the other targetTrack

                List<Section> sections = GetConnectedSectionsInTrack(source, section);
                if (!editSupport.MoveSections(commandList, source, sections, target))
                {
                    return null;
                }
            }

            if (connection.JoinSections)
            {
                if (!editSupport.JoinSections(commandList, target, posA.Section, posB.Section))
                {
                    return null;
                }
            }
            else
            {
                if (!editSupport.ConnectSections(commandList, target,
                    connection.SectionA,
                    connection.SectionB))
                {
                    return null;
                }
            }

            // A non-free source track left without sections is removed. The free-spot track is
            // never removed here, only laid out again.
            if (source.Sections.Length == 0 && !source.IsFreeSpotTrack)
            {
                // now (empty) future FreeSpotTrack is removed
                if (!editSupport.RemoveTrack(commandList, source))
                {
                    return null;
                }
            }
            else
            {
                TrackSectionLayouter.PerformLayout(source);
            }
        }

        if (!editSupport.MarkTrackAsEdited(commandList, target))
        {
            return null;
        }

        model.Selection.SetRange([posA.Spot.Id, posB.Spot.Id, target.Id]);

        TrackSectionLayouter.PerformLayout(target);

        return target;
    }

    // this function call will modify the given posA and posB SpotEntries
    public static bool SplitAndConnect(ITrackEditSite model, SpotEntry posA, SpotEntry posB, int maxBranches, TrackEditChanges commandList, out List<Track> splitTracks)
    {
        splitTracks = null;
        if (model is null || posA is null || posB is null)
        {
            return false;
        }

        if (posA.Track is null || posA.Section is null || posA.Spot is null ||
            posB.Track is null || posB.Section is null || posB.Spot is null)
        {
            return false;
        }

        if (posA.Spot.Frame == posB.Spot.Frame)
        {
            return false;
        }

        bool sameTrack = posA.Track == posB.Track;

        SpotEntry entryAOrig;
        SpotEntry entryBOrig;
        if (posA.Spot.Frame < posB.Spot.Frame)
        {
            entryAOrig = posA;
            entryBOrig = posB;
        }
        else
        {
            entryAOrig = posB;
            entryBOrig = posA;
        }

        splitTracks = [];

        // A spot inside its section already has one outgoing link, which is the next spot. At a
        // section end the count is the number of branches, and a null Branches counts as 0.
        int branchCount = entryAOrig.Spot.Frame < entryAOrig.Section.LastFrame
            ? 1
            : (entryAOrig.Section.Branches is null ? 0 : entryAOrig.Section.Branches.Length);
        // Only when the limit is reached is the earlier spot cut off from what follows.
        if (branchCount >= maxBranches)
        {
            // split the picked spot from the following spots
            if (!Split(model, entryAOrig, before: false, commandList, out var firstHalf))
            {
                return false;
            }
            splitTracks.AddRange(firstHalf);

            // as the target still remains with the original track the original
            // spot remains untouched but the sections become new ones
            if (!UpdateSpotEntry(entryAOrig, firstHalf))
            {
                return false;
            }

            // but if both points are on the same track the target spot will be invalidated
            // as it has to move into the secondHalf
            if (sameTrack && !UpdateSpotEntry(entryBOrig, firstHalf))
            {
                return false;
            }

        }

        // The later spot is always cut from its predecessors, so it becomes the start of a
        // section.
        if (!Split(model, entryBOrig, before: true, commandList, out var secondHalf))
        {
            return false;
        }
        splitTracks.AddRange(secondHalf);

        // now that the split operations are done all parts go to the target track
        if (!UpdateSpotEntry(entryBOrig, secondHalf))
        {
            return false;
        }

        // only if both parts can be successfully established we guarantee that all spots are within the same track.
        // the only remaining task is the real biological task which is to connect the section at the frames.
        SpotEntry newEntryA = new()
        {
            Track = entryAOrig.Track,
            Section = entryAOrig.Section,
            Spot = entryAOrig.Section.Spots.Last()
        };

        SpotEntry newEntryB = new()
        {
            Track = entryBOrig.Track,
            Section = entryBOrig.Section,
            Spot = entryBOrig.Section.Spots.First()
        };

        if (Connect(model, newEntryA, newEntryB, commandList) is null)
        {
            return false;
        }

        // only remove splitRecords, that were really produced, so with at least one section
        splitTracks = splitTracks.Where(track => track.Sections is not null && track.Sections.Length != 0).ToList();

        return true;
    }

    /// <summary>
    /// Builds one new track, with one section, from the given free spots. The source must not be
    /// empty. All entries are taken to come from the same track, because only the first entry's
    /// track is laid out again.
    /// </summary>
    private static Track CreateTrackFromFreeSpots(ITrackEditSite model, IEnumerable<SpotEntry> source, TrackEditChanges commandList)
    {
        if (!source.Any())
        {
            return null;
        }
        TrackEditSupport editSupport = model.EditSupport;

        Track track = editSupport.CreateNewTrack(commandList, model.FreeSpotTrack);
        if (track == null)
        {
            return null;
        }

        Section section = editSupport.CreateSection(commandList, track);
        if (section == null)
        {
            return null;
        }

        // The section is set as the track's only section before the spots are added, so
        // AddFreeSpot finds it in the track.
        track.Sections = [section];

        foreach (var se in source)
        {
            if (!editSupport.AddFreeSpot(commandList, se, track, section))
            {
                return null;
            }
        }
        if (section != null && section.Spots != null && section.Spots.Length != 0)
        {
            model.Selection.SetRange(section.Spots.Select(spot => spot.Id));
        }
        else
        {
            model.Selection.Clear();
        }

        TrackSectionLayouter.PerformLayout(track);
        TrackSectionLayouter.PerformLayout(source.First().Track);

        return track;
    }

    /// <summary>
    /// Drops a free spot onto a section of a track (not onto a spot). The section must not end
    /// before the spot's frame.
    /// </summary>
    public static bool MoveSpot(TrackEditorModel model, SpotEntry source, SpotEntry target, TrackEditChanges commandList)
    {
        if (source == null || source.Track == null || !source.Track.IsFreeSpotTrack || source.Spot == null)
        {
            return false;
        }

        // we can only move onto a section, dropping on a spot is handled as a Connect
        if (target == null || target.Section == null || target.Spot != null)
        {
            return false;
        }

        // the target section must not end before the source spot
        if (target.Section.LastFrame < source.Spot.Frame)
        {
            return false;
        }

        TrackEditSupport editSupport = model.EditSupport;
        if (editSupport == null)
        {
            return false;
        }

        // If the spot falls within the frames the section spans, it is simply added to that
        // section.
        if (target.Section.ContainsFrame(source.Spot.Frame))
        {
            if (!editSupport.AddFreeSpot(commandList, source, target.Track, target.Section))
            {
                return false;
            }
        }
        else
        {
            // Check if Connect with other sections needed
            if (target.Section.Merges == null || target.Section.Merges.Length == 0)
            {
                if (!editSupport.AddFreeSpot(commandList, source, target.Track, target.Section))
                {
                    return false;
                }
            }
            else if (target.Section.Merges.Max(merge => merge.LastFrame) < source.Spot.Frame)
            {
                // target-sections do end BEFORE source, so we can simply connect by
                // creating an empty section within target track

                if (!editSupport.AddFreeSpot(commandList, source, target.Track, target.Section))
                {
                    return false;
                }
            }
            else
            {
                // inbetween...
                List<Section> left = [];
                List<Section> right = [];
                foreach (var merge in target.Section.Merges)
                {
                    if (merge.LastFrame >= source.Spot.Frame)
                    {
                        right.Add(merge);
                    }
                    else
                    {
                        left.Add(merge);
                    }
                }

                // No parent ends before the spot, so the spot can go in front of the section
                // through a normal Connect.
                if (left.Count == 0)
                {
                    // all target-sections start AFTER source,
                    // which is now connect-able by referential integrity
                    if (Connect(model,
                        new SpotEntry { Track = source.Track, Section = source.Section, Spot = source.Spot },
                        new SpotEntry { Track = target.Track, Section = target.Section, Spot = target.Section.Spots[0] },
                        commandList) == null)
                    {
                        return false;
                    }
                }
                else
                {
                    // Here we must split the targetSection affter source
                    // which is also connects free space in track
                    foreach (var before in left)
                    {
                        if (!editSupport.Disconnect(commandList, target.Track, before, target.Section))
                        {
                            return false;
                        }
                    }

                    var newSection = editSupport.AddFreeSpotSection(commandList, source, target.Track);
                    if (newSection == null)
                    {
                        return false;
                    }
                    if (!editSupport.ConnectSections(commandList, target.Track, newSection, target.Section))
                    {
                        return false;
                    }
                    // A single plain parent is rejoined through Connect, so that a chain can be
                    // merged into one section. Several parents, or a parent that still branches,
                    // are linked one by one.
                    if (left.Count > 1 || (left[0].Branches != null && left[0].Branches.Length != 0))
                    {
                        foreach (var before in left)
                        {
                            if (!editSupport.ConnectSections(commandList, target.Track, before, newSection))
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        var before = left[0];
                        // both sections are within same track, now let's use connect to "rearrange" correctly
                        if (Connect(model,
                            new SpotEntry { Track = target.Track, Section = before, Spot = before.Spots[^1] },
                            new SpotEntry { Track = target.Track, Section = newSection, Spot = source.Spot },
                            commandList) == null)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        if (!editSupport.MarkTrackAsEdited(commandList, target.Track))
        {
            return false;
        }

        TrackSectionLayouter.PerformLayout(target.Track);
        model.Selection.Set(source.Spot);

        return true;
    }

    /// <summary>
    /// Moves a spot from a real track into the free-spot track and then regroups what remains.
    /// splitTracks always ends with the free-spot track.
    /// </summary>
    public static bool RemoveSpot(TrackEditorModel model, SpotEntry entry, TrackEditChanges commandList, out List<Track> splitTracks)
    {
        splitTracks = null;

        if (entry == null || entry.Track == null || entry.Section == null
            || entry.Section.Spots == null || entry.Track.IsFreeSpotTrack || entry.Spot == null)
        {
            return false;
        }

        TrackEditSupport editSupport = model.EditSupport;
        if (editSupport == null)
        {
            return false;
        }

        // A spot that shares its section with others is removed without touching any links.
        if (entry.Section.Spots.Length > 1)
        {
            if (!editSupport.RemoveFreeSpot(commandList, entry.Track, entry.Section, entry.Spot, model.FreeSpotTrack, false))
            {
                return false;
            }
        }
        else
        {
            // Removing a section with modification in connections
            if (entry.Section.Merges != null && entry.Section.Merges.Length != 0)
            {
                foreach (var before in entry.Section.Merges)
                {
                    if (!editSupport.Disconnect(commandList, entry.Track, before, entry.Section))
                    {
                        return false;
                    }
                    if (before.Branches.Length == 1 && before.Branches[0].Merges.Length == 1)
                    {
                        // restablish connection to the ingoing connection line and join the free space
                        if (!editSupport.JoinSections(commandList, entry.Track, before, before.Branches[0]))
                        {
                            return false;
                        }
                    }
                }
            }
            if (entry.Section.Branches != null && entry.Section.Branches.Length != 0)
            {
                foreach (var after in entry.Section.Branches)
                {
                    if (!editSupport.Disconnect(commandList, entry.Track, entry.Section, after))
                    {
                        return false;
                    }
                    if (after.Merges.Length == 1 && after.Merges[0].Branches.Length == 1)
                    {
                        // restablish connection to the outgoing connection line and join the free space
                        if (!editSupport.JoinSections(commandList, entry.Track, after.Merges[0], after))
                        {
                            return false;
                        }
                    }
                }
            }
            // track now free of connections and can be removed
            if (!editSupport.RemoveFreeSpot(commandList, entry.Track, entry.Section, entry.Spot, model.FreeSpotTrack, true))
            {
                return false;
            }
        }

        // we need to care for and check splitting of the track
        splitTracks = new List<Track>();

        if (!SplitTrack(model, entry.Track, splitTracks, commandList))
        {
            return false;
        }

        // Sections or spot arrays that are null count as zero spots.
        int countSpots = entry.Track.Sections == null ? 0 : entry.Track.Sections.Sum(sec => sec.Spots == null ? 0 : sec.Spots.Length);
        // track hat becomes too small: let's remove
        if (countSpots < 2)
        {
            // single spot tracks are not allowed, try to remove that single spot
            if (countSpots == 1)
            {
                // extracting the single spot without the concept of a section...
                Section secWithSpot = entry.Track.Sections.First(sec => sec.Spots != null && sec.Spots.Length != 0);
                Spot spot = secWithSpot.Spots[0];
                if (!editSupport.RemoveFreeSpot(commandList, entry.Track, secWithSpot, spot, model.FreeSpotTrack, true))
                {
                    return false;
                }
            }
            if (!editSupport.RemoveTrack(commandList, entry.Track))
            {
                return false;
            }
            // The track was removed, so it must not be laid out or returned.
            splitTracks.Remove(entry.Track); // track no longer exists :O
        }
        else
        {
            if (!editSupport.MarkTrackAsEdited(commandList, entry.Track))
            {
                return false;
            }
        }

        foreach (var track in splitTracks)
        {
            TrackSectionLayouter.PerformLayout(track);
        }

        splitTracks.Add(model.FreeSpotTrack);

        return true;
    }

    public static bool UpdateCenterPositions(ITrackEditSite model, Track track, TrackCenterType centerType, int centerChannel, TrackEditChanges commandList)
    {
        return model.EditSupport.UpdateCenterPositions(commandList, track, centerType, centerChannel);
    }

    /// <summary>
    /// Returns a new array one longer than the input. A null array gives a one-item array, and the
    /// input array itself is never changed.
    /// </summary>
    public static T[] Add<T>(this T[] array, T item)
    {
        if(null == array) return [item];
        var newArray = new T[array.Length + 1];
        array.CopyTo(newArray, 0);
        newArray[array.Length] = item;
        return newArray;
    }

    /// <summary>
    /// Separates the sections connected to startSection from all other sections of the track. A
    /// part made of one section with one spot goes to the free-spot track instead of forming a
    /// track. With fewer than 2 sections, resultTracks is left unchanged.
    /// </summary>
    private static bool SplitTrack(ITrackEditSite model, Track track, Section startSection, List<Track> resultTracks, TrackEditChanges commandList)
    {
        if (track == null || track.Sections == null)
        {
            return false;
        }

        TrackEditSupport editSupport = model.EditSupport;
        if (editSupport == null)
        {
            return false;
        }

        if (track.Sections.Length < 2)
        {
            // track cannot be split as it has only one section, return without change
            return true;
        }

        List<Section> connectedSections = GetConnectedSections(startSection);
        int trackSectionCount = track.Sections.Length;
        if (connectedSections.Count == trackSectionCount)
        {
            // all sections of track are connected, nothing to split
            resultTracks.Add(track);
            return true;
        }

        var disconnectedSections = track.Sections.Except(connectedSections).ToList();

        // A part counts as free when it is a single section holding a single spot.
        bool firstIsFree = connectedSections.Count == 1 && connectedSections[0].Spots.Length == 1;
        bool secondIsFree = disconnectedSections.Count == 1 && disconnectedSections[0].Spots.Length == 1;
        // When both parts are single spots, both go to the free-spot track and the now empty track
        // is removed.
        if (firstIsFree && secondIsFree)
        {
            // removing the last sections from the original track (with active overlap check in
            //the edit support) and adding the spots to the free spot track are not done in one
            // step but in the call progression

            // this requires that both sections have only one spot each, see above
            if (!editSupport.RemoveFreeSpot(commandList, track, connectedSections[0], connectedSections[0].Spots[0], model.FreeSpotTrack, true))
            {
                return false;
            }
            if (!editSupport.RemoveFreeSpot(commandList, track, disconnectedSections[0], disconnectedSections[0].Spots[0], model.FreeSpotTrack, true))
            {
                return false;
            }
            if (!editSupport.RemoveTrack(commandList, track))
            {
                return false;
            }
            resultTracks.Add(model.FreeSpotTrack);
        }
        else if (firstIsFree)
        {
            // only the single connected section is to be added to the free spot track,
            // tracks original sections stay
            if (!editSupport.RemoveFreeSpot(commandList, track, connectedSections[0], connectedSections[0].Spots[0], model.FreeSpotTrack, true))
            {
                return false;
            }
            resultTracks.Add(model.FreeSpotTrack);
            resultTracks.Add(track);
        }
        else if (secondIsFree)
        {
            // only the single disconnected section is to be added to the free spot track,
            // tracks original sections stay
            if (!editSupport.RemoveFreeSpot(commandList, track, disconnectedSections[0], disconnectedSections[0].Spots[0], model.FreeSpotTrack, true))
            {
                return false;
            }
            resultTracks.Add(track);
            resultTracks.Add(model.FreeSpotTrack);
        }
        else
        {
            // Otherwise the part connected to startSection stays in the original track, and the
            // rest moves to a new track.
            Track newTrack = editSupport.CreateNewTrack(commandList, track);
            if (newTrack == null)
            {
                return false;
            }

            if (!editSupport.MoveSections(commandList, track, disconnectedSections, newTrack))
            {
                return false;
            }

            resultTracks.Add(track);
            resultTracks.Add(newTrack);
        }

        return true;
    }

    /// <summary>
    /// Splits a track into one track per connected group of sections. The first group with more
    /// than a single spot stays in the original track. New tracks come first in resultTracks,
    /// followed by the original track and then the free-spot track.
    /// </summary>
    private static bool SplitTrack(ITrackEditSite model, Track track, List<Track> resultTracks, TrackEditChanges commandList)
    {
        if (track == null || track.Sections == null)
        {
            return false;
        }

        TrackEditSupport editSupport = model.EditSupport;
        if (editSupport == null)
        {
            return false;
        }

        if (track.Sections.Length < 2)
        {
            // track cannot be split as it has only one section, return without change
            resultTracks.Add(track);
            return true;
        }

        // collect all connected list of sections in list of lists
        List<List<Section>> allConnectedSections = [];
        HashSet<Section> collectedSections = [];
        // Each section not yet reached starts a new group, so every section ends up in exactly one
        // group.
        foreach (var section in track.Sections)
        {
            if(!collectedSections.Contains(section))
            {
                var connection = GetConnectedSections(section);
                allConnectedSections.Add(connection);
                collectedSections.UnionWith(connection);
            }
        }

        // all sections of track are connected, nothing to split
        if (allConnectedSections.Count < 2)
        {
            resultTracks.Add(track);
            return true;
        }

        bool foundConnected = false;
        bool haveFreeSpotSections = false;
        foreach (var connectedSections in allConnectedSections)
        {
            // move all of the disconnected sections we don't need
            if (connectedSections.Count == 1 && connectedSections[0].Spots.Length == 1)
            {
                if (!editSupport.RemoveFreeSpot(commandList, track, connectedSections[0], connectedSections[0].Spots[0], model.FreeSpotTrack, true))
                {
                    return false;
                }
                haveFreeSpotSections = true;
            }
            else
            {
                if(foundConnected) {
                    // we keep the first, as it points to the original track
                    Track newTrack = editSupport.CreateNewTrack(commandList, track);
                    if (newTrack == null)
                    {
                        return false;
                    }

                    if (!editSupport.MoveSections(commandList, track, connectedSections, newTrack))
                    {
                        return false;
                    }

                    resultTracks.Add(newTrack);
                }
                else
                {
                    foundConnected = true;
                }
            }
        }

        // If every group was a single spot, the track has no sections left and is removed.
        if(!foundConnected) {
            // if by chance all spots are single ones we now have to remove the entire track
            if (!editSupport.RemoveTrack(commandList, track))
            {
                return false;
            }
        } else {
            resultTracks.Add(track);
        }

        if(haveFreeSpotSections) {
            resultTracks.Add(model.FreeSpotTrack);
        }

        return true;
    }

    /// <summary>
    /// Breadth-first walk over both merges and branches, so it finds every section reachable in
    /// either direction, including the start section. The order of the returned list should not be
    /// relied on.
    /// </summary>
    private static List<Section> GetConnectedSections(Section section)
    {
        HashSet<Section> connectedSections = [];
        Queue<Section> sectionStack = new();
        sectionStack.Enqueue(section);
        connectedSections.Add(section);
        while (sectionStack.Count > 0)
        {
            Section s = sectionStack.Dequeue();
            // do search before and after in collection
            foreach (var chosen in s.Merges)
            {
                if (!connectedSections.Contains(chosen))
                {
                    sectionStack.Enqueue(chosen);
                    connectedSections.Add(chosen);
                }
            }
            foreach (var chosen in s.Branches)
            {
                if (!connectedSections.Contains(chosen))
                {
                    sectionStack.Enqueue(chosen);
                    connectedSections.Add(chosen);
                }
            }
        }

        return connectedSections.ToList();
    }

    /// <summary>
    /// Same walk as GetConnectedSections, but it only follows sections that belong to the given
    /// track.
    /// </summary>
    private static List<Section> GetConnectedSectionsInTrack(Track track, Section section)
    {
        Section[] trackSections = track.Sections;
        HashSet<Section> connectedSections = [];
        Queue<Section> sectionStack = new();
        sectionStack.Enqueue(section);
        connectedSections.Add(section);
        while (sectionStack.Count > 0)
        {
            Section s = sectionStack.Dequeue();
            // do search before and after in collection
            foreach (var chosen in s.Merges)
            {
                if (trackSections.Contains(chosen) && !connectedSections.Contains(chosen))
                {
                    sectionStack.Enqueue(chosen);
                    connectedSections.Add(chosen);
                }
            }
            foreach (var chosen in s.Branches)
            {
                if (trackSections.Contains(chosen) && !connectedSections.Contains(chosen))
                {
                    sectionStack.Enqueue(chosen);
                    connectedSections.Add(chosen);
                }
            }
        }

        return connectedSections.ToList();
    }
}
