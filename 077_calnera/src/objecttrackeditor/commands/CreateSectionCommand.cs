/*
 * Creates one section in a track, either empty or holding a single free spot. Execute first asks
 * CommandHelper.CreateSection for the section, using the id stored in m_sectionId as the
 * suggestion. It then adds the stored spots to the returned id. Section exposes the resulting id
 * after Execute.
 */
using calnera.objectstore;

using Microsoft.Extensions.Logging;

namespace calnera.objecttrackeditor.commands
{
    [System.Diagnostics.DebuggerDisplay("CreateSection(T={m_trackId},S={m_sectionId})")]
    public class CreateSectionCommand : AbstractTrackEditorCommand, calnera.trackeditor.commands.ICreateSectionCommand
    {
        int m_sectionId;
        TrackSpot[] m_spots;
        long m_trackId;

        public CreateSectionCommand(ObjectStoreCommandContext context, calnera.trackeditor.Track targetTrack)
            : base(context)
        {
            // Starts at INVALID_SECTION_ID, which is passed to CreateSection as the suggested id.
            m_sectionId = CommandHelper.INVALID_SECTION_ID;
            m_trackId = targetTrack.Id;
            m_spots = new TrackSpot[] { };
        }
        public CreateSectionCommand(ObjectStoreCommandContext context, calnera.trackeditor.Track targetTrack, calnera.trackeditor.Spot freeSpot)
            : base(context)
        {
            m_sectionId = CommandHelper.INVALID_SECTION_ID;
            m_trackId = targetTrack.Id;
            m_spots = new TrackSpot[] { freeSpot.ToTrackSpot() };
        }

        /// <summary>
        /// Success is judged only by the section id. AddSpots logs its own failures and does not
        /// affect the result.
        /// </summary>
        protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
        {
            m_sectionId = CommandHelper.CreateSection(store, commands, m_trackId, m_sectionId);
            CommandHelper.AddSpots(store, commands, m_trackId, m_sectionId, m_spots);
            if (m_sectionId == CommandHelper.INVALID_SECTION_ID)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps m_sectionId as it stands, so before Execute or after a failure it holds -1.
        /// </summary>
        public virtual calnera.trackeditor.Section Section
        {
            get { return new calnera.trackeditor.Section((long)m_sectionId); }
        }
    }
}
