/*
 * Supplies the TrackEditSupport factory methods by creating object-store commands, each bound to a
 * fresh ObjectStoreCommandContext built from the site's document, image and analysis flag. Most
 * overrides only pass their arguments through. CreateNewTrack also chooses the new track's name,
 * ancestor, center settings and tags, using a counter that InitTrackCount seeds.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore;
using calnera.objecttrackeditor.commands;
using calnera.trackeditor;
using calnera.trackeditor.commands;

namespace calnera.objecttrackeditor.trackeditormodel
{
    public class ObjectTrackEditSupport : TrackEditSupport
    {
        private readonly ITrackEditSite m_site;
        /// <summary>
        /// Incremented before each name is built, so after InitTrackCount(5) the next track is "New
        /// Track #6".
        /// </summary>
        private int m_trackCount;

        public ObjectTrackEditSupport(ITrackEditSite site) : base()
        {
            m_site = site;
            m_trackCount = 0;
        }

        public void InitTrackCount(int trackCount)
        {
            m_trackCount = trackCount;
        }

        protected override IMarkTrackAsEditedCommand MarkTrackAsEdited(Track track)
        {
            return new MarkTrackAsEditedCommand(GetContext(), track);
        }

        protected override ITrackEditorCommand AddFreeSpot(Spot freeSpot, Track targetTrack, Section targetSection)
        {
            return new AddFreeSpotCommand(GetContext(), targetTrack, targetSection, freeSpot);
        }

        protected override ICreateSectionCommand AddFreeSpotAsSection(Spot freeSpot, Track targetTrack)
        {
            return new CreateSectionCommand(GetContext(), targetTrack, freeSpot);
        }

        protected override ITrackEditorCommand RemoveFreeSpot(Track track, Section section, Spot spot, bool removeSection)
        {
            return new RemoveFreeSpotCommand(GetContext(), track, section, spot, removeSection);
        }

        protected override ICreateSectionCommand CreateSection(Track track)
        {
            return new CreateSectionCommand(GetContext(), track);
        }

        /// <summary>
        /// Center type and channel come from the ancestor, or default to CenterOfGeometry on
        /// channel 0. With no ancestor, or the free-spot track, the name is "New Track #n".
        /// Otherwise the name is the ancestor's text plus ".n", for example "Cell.7", and the
        /// ancestor id and tags are copied.
        /// </summary>
        protected override ICreateTrackCommand CreateNewTrack(Track ancestor)
        {
            TrackCenterType centerType = TrackCenterType.CenterOfGeometry;
            int centerChannel = 0;
            if (ancestor != null)
            {
                centerType = ancestor.CenterType;
                centerChannel = ancestor.CenterChannel;
            }
            TrackInfo trackInfo = new TrackInfo(centerType, centerChannel);
            if (ancestor == null || ReferenceEquals(ancestor, m_site.FreeSpotTrack))
            {
                trackInfo.Name = string.Format("New Track #{0}", ++m_trackCount);
            }
            else
            {
                trackInfo.Name = ancestor.Text + string.Format(".{0}", ++m_trackCount);
                trackInfo.Ancestor = ancestor.Id;
                // Copy tags from ancestor
                using (var commands = GetContext().GetFactory().CreateCommands())
                {
                    var tags = commands.GetTags(ancestor.Id);
                    if (tags != null)
                    {
                        trackInfo.Tags =
                            (from tag in tags
                                select tag.Name).ToArray();
                    }
                }
            }
            if (m_site.FilterTags != null)
            {
                // With no tags yet, the site's filter tag array is assigned as is; otherwise Union
                // merges the two and drops duplicates.
                trackInfo.Tags = trackInfo.Tags == null ? m_site.FilterTags : trackInfo.Tags.Union(m_site.FilterTags).ToArray();
            }
            return new CreateTrackCommand(GetContext(), trackInfo);
        }

        protected override ITrackEditorCommand RemoveTrack(Track track)
        {
            return new RemoveTrackCommand(GetContext(), track);
        }

        protected override ITrackEditorCommand JoinSections(Track track, Section frontSection, Section tailSection)
        {
            return new JoinSectionsCommand(GetContext(), track, frontSection, tailSection);
        }

        protected override ITrackEditorCommand ConnectSections(Track fromTrack, Section fromSection, Section toSection)
        {
            // The same command type both connects and disconnects; true here connects, and
            // Disconnect passes false.
            return new ConnectCommand(GetContext(), fromTrack, fromSection, toSection, true);
        }

        protected override ISplitSectionCommand SplitSection(Track track, Section section, Spot[] frontSpots, Spot[] tailSpots, bool connect)
        {
            return new SplitSectionCommand(GetContext(), track, section, frontSpots, tailSpots, connect);
        }

        protected override ITrackEditorCommand Disconnect(Track track, Section frontSection, Section tailSection)
        {
            return new ConnectCommand(GetContext(), track, frontSection, tailSection, false);
        }

        protected override IMoveSectionsCommand MoveSections(Track currentTrack, IList<Section> sectionsToMove, Track newTrack)
        {
            return new MoveSectionsCommand(GetContext(), currentTrack, sectionsToMove, newTrack);
        }

        /// <summary>
        /// Builds a new context on each call, so every command sees the site's current document,
        /// image and analysis flag.
        /// </summary>
        private ObjectStoreCommandContext GetContext()
        {
            return new ObjectStoreCommandContext(m_site.Document, m_site.Image, m_site.UseAnalysis);
        }

        protected override ITrackEditorCommand UpdateCenterPositions(Track track, TrackCenterType centerType, int centerChannel)
        {
            return new UpdateCenterPositionsCommand(GetContext(), track, centerType, centerChannel);
        }
    }
}
