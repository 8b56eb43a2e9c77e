/*
 * Static helpers that carry out track-editor edits against an object store. They create a track
 * with its layout, bounding geometry, colour and tags, and they add, remove, move or transfer
 * sections, spots and connections in a track layout. Most edits follow one pattern: load the
 * layout through the private GetTrackLayout, which inserts an empty layout when none is stored,
 * change it in memory, call Invalidate, then pass it to UpdateTrackLayout. Spot ids of zero are
 * filtered out before the track's spot entries are inserted or removed. Most helpers catch and log
 * failures instead of throwing, so callers see only a sentinel return or nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calnera.objectstore;
using calnera.objectstore.geometry;

using Microsoft.Extensions.Logging;

namespace calnera.objecttrackeditor.commands
{
    static partial class CommandHelper
    {
        #region ILoggable members
        /// <summary>
        /// Shared by every helper; each catch block logs its message together with the exception
        /// here.
        /// </summary>
        static ILogger s_logger = LogManager.GetLogger(typeof(CommandHelper));
        public static ILogger Logger
        {
            get { return s_logger; }
        }
        #endregion

        /// <summary>
        /// Returned by CreateSection when it fails. CreateSectionCommand also uses it as its
        /// starting suggested id.
        /// </summary>
        public const int INVALID_SECTION_ID = -1;
        /// <summary>
        /// Returns the store id of the new track, or 0 if any step throws. Steps that completed
        /// before the failure are not undone by this method.
        /// </summary>
        public static long CreateTrack(IObjectStore store, IObjectStoreCommands commands, ScopeID scopeId, long trackId, TrackInfo trackInfo)
        {
            try
            {
                TrackObject track = new TrackObject()
                {
                    ScopeID = scopeId
                };
                if (trackInfo != null)
                {
                    track.Name = trackInfo.Name;
                    track.Color = trackInfo.Color;
                }

                // The object is inserted first because the layout, geometry, colour and tags below
                // are all keyed by the id the store assigns here.
                track.Id = commands.InsertObject(track);

                // The layout starts empty; only its centre settings come from trackInfo.
                track.Layout = TrackLayoutFactory.Empty();
                if (trackInfo != null)
                {
                    track.Layout.CenterType = trackInfo.CenterType;
                    track.Layout.CenterChannel = trackInfo.CenterChannel;
                }
                commands.InsertTrackLayout(track.Id, track.Layout);

                // The track gets exactly one bounding-box geometry, built from the empty layout's
                // bounds, with the track as its parent.
                ObjectBounds layoutBounds = track.Layout.GetBounds();
                track.Geometries = new List<Geometry>(new Geometry[] { new BoundingBoxGeometry(layoutBounds) { Parent = track } });
                commands.BulkInsertGeometry(track.Geometries);

                // A colour of 0 means none was given, either because trackInfo was null or because
                // its colour was zero. A colour is then derived from the new id and stored with a
                // separate call, because the object was inserted without one.
                if (track.Color == 0)
                {
                    track.Color = ObjectColor.GetColor(track.Id);
                    commands.SetColor(track.Id, track.Color);
                }

                // The Manual tag is always added. Union also removes duplicates within the given
                // tags, so tags {"x","x"} become {"x", Manual}.
                string[] trackTags = trackInfo?.Tags;
                trackTags = trackTags == null
                    ? new string[] { KnownObjectTags.Manual }
                    : trackTags.Union(new string[] { KnownObjectTags.Manual }).ToArray();

                // Tags are applied through an ObjectStoreUpdater that is disposed at the end of
                // this block.
                using (ObjectStoreUpdater updater = new ObjectStoreUpdater(store, commands))
                {
                    updater.AddTags(track.Id, trackTags);
                }

                return track.Id;
            }
            catch (Exception ex)
            {
                string message = string.Format("Creating new track failed.");
                Logger.Error(message, ex);
            }
            return 0;
        }

        /// <summary>
        /// sectionId is only a suggestion. The id returned is that of the section AddSection
        /// actually created, which starts with no spots. On any failure the method returns
        /// INVALID_SECTION_ID.
        /// </summary>
        public static int CreateSection(IObjectStore store, IObjectStoreCommands commands, long trackId, int sectionId)
        {
            try
            {
                TrackLayout trackLayout = GetTrackLayout(store, commands, trackId);
                sectionId = trackLayout.AddSection(sectionId, new TrackSpot[] { }).Id;
                UpdateTrackLayout(commands, trackLayout);

                Logger.DebugFormat("Created section {0} in track {1}", sectionId, trackId);
            }
            catch (Exception ex)
            {
                string message = string.Format("Creating new section in track {0} failed.", trackId);
                Logger.Error(message, ex);
                sectionId = INVALID_SECTION_ID;
            }

            return sectionId;
        }

        /// <summary>
        /// This changes only the layout. Unlike TransferSections, it does not call RemoveTrackSpots
        /// for the section's spots. Failures are logged.
        /// </summary>
        public static void RemoveSection(IObjectStore store, IObjectStoreCommands commands, long trackId, int sectionId)
        {
            try
            {
                TrackLayout trackLayout = GetTrackLayout(store, commands, trackId);
                trackLayout.RemoveSection(sectionId);
                UpdateTrackLayout(commands, trackLayout);

                Logger.DebugFormat("Removed section {0} from track {1}", sectionId, trackId);
            }
            catch (Exception ex)
            {
                string message = string.Format("Removing section {0} from track {1} failed.", sectionId, trackId);
                Logger.Error(message, ex);
            }
        }

        /// <summary>
        /// There is no try block here, so an exception from DeleteObject reaches the caller.
        /// </summary>
        public static void DeleteTrack(ObjectStore store, IObjectStoreCommands commands, long trackId)
        {
            commands.DeleteObject(trackId);
        }

        public static void RemoveSpots(IObjectStore store, IObjectStoreCommands commands, long trackId, int sectionId, params TrackSpot[] removedSpots)
        {
            // A null or empty array returns at once, without loading or rewriting the layout.
            if (removedSpots == null || removedSpots.Length == 0)
            {
                return;
            }

            try
            {
                // The store is updated before the layout, and ids of zero are skipped. For
                // example, spots with ids 5, 0 and 7 remove only 5 and 7 here, while the layout
                // below is given all three.
                commands.RemoveTrackSpots(trackId, removedSpots.Select(spot => spot.Id).Where(id => id != 0).ToArray());

                TrackLayout layout = GetTrackLayout(store, commands, trackId);
                // The section is found by id in the freshly loaded layout; the method then calls
                // Invalidate before passing the layout to UpdateTrackLayout.
                layout.Sections.FirstOrDefault(x => x.Id == sectionId).RemoveSpots(removedSpots);
                layout.Invalidate();
                UpdateTrackLayout(commands, layout);

                Logger.DebugFormat("Removed segments {0} from track {1}, section {2}", Format(removedSpots), trackId, sectionId);
            }
            catch (Exception ex)
            {
                string message = string.Format("Removing segments from track {0}, section {1} failed.", trackId, sectionId);
                Logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Mirrors RemoveSpots but has no early return. An empty array still loads the layout and
        /// passes it to UpdateTrackLayout, and a null array throws inside the try and is only
        /// logged.
        /// </summary>
        public static void AddSpots(IObjectStore store, IObjectStoreCommands commands, long trackId, int sectionId, params TrackSpot[] addedSpots)
        {
            try
            {
                commands.InsertTrackSpots(trackId, addedSpots.Select(spot => spot.Id).Where(id => id != 0).ToArray());

                TrackLayout layout = GetTrackLayout(store, commands, trackId);
                layout.Sections.FirstOrDefault(x => x.Id == sectionId).AddSpots(addedSpots);
                layout.Invalidate();
                UpdateTrackLayout(commands, layout);

                Logger.DebugFormat("Added segments {0} to track {1}, to the end of section {2}", Format(addedSpots), trackId, sectionId);
            }
            catch (Exception ex)
            {
                string message = string.Format("Adding segments to track {0}, to the end of section {1} failed.", trackId, sectionId);
                Logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Only the layout changes here. Because both sections belong to the same track, neither
        /// InsertTrackSpots nor RemoveTrackSpots is called.
        /// </summary>
        public static void MoveSpots(IObjectStore store, IObjectStoreCommands commands, long trackId, int sourceSectionId, int targetSectionId, params TrackSpot[] spots)
        {
            try
            {
                TrackLayout layout = GetTrackLayout(store, commands, trackId);
                layout.FindSection(sourceSectionId).RemoveSpots(spots);
                layout.FindSection(targetSectionId).AddSpots(spots);
                layout.Invalidate();
                UpdateTrackLayout(commands, layout);

                Logger.DebugFormat("Moved segments {0} in track {1} from section {2} to section {3}", Format(spots), trackId, sourceSectionId, targetSectionId);
            }
            catch (Exception ex)
            {
                string message = string.Format("Moving segments in track {0} from section {1} to section {2} failed.", trackId, sourceSectionId, targetSectionId);
                Logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Removals are applied before additions. An entry that appears in both lists therefore
        /// ends up present in the layout.
        /// </summary>
        public static void UpdateConnections(IObjectStore store, IObjectStoreCommands commands, long trackId, List<ConnectionEntry> addConnection, List<ConnectionEntry> removeConnection)
        {
            bool addSome = addConnection != null && addConnection.Count > 0;
            bool removeSome = removeConnection != null && removeConnection.Count > 0;

            // When both lists are null or empty, the method returns before GetTrackLayout runs, so
            // no empty layout is inserted.
            if (!addSome && !removeSome)
            {
                return;
            }

            try
            {
                TrackLayout layout = GetTrackLayout(store, commands, trackId);

                if (removeSome)
                {
                    layout.Connections.RemoveAll(connection => removeConnection.Any(entry => entry == connection));
                }

                if (addSome)
                {
                    // Each entry is turned into a connection with ToConnection against this same
                    // layout.
                    layout.Connections.AddRange(addConnection.Select(entry => entry.ToConnection(layout)));
                }

                layout.Invalidate();
                UpdateTrackLayout(commands, layout);

                Logger.DebugFormat("Updated connections in track {0}", trackId);
            }
            catch (Exception ex)
            {
                string message = string.Format("Updating connections in track {0} failed.", trackId);
                Logger.Error(message, ex);
            }
        }

        /// <summary>
        /// sourceSections and targetSectionsIds are parallel arrays. Each slot of targetSectionsIds
        /// holds a suggested id and is overwritten in place with the id actually created, which is
        /// how the caller learns the new ids. Source sections that are not found are skipped, and
        /// their target slot is left as it was.
        /// </summary>
        public static void TransferSections(IObjectStore store, IObjectStoreCommands commands, long sourceTrackId, long targetTrackId, int[] sourceSections, int[] targetSectionsIds)
        {
            try
            {
                TrackLayout sourceLayout = GetTrackLayout(store, commands, sourceTrackId);
                TrackLayout targetLayout = GetTrackLayout(store, commands, targetTrackId);
                for (int i = 0; i < sourceSections.Length; ++i)
                {
                    int section = sourceSections[i];

                    TrackSection source = sourceLayout.FindSection(section);
                    if (source != null)
                    {
                        // The spots are captured before the section is removed, so they can be
                        // handed to the target layout.
                        TrackSpot[] spots = source.Spots;

                        sourceLayout.RemoveSection(section);
                        commands.RemoveTrackSpots(sourceTrackId, spots.Select(spot => spot.Id).Where(id => id != 0).ToArray());

                        int suggestedSectionId = targetSectionsIds[i];
                        TrackSection target = targetLayout.AddSection(suggestedSectionId, spots);
                        targetSectionsIds[i] = target.Id;

                        // The spots inserted are those of the created target section, not the
                        // captured array.
                        commands.InsertTrackSpots(targetTrackId, target.Spots.Select(spot => spot.Id).Where(id => id != 0).ToArray());
                    }
                }

                // Both layouts are invalidated and passed to UpdateTrackLayout only once, after
                // every section has been moved.
                sourceLayout.Invalidate();
                targetLayout.Invalidate();

                UpdateTrackLayout(commands, sourceLayout);
                UpdateTrackLayout(commands, targetLayout);

                Logger.DebugFormat("Transfered sections and spots from in track {0} to track {1}", sourceTrackId, targetTrackId);
            }
            catch (Exception ex)
            {
                string message = string.Format("Transfering sections and spots from in track {0} to track {1}", sourceTrackId, targetTrackId);
                Logger.Error(message, ex);
            }
        }

        /// <summary>
        /// Builds the entry with first set to the "from" section and second set to the "to"
        /// section. The entry is compared later by UpdateConnections when removing connections.
        /// </summary>
        public static void AddConnectionToList(List<ConnectionEntry> list, int fromSectionId, int toSectionId)
        {
            list.Add(new ConnectionEntry { first = fromSectionId, second = toSectionId});
        }

        /// <summary>
        /// Converts track-editor section ids to the int ids that layouts and commands use.
        /// </summary>
        public static int[] GetIds(calnera.trackeditor.Section[] items)
        {
            return items.Select(x => (int)x.Id).ToArray();
        }
        public static int[] GetIds(IList<calnera.trackeditor.Section> items)
        {
            return items.Select(x => (int)x.Id).ToArray();
        }

        /// <summary>
        /// Each spot is converted with ToTrackSpot, and the order is kept.
        /// </summary>
        public static TrackSpot[] GetTrackSpots(calnera.trackeditor.Spot[] items)
        {
            return items.Select(x => x.ToTrackSpot()).ToArray();
        }

        /// <summary>
        /// Wraps a spot array for debug logging, so its text is produced in ToString when the
        /// message is formatted. A null array yields null and an empty one yields "[]".
        /// </summary>
        class FormatedArray
        {
            TrackSpot[] m_items;
            public FormatedArray(TrackSpot[] items)
            {
                m_items = items;
            }
            public override string ToString()
            {
                if (m_items == null)
                {
                    return null;
                }

                StringBuilder sb = new StringBuilder();
                sb.Append("[");
                if (0 < m_items.Length)
                {
                    sb.Append(m_items[0]);
                }
                for (int i = 1; i < m_items.Length; ++i)
                {
                    sb.Append(";");
                    sb.Append(m_items[i].Id);
                }
                sb.Append("]");
                return sb.ToString();
            }
        }
        static FormatedArray Format(TrackSpot[] items)
        {
            return new FormatedArray(items);
        }

        /// <summary>
        /// Loads a track's layout. When none exists, it inserts and returns an empty layout whose
        /// Id is the track id, so edits on a track without a layout still proceed.
        /// </summary>
        private static TrackLayout GetTrackLayout(IObjectStore store, IObjectStoreCommands commands, long trackId)
        {
            TrackLayout layout = commands.GetTrackLayout(trackId);
            if (layout == null)
            {
                layout = TrackLayoutFactory.Empty();
                layout.Id = trackId;
                commands.InsertTrackLayout(trackId, layout);
            }
            return layout;
        }
    }
}
