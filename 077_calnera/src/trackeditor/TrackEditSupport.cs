/*
 * Edits tracks and the sections inside them in two steps. Each internal method first gets a
 * command from the matching abstract factory and runs Execute on it. Only when Execute returns
 * true does it change the in-memory Track, Section and Spot arrays to match. Sections are linked
 * as a graph through their Branches and Merges arrays, and the split, join, connect and disconnect
 * paths update both sides of each link. Several methods report touched tracks to TrackEditChanges
 * through BeginModifyTrack, TrackAdded or TrackRemoved, while the others never use the list.
 */
using calnera.objecttrackeditor.commands;
using calnera.trackeditor.commands;
using calnera.objectstore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.trackeditor
{
    /// <summary>
    /// This class implements the basic track and section edit methods. For each edit, it executes the command
    /// returned by the matching abstract method and, on success, updates the in-memory model. Classes derived from
    /// TrackEditSupport implement only the abstract methods, which return the correct executable command.
    /// </summary>
    public abstract class TrackEditSupport
    {
        #region commands
        /// <summary>
        /// Each factory only builds a command and does not run it. The internal wrapper of the same
        /// name calls Execute and then applies the model change itself.
        /// </summary>
        protected abstract IMarkTrackAsEditedCommand MarkTrackAsEdited(Track track);

        protected abstract ICreateSectionCommand CreateSection(Track track);
        protected abstract ICreateTrackCommand CreateNewTrack(Track ancestor);

        protected abstract ITrackEditorCommand RemoveTrack(Track track);
        protected abstract ITrackEditorCommand JoinSections(Track track, Section frontSection, Section tailSection);
        protected abstract ITrackEditorCommand ConnectSections(Track track, Section fromSection, Section toSection);
        /// <summary>
        /// The two spot arrays are the halves that the SplitSection wrapper has already computed,
        /// and the spot at the split point starts the tail half.
        /// </summary>
        protected abstract ISplitSectionCommand SplitSection(Track track, Section section, Spot[] frontSponts, Spot[] tailSpots, bool connect);
        protected abstract ITrackEditorCommand Disconnect(Track track, Section frontSection, Section tailSection);
        protected abstract IMoveSectionsCommand MoveSections(Track sourceTrack, IList<Section> sectionsToMove, Track targetTrack);
        protected abstract ITrackEditorCommand AddFreeSpot(Spot freeSpot, Track targetTrack, Section targetSection);
        protected abstract ICreateSectionCommand AddFreeSpotAsSection(Spot freeSpot, Track targetTrack);
        protected abstract ITrackEditorCommand RemoveFreeSpot(Track track, Section section, Spot spot, bool removeSection);
        protected abstract ITrackEditorCommand UpdateCenterPositions(Track track, TrackCenterType centerType, int centerChannel);
        #endregion

        #region internal methods

        internal bool MarkTrackAsEdited(TrackEditChanges commandList, Track track)
        {
            if (!MarkTrackAsEdited(track).Execute())
                return false;
            return true;
        }

        /// <summary>
        /// The created section is returned but not added to track.Sections here, so the caller must
        /// attach it.
        /// </summary>
        internal Section CreateSection(TrackEditChanges commandList, Track track)
        {
            var command = CreateSection(track);
            if (!command.Execute())
                return null;
            return command.Section;
        }
        internal Track CreateNewTrack(TrackEditChanges commandList, Track ancestor)
        {
            var command = CreateNewTrack(ancestor);
            if (!command.Execute())
                return null;
            var newTrack = command.CreatedTrack;
            // The new track gets an empty Sections array instead of null, so later appends and
            // Concat calls work on it directly.
            newTrack.Sections = new Section[0];
            commandList.TrackAdded(newTrack, ancestor);
            return newTrack;
        }

        internal Section SplitSection(TrackEditChanges commandList, Track track, Section section, Spot spot, bool connect)
        {
            // The given spot becomes the first spot of the tail. If the spot is not in the
            // section, the method returns null before any command is built.
            var index = Array.IndexOf(section.Spots, spot);
            if (index == -1)
                return null;
            // For example, with Spots [a,b,c,d] and spot c, index is 2, so the front gets [a,b]
            // and the tail gets [c,d]. With index 0 the front is empty and the tail holds every
            // spot.
            var fSpots = new Spot[index];
            var tSpots = new Spot[section.Spots.Length - index];
            Array.Copy(section.Spots, fSpots, index);
            Array.Copy(section.Spots, index, tSpots, 0, tSpots.Length);
            var command = SplitSection(track, section, fSpots, tSpots, connect);
            if (!command.Execute())
                return null;

            var frontSection = section;
            var tailSection = command.TailSection;
            // Here the command has already executed, yet without a tail section the model is left
            // unchanged and null is returned.
            if (tailSection == null)
                return null;
            track.Sections = TrackUtil.Add(track.Sections, tailSection);
            frontSection.Spots = fSpots;
            tailSection.Spots = tSpots;
            // The tail takes over the original outgoing links. Each downstream section must list
            // the front in its Merges, because an IndexOf result of -1 would make the assignment
            // below throw.
            tailSection.Branches = section.Branches;
            foreach (var branchesSection in tailSection.Branches)
            {
                var idx = Array.IndexOf(branchesSection.Merges, frontSection);
                branchesSection.Merges[idx] = tailSection;
            }
            if (connect)
            {
                frontSection.Branches = new Section[] { tailSection };
                tailSection.Merges = new Section[] { frontSection };
            }
            else

            {
                // section and frontSection are the same object, so this clears the front's
                // branches, and the tail starts with no merges.
                section.Branches = new Section[0];
                tailSection.Merges = new Section[0];
            }
            return tailSection;
        }

        internal bool AddFreeSpot(TrackEditChanges commandList, SpotEntry freeSpotEntry, Track targetTrack, Section targetSection)
        {
            // The target track is recorded before Execute, so it is marked as modified even when
            // the command fails.
            commandList.BeginModifyTrack(targetTrack.Id);
            if (!AddFreeSpot(freeSpotEntry.Spot, targetTrack, targetSection).Execute())
                return false;
            if (targetSection.Spots == null || targetSection.Spots.Length == 0)
                targetSection.Spots = new Spot[] { freeSpotEntry.Spot };
            else
            {
                targetSection.Spots = TrackUtil.Add(targetSection.Spots, freeSpotEntry.Spot);
                // Appending puts the new spot at the end, and sorting with Spot.CompareByFrame
                // restores the frame order.
                Array.Sort(targetSection.Spots, Spot.CompareByFrame);
            }
            // This replaces the target's Sections array with a new array that has the same
            // contents.
            targetTrack.Sections = targetTrack.Sections.ToArray();
            // The spot is removed from the section that held it as a free spot. That holding
            // section is then dropped from its track whatever spots it still contains.
            freeSpotEntry.Section.Spots = freeSpotEntry.Section.Spots.Except(new[] { freeSpotEntry.Spot }).ToArray();
            freeSpotEntry.Track.Sections = freeSpotEntry.Track.Sections.Except(new[] { freeSpotEntry.Section }).ToArray();
            return true;
        }
        internal Section AddFreeSpotSection(TrackEditChanges commandList, SpotEntry freeSpotEntry, Track targetTrack)
        {
            commandList.BeginModifyTrack(targetTrack.Id);
            var command = AddFreeSpotAsSection(freeSpotEntry.Spot, targetTrack);
            if (!command.Execute())
                return null;
            var newSection = command.Section;
            if (newSection == null)
                return null;
            targetTrack.Sections = TrackUtil.Add(targetTrack.Sections, newSection);
            freeSpotEntry.Section.Spots = freeSpotEntry.Section.Spots.Except(new[] { freeSpotEntry.Spot }).ToArray();
            freeSpotEntry.Track.Sections = freeSpotEntry.Track.Sections.Except(new[] { freeSpotEntry.Section }).ToArray();
            // The new section's spots are set here after Execute, so it holds exactly the moved
            // free spot.
            newSection.Spots = new Spot[] { freeSpotEntry.Spot };
            return newSection;
        }

        internal bool Disconnect(TrackEditChanges commandList, Track track, Section frontSection, Section tailSection)
        {
            if (!Disconnect(track, frontSection, tailSection).Execute())
                return false;
            // Every occurrence of each section is removed from the other's link array, so
            // duplicate links disappear together.
            frontSection.Branches = frontSection.Branches.Where(x => x != tailSection).ToArray();
            tailSection.Merges = tailSection.Merges.Where(x => x != frontSection).ToArray();
            return true;
        }
        internal bool MoveSections(TrackEditChanges commandList, Track sourceTrack, IList<Section> sourceSections, Track targetTrack)
        {
            // Both tracks are recorded before Execute, whether or not the move succeeds.
            commandList.BeginModifyTrack(sourceTrack.Id);
            commandList.BeginModifyTrack(targetTrack.Id);

            var command = MoveSections(sourceTrack, sourceSections, targetTrack);
            if (!command.Execute())
                return false;
            // LINQ Except works like a set, so duplicate entries left in the source array are also
            // collapsed.
            sourceTrack.Sections = sourceTrack.Sections.Except(sourceSections).ToArray();
            // The target receives the sections the command maps the sources to, which need not be
            // the original objects.
            var movedSections = command.GetMovedSections(sourceSections);

            targetTrack.Sections = targetTrack.Sections == null ? movedSections.ToArray() : targetTrack.Sections.Concat(movedSections).ToArray();
            return true;
        }

        internal bool JoinSections(TrackEditChanges commandList, Track track, Section frontSection, Section tailSection)
        {
            if (!JoinSections(track, frontSection, tailSection).Execute())
                return false;
            // The tail's spots are appended unsorted, and the front takes over the tail's outgoing
            // links in place of its own, including the old link to the tail. Downstream Merges
            // entries that point at the tail must exist and are redirected to the front before the
            // tail is removed from the track.
            frontSection.Spots = frontSection.Spots.Concat(tailSection.Spots).ToArray();
            frontSection.Branches = tailSection.Branches;
            foreach (var branchesSection in frontSection.Branches)
            {
                var idx = Array.IndexOf(branchesSection.Merges, tailSection);
                branchesSection.Merges[idx] = frontSection;
            }
            track.Sections = track.Sections.Where(x => x != tailSection).ToArray();
            return true;
        }
        internal bool ConnectSections(TrackEditChanges commandList, Track track, Section fromSection, Section toSection)
        {
            if (!ConnectSections(track, fromSection, toSection).Execute())
                return false;
            // The link is added on both sides so that Branches and Merges stay matched.
            fromSection.Branches = TrackUtil.Add(fromSection.Branches, toSection);
            toSection.Merges = TrackUtil.Add(toSection.Merges, fromSection);
            return true;
        }
        internal bool RemoveTrack(TrackEditChanges commandList, Track track)
        {
            if (!RemoveTrack(track).Execute())
                return false;
            // The removal is reported only after Execute succeeds, and the Track object itself is
            // not modified.
            commandList.TrackRemoved(track.Id);
            return true;
        }
        internal bool RemoveFreeSpot(TrackEditChanges commandList, Track track, Section section, Spot spot, Track freeSpotTrack, bool removeSection)
        {
            commandList.BeginModifyTrack(track.Id);
            if (!RemoveFreeSpot(track, section, spot, removeSection).Execute())
                return false;
            // The spot moves from the section into a new section, constructed with -1, that holds
            // only this spot on freeSpotTrack. If removeSection is true, the emptied section is
            // also dropped from its track.
            section.Spots = section.Spots.Except(new[] { spot }).ToArray();
            if (removeSection)
                track.Sections = track.Sections.Except(new[] { section}).ToArray();
            var freeSpotSection = new Section(-1) { Spots = new Spot[] { spot } };
            freeSpotTrack.Sections = TrackUtil.Add(freeSpotTrack.Sections, freeSpotSection);
            return true;
        }

        internal bool UpdateCenterPositions(TrackEditChanges commandList, Track track, TrackCenterType centerType, int centerChannel)
        {
            // Only Execute carries this change, so the in-memory track is not modified here beyond
            // being recorded as modified.
            commandList.BeginModifyTrack(track.Id);
            if (!UpdateCenterPositions(track, centerType, centerChannel).Execute())
                return false;
            return true;
        }
        #endregion
    }
}
