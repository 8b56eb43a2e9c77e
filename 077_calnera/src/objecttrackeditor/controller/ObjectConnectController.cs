/*
 * Connect-mode controller for the object track editor that turns editor gestures into undoable
 * track edits and keeps the viewer in sync. Each edit turns annotation events off and opens a
 * TrackEditChanges for the tracks involved. It then runs a TrackUtil operation and passes the
 * result to FinsihEditCommand, which executes or undoes the command and patches the model's track
 * list. Finally it reloads the affected tracks, notifies the model and recomputes the active spot.
 * When two tracks differ in center type or channel, connect, split-and-connect and move unify them
 * first.
 */
using calnera.browser;
using calnera.browser.actions;
using calnera.browser.commands;
using calnera.objecttrackeditor.commands;
using calnera.objecttrackeditor.trackeditormodel;
using calnera.objecttrackeditor.util;
using calnera.trackeditor;
using calnera.trackeditor.controller;
using BrowserControls;
using static calnera.BrowserUI;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objecttrackeditor.controller
{
    [DesignerCategory("Generic")]
    internal class ObjectConnectController : ConnectController
    {
        #region properties
        public ViewerContext ViewerContext { get; set; }
        #endregion

        #region base overrides
        public override void SetActiveFrame(int frame)
        {
            // Frames from 0 through FrameCount inclusive are accepted; with FrameCount 10, frame
            // 10 is applied and frame 11 is ignored without a redraw.
            if ((frame >= 0) && (frame <= Editor.Model.FrameCount))
            {
                StackViewModelCommands.SetFrame(ViewerContext, frame);
                Editor.Canvas.Invalidate();
            }
        }

        public override void SetActiveTrack(TrackEditorPosition position)
        {
            if (position?.Track == null)
            {
                return;
            }

            Editor.Model.Selection.Set(position.Track);
            
            // The jump only navigates the viewer: zoom, plane centering, view centering and object
            // selection are all off, because selection was already set in the editor model above.
            JumpToObject.Run(ViewerContext, new JumpToObject {AutoZoom = false, ForceCenterPlane = false, CenterInView = false, SelectObject = false, ObjectId = position.Track.Id}, "trackEditor");
            
            SetActiveFrame(position.Frame);
            
            Editor.Canvas.Invalidate();
        }

        #region Active Spot
        protected void ClearActiveSpot()
        {
            Editor.Model.ActiveSpot = null;
            Editor.Canvas.Invalidate();
        }
        
        /// <summary>
        /// Stores the position as active, selects its track and adds the spot when there is one.
        /// With a spot, the viewer jumps to it and the frame moves one past the spot if
        /// jumpToNextFrame is set, e.g. spot at frame 4 gives frame 5. Without a spot it jumps to
        /// the track at the position's frame. Because SetActiveFrame checks bounds, stepping past
        /// the last frame is dropped.
        /// </summary>
        public override void SetActiveSpot(TrackEditorPosition position, bool jumpToNextFrame)
        {
            if (position == null)
            {
                return;
            }

            Editor.Model.ActiveSpot = position;
            
            Editor.Model.Selection.Set(position.Track);
            
            if (position.Spot != null)
            {
                Editor.Model.Selection.Add(position.Spot);

                JumpToObject.Run(ViewerContext, new JumpToObject {AutoZoom = false, ForceCenterPlane = false, CenterInView = false, SelectObject = false, ObjectId = position.Spot.Id}, "trackEditor");
                
                if (jumpToNextFrame)
                {
                    SetActiveFrame(position.Frame + 1);    
                }
                else
                {
                    SetActiveFrame(position.Frame);
                }
            } 
            else if (position.Track != null)
            {
                JumpToObject.Run(ViewerContext, new JumpToObject {AutoZoom = false, ForceCenterPlane = false, CenterInView = false, SelectObject = false, ObjectId = position.Track.Id}, "trackEditor");

                SetActiveFrame(position.Frame);
            }

            Editor.Canvas.Invalidate();
        }
        #endregion

        /// <summary>
        /// Selects the track plus every spot of the clicked section at or after the clicked spot's
        /// frame, then all spots of each section reachable through Branches, walked breadth-first.
        /// </summary>
        public override void SelectBranch(TrackEditorPosition position)
        {
            if (position == null || position.Section == null || position.Spot == null)
            {
                return;
            }

            // The frame filter applies only to the starting section; a spot at frame 7 with
            // section spots at 5, 7 and 9 keeps 7 and 9.
            var result = new System.Collections.Generic.HashSet<long>(position.Section.Spots.Where(spot => spot.Frame >= position.Spot.Frame).Select(spot => spot.Id));
            var sections = new System.Collections.Generic.HashSet<Section>();

            if (position.Section.Branches != null)
            {
                // Iterative search
                sections.Add(position.Section);

                // The start section is marked visited and its direct branches seed the queue.
                // Sections already in the visited set are not queued again, which ends the walk
                // when branches rejoin or loop back.
                var next = new System.Collections.Generic.Queue<Section>(position.Section.Branches);
            
                while (next.Count > 0)
                {
                    var section = next.Dequeue();
                
                    // Downstream sections contribute all their spots regardless of frame.
                    result.UnionWith(section.Spots.Select(spot => spot.Id));

                    if (section.Branches != null)
                    {
                        foreach (var branch in section.Branches)
                        {
                            if (!sections.Contains(branch))
                            {
                                sections.Add(branch);
                                next.Enqueue(branch);
                            }
                        }
                    }
                }
            }

            // Track and spot ids share one set, and the selection is replaced by this whole set at
            // once.
            result.Add(position.Track.Id);

            Model.Selection.SetRange(result.ToArray());
            
            Editor.Canvas.Invalidate();
        }
        
        /// <summary>
        /// Recomputes the active position from the model's current active spot, searching only the
        /// given tracks. The active spot is cleared if there is no active position with both track
        /// and spot, or if tracks is null.
        /// </summary>
        public void UpdateActiveSpot(bool jumpToNextFrame, params Track[] tracks)
        {
            // The whole track edit engine returns only Track objects, so we have to search the spot in all tracks
            if ((Model.ActiveSpot == null) || (Model.ActiveSpot.Track == null) ||
                (Model.ActiveSpot.Spot == null) || (tracks == null))
            {
                ClearActiveSpot();
                return;
            }

            UpdateActiveSpot(jumpToNextFrame, Model.ActiveSpot.Spot, tracks);
        }
        
        /// <summary>
        /// After a move, takes the first position on a track that is not the free spot track and
        /// the first position carrying a spot, which is the moved spot. The active spot is cleared
        /// unless that track has sections and its position has no spot.
        /// </summary>
        public void UpdateActiveSpotAfterMove(params TrackEditorPosition[] positions)
        {
            var fromPosition = positions.FirstOrDefault(pos => pos.Track is { IsFreeSpotTrack: false });
            var spot = positions.FirstOrDefault(pos => (pos.Spot != null))?.Spot;
            
            if (fromPosition == null || fromPosition.Track == null || fromPosition.Track.Sections == null || 
                (fromPosition.Track.Sections.Length == 0) || (fromPosition.Spot != null) || (spot == null))
            {
                ClearActiveSpot();
                return;
            }
            
            // If the moved spot is not found in any section of that track, only the track and
            // frame become active.
            var section = fromPosition.Track.Sections.FirstOrDefault(sec => sec.Spots.Any(spt => (spt.Id == spot.Id)));
            
            if (section == null)
            {
                fromPosition = new TrackEditorPosition
                {
                    Track = fromPosition.Track,
                    Frame = fromPosition.Frame,
                };
                
                SetActiveSpot(fromPosition, false);
                
                return;
            }

            // Swaps in the section's own instance with the same id, so the active position refers
            // to the object held by the track.
            spot = section.Spots.First(spt => (spt.Id == spot.Id));
                
            fromPosition = new TrackEditorPosition
            {
                Track = fromPosition.Track,
                Section = section,
                ClosestSection = section,
                Spot = spot,
                Frame = fromPosition.Frame,
            };

            SetActiveSpot(fromPosition, false);
        }
        
        /// <summary>
        /// After a removal, picks the nearest remaining place using the removed spot's frame. If
        /// the section is gone, only the track is used; if the section still covers that frame
        /// (ExtendedContainsFrame), it becomes the closest section. If the frame is past the
        /// section's last frame and it branches, the first branch becomes the closest, e.g. section
        /// ending at 20 and removed spot at 25. Otherwise only the track is used, and none of these
        /// results carries a spot.
        /// </summary>
        public void UpdateActiveSpotAfterRemove()
        {
            var position = Model.ActiveSpot;
            
            if (position == null || position.Track == null || position.Track.Sections == null || 
                (position.Track.Sections.Length == 0) || (position.Section == null) || (position.Spot == null))
            {
                ClearActiveSpot();
                return;
            }
            
            var section = position.Track.Sections.FirstOrDefault(sec => (sec.Id == position.Section.Id));
            
            if (section == null)
            {
                position = new TrackEditorPosition
                {
                    Track = position.Track,
                    Frame = position.Spot.Frame
                };
                
                SetActiveSpot(position, false);
                
                return;
            }
            
            if (section.ExtendedContainsFrame(position.Spot.Frame))
            {
                position = new TrackEditorPosition
                {
                    Track = position.Track,
                    ClosestSection = section,
                    Frame = position.Spot.Frame
                };
                
                SetActiveSpot(position, false);
                
                return;
            }
            
            if ((position.Spot.Frame > section.LastFrame) && (section.Branches != null) && (section.Branches.Length > 0))
            {
                position = new TrackEditorPosition
                {
                    Track = position.Track,
                    ClosestSection = section.Branches.First(),
                    Frame = position.Spot.Frame
                };
                
                SetActiveSpot(position, false);
                
                return;
            }

            position = new TrackEditorPosition
            {
                Track = position.Track,
                Frame = position.Spot.Frame
            };
            
            SetActiveSpot(position, false);
        }
        
        /// <summary>
        /// Uses the first track with a section holding a spot of the same id. The passed spot
        /// object, not the section's instance, goes into the position, and its frame becomes the
        /// active frame. Null tracks or tracks without sections are skipped, and no match clears
        /// the active spot.
        /// </summary>
        public void UpdateActiveSpot(bool jumpToNextFrame, Spot spot, params Track[] tracks)
        {
            // The whole track edit engine returns only Track objects, so we have to search the spot in all tracks
            if ((spot == null) || (tracks == null))
            {
                ClearActiveSpot();
                return;
            }

            foreach (var track in tracks)
            {
                if (track?.Sections != null)
                {
                    var section = track.Sections.FirstOrDefault(s => s.Spots.Any(spt => (spt.Id == spot.Id)));
                    
                    if (section != null)
                    {
                        var position = new TrackEditorPosition
                        {
                            Track = track,
                            Section = section,
                            ClosestSection = section,
                            Spot = spot,
                            Frame = spot.Frame
                        };

                        SetActiveSpot(position, jumpToNextFrame);
                        
                        return;
                    }
                }
            }

            ClearActiveSpot();
        }
        #endregion

        #region connect implementation
        /// <summary>
        /// Turns the clicked free spot into a new track inside one undoable edit. On success the
        /// active spot moves to the new track one frame past the spot, and the editor scrolls to
        /// the last track index.
        /// </summary>
        public void DoCreateTrackFromFreeSpot(TrackEditorPosition position)
        {
            Model.IgnoreAnnotationEvents = true;

            var changes = BeginEditCommand(position);
            var track = TrackUtil.CreateTrackFromFreeSpot(Editor.Model, position.AsSpotEntry(), changes);

            // A null track makes FinsihEditCommand undo the changes instead of executing them.
            FinsihEditCommand(track != null, "Create track", changes);

            if (track != null)
            {
                // Reload the free spot track to remove the used spot
                Model.LoadTrackObject(position.Track);

                Model.NotifyModelChanged();

                UpdateActiveSpot(true, position.Spot, track);

                Editor.ScrollToTrack(Model.TrackCount - 1);
            }

            Model.IgnoreAnnotationEvents = false;
        }
        
        /// <summary>
        /// Returns true without asking when AutoUnifyTypeOnConnect is already set. Otherwise it
        /// shows an OK/Cancel box, where Cancel returns false. On OK the checkbox state is saved,
        /// so a ticked box skips the dialog for later calls.
        /// </summary>
        private bool ShowUpdateTrackDialog()
        {
            if (Model.AutoUnifyTypeOnConnect)
            {
                return true;
            }

            var messageBox = new BrowserControls.MessageBox(null, "The tracks use different center types and need to be unified. Do you want to proceed?", "Unify Track Center Types", "Remember choice for this session", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            var result = WindowManager.showDialog(messageBox);

            if (result != DialogResult.OK)
            {
                return false;
            }

            Model.AutoUnifyTypeOnConnect = messageBox.CheckBoxChecked;

            return true;
        }

        /// <summary>
        /// Connects the spot at fromPosition to the one at toPosition, and the from track's center
        /// type and channel win. For a free spot target only that spot's center is recalculated,
        /// without asking. For a normal target the whole toTrack is converted after the user
        /// confirms. A failed recalculation returns before FinsihEditCommand, so the opened changes
        /// are neither executed nor undone here.
        /// </summary>
        public override void DoConnect(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            if (fromPosition == null || toPosition == null)
            {
                return;
            }

            var fromTrack = fromPosition.Track;
            var toTrack = toPosition.Track;
                        
            var fromCenterType = fromPosition.Track.CenterType;
            var toCenterType = toPosition.Track.CenterType;

            var fromCenterChannel = fromTrack.CenterChannel;
            var toCenterChannel = toTrack.CenterChannel;
                        
            var isFreeSpotTrack = toPosition.Track.IsFreeSpotTrack;

            var requireUpdate = false;

            if ((fromCenterType != toCenterType) || (fromCenterChannel != toCenterChannel))
            {
                // First, ask the user for the unification
                if (!isFreeSpotTrack && !ShowUpdateTrackDialog())
                {
                    return; // Cancel the user interaction
                }

                requireUpdate = true;
            }
            
            // Set only after the dialog, so a cancelled prompt never touches the flag; the finally
            // block resets it on every later exit, including the early returns.
            Model.IgnoreAnnotationEvents = true;

            try
            {
                var changes = BeginEditCommand(fromPosition, toPosition);

                if (requireUpdate)
                {
                    if (isFreeSpotTrack)
                    {
                        bool success = TrackSpotCenterCalculationJob.UpdateSpotCenters(Model.Document, Model.Image,
                            UseAnalysis, fromCenterType, fromCenterChannel,
                            [toPosition.Spot], true);

                        if (!success)
                        {
                            return; // Cancel the user interaction
                        }
                    }
                    else if (!Model.EditSupport.UpdateCenterPositions(changes, toTrack, fromCenterType, fromCenterChannel))
                    {
                        return; // Cancel the user interaction
                    }
                }

                var track = TrackUtil.Connect(Editor.Model, fromPosition.AsSpotEntry(), toPosition.AsSpotEntry(), changes);

                FinsihEditCommand(track != null, "Connect track", changes);
                        
                // Reloads both input tracks unless they are free spot tracks, whatever the connect
                // result was.
                ReloadTracks(fromPosition, toPosition);

                Model.NotifyModelChanged();

                // Update the selection in free spot track mode
                if (isFreeSpotTrack)
                {
                    // Searches the resulting track and both input tracks, so the active spot
                    // follows the former free spot into its new track.
                    UpdateActiveSpot(true, toPosition.Spot, track, fromPosition.Track, toPosition.Track);
                }
            }
            finally
            {
                Model.IgnoreAnnotationEvents = false;
            }
        }

        /// <summary>
        /// Splits between two positions; the tracks TrackUtil reports are reloaded and then
        /// searched for the current active spot.
        /// </summary>
        public override void DoSplit(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            Model.IgnoreAnnotationEvents = true;

            var changes = BeginEditCommand(fromPosition, toPosition);
            var fromEntry = fromPosition.AsSpotEntry();
            var toEntry = toPosition.AsSpotEntry();
            var result = TrackUtil.Split(Editor.Model, fromEntry, toEntry, changes, out var splittedTracks);

            FinsihEditCommand(result, "Split track", changes);
            ReloadTracks(splittedTracks);

            Model.NotifyModelChanged();

            if (splittedTracks == null)
            {
                // With no returned tracks, UpdateActiveSpot receives an empty array, finds nothing
                // and clears the active spot.
                UpdateActiveSpot(false);
            }
            else
            {
                UpdateActiveSpot(false, splittedTracks.ToArray());
            }

            Model.IgnoreAnnotationEvents = false;
        }

        /// <summary>
        /// Splits the track at one position, before or after the spot depending on before.
        /// </summary>
        public override void DoSplit(TrackEditorPosition position, bool before)
        {
            Model.IgnoreAnnotationEvents = true;

            var changes = BeginEditCommand(position);
            var entry = position.AsSpotEntry();
            var result = TrackUtil.Split(Editor.Model, entry, before, changes, out var splittedTracks);

            FinsihEditCommand(result, "Split track", changes);
            ReloadTracks(splittedTracks);

            Model.NotifyModelChanged();

            if (splittedTracks != null)
            {
                // Passing !before makes a split after the spot move the frame one past it, while a
                // split before keeps the spot's frame.
                UpdateActiveSpot(!before, position.Spot, splittedTracks.ToArray());
            }
            else
            {
                UpdateActiveSpot(false);
            }

            Model.IgnoreAnnotationEvents = false;
        }

        /// <summary>
        /// Follows the same unification flow as DoConnect, but the dialog is always shown when
        /// center types differ, since no free spot case exists here. toTrack is converted to the
        /// from track's type before TrackUtil.SplitAndConnect runs with the limit from
        /// GetMaxBranchesForSplitAndConnect.
        /// </summary>
        public override void DoSplitAndConnect(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            var fromTrack = fromPosition.Track;
            var toTrack = toPosition.Track;
                        
            var fromCenterType = fromPosition.Track.CenterType;
            var toCenterType = toPosition.Track.CenterType;

            var fromCenterChannel = fromTrack.CenterChannel;
            var toCenterChannel = toTrack.CenterChannel;
            
            var requireUpdate = false;

            if (fromCenterType != toCenterType || fromCenterChannel != toCenterChannel)
            {
                if (!ShowUpdateTrackDialog())
                {
                    return; // Cancel the user interaction
                }

                requireUpdate = true;
            }
            
            Model.IgnoreAnnotationEvents = true;

            try
            {
                var changes = BeginEditCommand(fromPosition, toPosition);

                if (requireUpdate && (!Model.EditSupport.UpdateCenterPositions(changes, toTrack, fromCenterType, fromCenterChannel)))
                {
                    return; // Cancel the user interaction
                }

                var maxMultiBranch = GetMaxBranchesForSplitAndConnect();
                var fromEntry = fromPosition.AsSpotEntry();
                var toEntry = toPosition.AsSpotEntry();
                var result = TrackUtil.SplitAndConnect(Editor.Model, fromEntry, toEntry, maxMultiBranch, changes, out var splittedTracks);

                FinsihEditCommand(result, "Split and connect track", changes);
                ReloadTracks(splittedTracks);

                Model.NotifyModelChanged();

                if (splittedTracks != null)
                {
                    UpdateActiveSpot(false, splittedTracks.ToArray());
                }
                else
                {
                    UpdateActiveSpot(false);
                }
            }
            finally
            {
                Model.IgnoreAnnotationEvents = false;
            }
        }

        /// <summary>
        /// Moves the spot at fromPosition into the track at toPosition. Unlike connect, the target
        /// track's center type and channel win. A free spot source has only that spot recalculated,
        /// without asking, while a normal source track is converted as a whole after confirmation.
        /// </summary>
        public override void DoMove(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            var isFreeSpotTrack = fromPosition.Track.IsFreeSpotTrack;
            
            var fromTrack = fromPosition.Track;
            var toTrack = toPosition.Track;
                        
            var fromCenterType = fromPosition.Track.CenterType;
            var toCenterType = toPosition.Track.CenterType;
                        
            var fromCenterChannel = fromTrack.CenterChannel;
            var toCenterChannel = toTrack.CenterChannel;

            var requireUpdate = false;

            if (fromCenterType != toCenterType || fromCenterChannel != toCenterChannel)
            {
                if (!isFreeSpotTrack && !ShowUpdateTrackDialog())
                {
                    return; // Cancel the user interaction
                }

                requireUpdate = true;
            }
            
            Model.IgnoreAnnotationEvents = true;

            try
            {
                var changes = BeginEditCommand(fromPosition, toPosition);

                if (requireUpdate)
                {
                    if (isFreeSpotTrack)
                    {
                        bool success = TrackSpotCenterCalculationJob.UpdateSpotCenters(Model.Document, Model.Image,
                            UseAnalysis, toCenterType, toCenterChannel,
                            [fromPosition.Spot], true);

                        if (!success)
                        {
                            return; // Cancel the user interaction
                        }
                    }
                    else if (!Model.EditSupport.UpdateCenterPositions(changes, fromTrack, toCenterType, toCenterChannel))
                    {
                        return; // Cancel the user interaction
                    }
                }

                // Second position means insert after this position (or at start if it is the not start itself)
                var result = TrackUtil.MoveSpot(Editor.Model, fromPosition.AsSpotEntry(), toPosition.AsClosestSpotEntry(), changes);

                FinsihEditCommand(result, "Insert in track", changes);

                ReloadTracks(fromPosition, toPosition);

                Model.NotifyModelChanged();

                // Both positions are passed; UpdateActiveSpotAfterMove picks the non-free-spot
                // track and the moved spot out of them.
                UpdateActiveSpotAfterMove(fromPosition, toPosition);
            }
            finally
            {
                Model.IgnoreAnnotationEvents = false;
            }
        }

        /// <summary>
        /// Removes the spot at position and reloads the tracks TrackUtil reports before the active
        /// position is recomputed.
        /// </summary>
        public override void DoRemove(TrackEditorPosition position)
        {
            Model.IgnoreAnnotationEvents = true;

            var changes = BeginEditCommand(position);
            var entry = position.AsSpotEntry();
            var result = TrackUtil.RemoveSpot(Editor.Model, entry, changes, out var tracks);

            FinsihEditCommand(result, "Remove from track", changes);
            ReloadTracks(tracks);

            Model.NotifyModelChanged();

            // Update active position: if section is still available, find the spot (with closest before frame), otherwise 
            // crete new TrackPosition with closest section and last frame of before section and
            // update the track editor controller
            UpdateActiveSpotAfterRemove();
            
            Model.IgnoreAnnotationEvents = false;
        }
        #endregion

        #region mouse events
        /// <summary>
        /// The three checks are independent. A spot hit selects and jumps to the spot, a header hit
        /// selects and jumps to the track, and a timeline hit only changes the frame. Each hit also
        /// moves the viewer to the clicked frame.
        /// </summary>
        protected override void handleMouseDoubleClick(object sender, MouseEventArgs e)
        {
            var position = Editor.GetEditorPosition(e.Location);

            if (position.InTrackEditor && (position.Spot != null))
            {
                Editor.Model.Selection.Set(position.Spot);
                
                JumpToObject.Run(ViewerContext, position.Spot.Id, false, "trackEditor");

                StackViewModelCommands.SetFrame(ViewerContext, position.Frame);
            }

            if (position.InTrackHeader && (position.Track != null))
            {
                Editor.Model.Selection.Set(position.Track);

                JumpToObject.Run(ViewerContext, position.Track.Id, false, "trackEditor");

                StackViewModelCommands.SetFrame(ViewerContext, position.Frame);
            }

            if (position.InTimeline)
            {
                StackViewModelCommands.SetFrame(ViewerContext, position.Frame);
            }
        }
        #endregion

        #region helper
        /// <summary>
        /// Builds the change set on a new context from the model's document, image and analysis
        /// flag. It marks each non-null position's track as modified before any edit runs, and when
        /// both positions share a track, BeginModifyTrack gets the same id twice.
        /// </summary>
        private TrackEditChanges BeginEditCommand(TrackEditorPosition position, TrackEditorPosition position2 = null)
        {
            var changes = new TrackEditChanges(new ObjectStoreCommandContext(Model.Document, Model.Image, Model.UseAnalysis));
            
            if (position is { Track: not null })
            {
                changes.BeginModifyTrack(position.Track.Id);
            }

            if (position2 is { Track: not null })
            {
                changes.BeginModifyTrack(position2.Track.Id);
            }

            return changes;
        }

        /// <summary>
        /// On success the DocumentCommand runs through the browser. The model then drops removed
        /// tracks and inserts added ones with their ancestor, skipping any added and removed within
        /// the same edit. On failure the command is undone directly and never reaches the browser.
        /// </summary>
        private void FinsihEditCommand(bool internalCommandResult, string description, TrackEditChanges changes)
        {
            var command = new DocumentCommand(changes, description);

            if (internalCommandResult)
            {
                Browser.ExecuteCommand(command);

                Model.RemoveTracks(changes.RemovedTracks);

                foreach (var added in changes.AddedTracks)
                {
                    if (!changes.RemovedTracks.Contains(added.Track.Id))
                    {
                        Model.InsertTrack(added.Track, added.Ancestor);
                    }
                }
            }
            else
            {
                command.undo();
            }
        }

        /// <summary>
        /// Free spot tracks are skipped; DoCreateTrackFromFreeSpot reloads its free spot track
        /// itself.
        /// </summary>
        private void ReloadTracks(TrackEditorPosition fromPosition, TrackEditorPosition toPosition)
        {
            if ((fromPosition != null) && (fromPosition.Track != null) && !fromPosition.Track.IsFreeSpotTrack)
            {
                Model.LoadTrackObject(fromPosition.Track);
            }

            if ((toPosition != null) && (toPosition.Track != null) && !toPosition.Track.IsFreeSpotTrack)
            {
                Model.LoadTrackObject(toPosition.Track);
            }
        }

        private void ReloadTracks(System.Collections.Generic.List<Track> tracks)
        {
            if (tracks != null)
            {
                foreach (var track in tracks)
                {
                    // The engine returns also the "Free Spot Track", so don't load an empty track
                    if (track != null && !track.IsFreeSpotTrack)
                    {
                        Model.LoadTrackObject(track);
                    }
                }
            }
        }

        /// <summary>
        /// Cast with as, so this is null when the editor model is another type, and the edit paths
        /// here use it without a check.
        /// </summary>
        private ObjectTrackEditorModel Model
        {
            get
            {
                return Editor.Model as ObjectTrackEditorModel;
            }
        }

        private bool UseAnalysis
        {
            get
            {
                return Model.UseAnalysis;
            }
        }
        #endregion
    }
}
