/*
 * Wraps one interactive track edit as a batch of object-store changes. A constructor builds a
 * command context, a TrackEditChanges that records affected ids, and a TrackEditSite. The
 * Create... methods execute spot commands against that context at once and record each new spot's
 * id, while CreateNewTrack and AppendTrack link spots through TrackUtil.Connect, using the site's
 * FreeSpotTrack as a scratch track. CommitOperation hands all recorded changes to the browser as
 * one DocumentCommand, and Cancel undoes them instead; both drop the changes, so an instance
 * serves a single edit.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
// using calnera.objectstore.geometry.features; (a namespace nowhere in this code base; nothing of it is used)
using calnera.objectstoreui;
// using calnera.objectstoreui.commands; (a namespace nowhere in this code base; nothing of it is used)
// using calnera.visionui.commands; (a namespace nowhere in this code base; nothing of it is used)
// using calnera.optionsui.commands; (a namespace nowhere in this code base; nothing of it is used)
using calnera.trackeditor;
using calnera.objecttrackeditor.commands;
using ObjectInfo = calnera.objecttrackeditor.commands.ObjectInfo;
using calnera.objecttrackeditor.trackeditormodel;

namespace calnera.objecttrackeditor.tools
{
    public class TrackEditOperation
    {
        /// <summary>
        /// Shared by every instance and pre-incremented before use, so the first spot created in
        /// the process gets #1 in its name and numbering never restarts per operation.
        /// </summary>
        private static int m_newSpotCount = 0;
        /// <summary>
        /// Counts tracks made through CreateNewTrack in this process; it is only incremented when
        /// Connect returns a track, and its value seeds the track count of each new TrackEditSite.
        /// </summary>
        private static int m_newTrackCount = 0;

        private TrackEditSite m_site;
        /// <summary>
        /// Null when a constructor got a null view model, document or image, and again after
        /// CommitOperation or Cancel; the create methods and CanCommit test it and return null or
        /// false.
        /// </summary>
        private TrackEditChanges m_changes;

        public TrackEditOperation(StackViewModel viewModel, string[] filterTags)
        {
            if (viewModel != null)
            {
                var document = viewModel.getDocument();
                var image = viewModel.getScope();

                if (document != null && image != null)
                {
                    var context = new ObjectStoreCommandContext(document, image, viewModel.ObjectSettings.UseAnalysis);
                    m_changes = new TrackEditChanges(context);
                    // The site receives the counter's current value, so later increments do not
                    // reach sites already created.
                    m_site = new TrackEditSite(document, image, context.UseAnalysis, filterTags, m_newTrackCount);
                }
            }
        }

        public TrackEditOperation(Document document, IImage5D image, Boolean useAnalysis, string[] filterTags)
        {
            if(document != null && image != null) {
                var context = new ObjectStoreCommandContext(document, image, useAnalysis);
                m_changes = new TrackEditChanges(context);
                m_site = new TrackEditSite(document, image, context.UseAnalysis, filterTags, m_newTrackCount);
            }
        }

        /// <summary>
        /// Create a sphere with center and radius (<see cref="AbstractSphereGeometry"/>), add it to the
        /// command context and create a new <see cref="T:calnera.trackeditor.Spot"/>.
        /// </summary>
        /// <param name="center">Sphere center point.</param>
        /// <param name="radius">Sphere radius.</param>
        public Spot CreateSphereAsNewSpot(int frame, Point3D center, int radius)
        {
            if (m_changes == null)
            {
                return null;
            }

            var info = new ObjectInfo
            {
                Name = string.Format("Manual Spot #{0}", ++m_newSpotCount),
                Tags = m_site.FilterTags
            };

            // Unlike the other create methods, this one catches any exception from building or
            // executing the command, shows a message box, logs the error and returns null.
            try
            {
                var command = new CreateSphereSpotCommand(m_changes.Context, info, center, frame, radius);

                if (!command.Execute())
                {
                    return null;
                }

                var newSpot = command.CreatedSpot;

                // Recording the id adds the new spot to the changes that CommitOperation and
                // Cancel act on.
                m_changes.SpotAdded(newSpot.Id);
                return newSpot;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Track spot could not be created. Please make sure that pixel sizes do not diverge too much from each other.");
                CommandHelper.Logger.LogError(ex, "command failed.");
            }

            return null;
        }

        /// <summary>
        /// Create an arbitrary geometry and add it to the command context and create a new <see cref="T:calnera.trackeditor.Spot"/>.
        /// </summary>
        public Spot CreateNewSpotWithGeometry(int frame, List<Geometry> geometries, string? tag = null)
        {
            if (m_changes == null)
            {
                return null;
            }

            string[] tags = ExpandTags(m_site.FilterTags, tag);
            var info = new ObjectInfo
            {
                Name = $"Spot #{++m_newSpotCount}",
                Tags = tags
            };

            var command = new CreateSpotWithGeometry(m_changes.Context, info, geometries) { Frame = frame };

            if (!command.Execute())
            {
                return null;
            }

            Spot newSpot = command.CreatedSpot;

            m_changes.SpotAdded(newSpot.Id);
            return newSpot;
        }

        /// <summary>
        /// Create a marker and add it to the command context and create a new <see cref="T:calnera.trackeditor.Spot"/>.
        /// </summary>
        public Spot CreateMarkerAsNewSpot(int frame, Point3D center, string? tag = null)
        {
            if (m_changes == null)
            {
                return null;
            }

            string[] tags = ExpandTags(m_site.FilterTags, tag);
            var info = new ObjectInfo
            {
                Name = $"Marker Spot #{++m_newSpotCount}",
                Tags = tags
            };

            var command = new CreateMarkerSpotCommand(m_changes.Context, info, center) { Frame = frame };

            if (!command.Execute())
            {
                return null;
            }

            Spot newSpot = command.CreatedSpot;

            m_changes.SpotAdded(newSpot.Id);
            return newSpot;
        }

        /// <summary>
        /// Works like CreateMarkerAsNewSpot but also passes a floating-point location next to the
        /// integer center; names share the "Marker Spot" prefix and the static spot counter.
        /// </summary>
        public Spot CreatePreciseMarkerAsNewSpot(int frame, Point3D center, Point3DF location, string? tag = null)
        {
            if (m_changes == null)
            {
                return null;
            }

            string[] tags = ExpandTags(m_site.FilterTags, tag);
            var info = new ObjectInfo
            {
                Name = $"Marker Spot #{++m_newSpotCount}",
                Tags = tags
            };

            var command = new CreatePreciseMarkerSpotCommand(m_changes.Context, info, center, location) { Frame = frame };

            if (!command.Execute())
            {
                return null;
            }

            Spot newSpot = command.CreatedSpot;

            m_changes.SpotAdded(newSpot.Id);
            return newSpot;
        }

        /// <summary>
        /// Makes a track from two spots by turning the site's FreeSpotTrack into a two-section
        /// candidate and connecting its sections through TrackUtil.Connect, which returns the
        /// resulting track or null.
        /// </summary>
        public Track CreateNewTrack(Spot spotA, Spot spotB)
        {
            Track freeSpotTrack = m_site.FreeSpotTrack;
            freeSpotTrack.CenterType = TrackCenterType.CenterOfGeometry;
            freeSpotTrack.CenterChannel = 0;

            // newTrack is the same object as freeSpotTrack, so the settings above and the sections
            // below all modify the site's shared FreeSpotTrack, and a later call overwrites them.
            Track newTrack = freeSpotTrack;
            // Sections are numbered 1 and 2 with one spot each; the entries below refer to them by
            // index 0 and 1.
            newTrack.Sections = [
                                    new Section(1) { Spots = [spotA] },
                                    new Section(2) { Spots = [spotB] },
                                ];
            var entryA = new SpotEntry
            {
                Track = freeSpotTrack,
                Section = freeSpotTrack.Sections[0],
                Spot = spotA
            };
            var entryB = new SpotEntry
            {
                Track = freeSpotTrack,
                Section = freeSpotTrack.Sections[1],
                Spot = spotB
            };
            Track track = TrackUtil.Connect(m_site, entryA, entryB, m_changes);
            if (track != null)
            {
                ++m_newTrackCount;
            }

            return track;
        }

        /// <summary>
        /// Connects a free spot to an existing track at the section containing sourceSpot;
        /// FirstOrDefault yields a null section when no section holds that spot. The result of
        /// Connect is not passed back.
        /// </summary>
        public void AppendTrack(Track track, Spot sourceSpot, Spot freeSpot)
        {
            var trackSpotEntry = new SpotEntry
            {
                Track = track,
                Section = track.Sections.FirstOrDefault(sec => sec.Spots.Contains(sourceSpot)),
                Spot = sourceSpot
            };

            // Resets the shared FreeSpotTrack to one section holding the free spot, replacing
            // whatever CreateNewTrack or an earlier append left there.
            m_site.FreeSpotTrack.Sections = [new Section(1) { Spots = [freeSpot] }];
            var freeSpotEntry = new SpotEntry
            {
                Track = m_site.FreeSpotTrack,
                Section = m_site.FreeSpotTrack.Sections[0],
                Spot = freeSpot
            };

            TrackUtil.Connect(m_site, trackSpotEntry, freeSpotEntry, m_changes);
        }

        public void UpdateCenterPositions(Track track, TrackCenterType centerType, int centerChannel)
        {
            TrackUtil.UpdateCenterPositions(m_site, track, centerType, centerChannel, m_changes);
        }

        /// <summary>
        /// True only while m_changes exists and reports HasChanges; false after a commit or cancel,
        /// since both clear m_changes.
        /// </summary>
        public bool CanCommit()
        {
            if(m_changes == null)
                return false;
            if (!m_changes.HasChanges)
                return false;

            return true;
        }

        public bool CommitOperation(string description)
        {
            if (!CanCommit())
                return false;

            // m_changes is cleared afterwards even when the command reports failure, so the same
            // changes cannot be committed twice.
            var execute = Browser.ExecuteCommand(new DocumentCommand(m_changes, description));

            m_changes = null;
            return execute;
        }

        /// <summary>
        /// Reverts the edit by building a DocumentCommand around the recorded changes and calling
        /// undo on it directly, without passing it to the browser; it then drops the changes and
        /// always returns true.
        /// </summary>
        public bool Cancel()
        {
            new DocumentCommand(m_changes, string.Empty).undo();
            m_changes = null;
            return true;
        }

        /// <summary>
        /// Returns the given array itself when the tag is null or already present, otherwise a copy
        /// with the tag appended: with tags {"a","b"}, tag "c" gives {"a","b","c"} and tag "a"
        /// gives the original array.
        /// </summary>
        private static string[] ExpandTags(string[] tags, string? tag)
        {
            // If tag is already included or tag is null, don't modify tags
            if (tag == null || tags.Contains(tag))
            {
                return tags;
            }

            // Allocate a new array, with one entry more...
            int tagsLength = tags.Length;
            string[] newTags = new string[tagsLength + 1];
            // ...copy the given tags...
            System.Array.Copy(tags, newTags, tagsLength);
            // ...and append the new tag.
            newTags[tagsLength] = tag;
            return newTags;
        }
    }
}
