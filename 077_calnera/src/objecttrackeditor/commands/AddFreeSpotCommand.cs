/*
 * Places one free spot into a chosen section of a chosen track. The constructor stores the track
 * id, the section id cast to int and the TrackSpot from ToTrackSpot, and Execute works only from
 * those stored values.
 */
using calnera.objectstore;
using calnera.trackeditor;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace calnera.objecttrackeditor.commands
{
    [DebuggerDisplay("AddSpot(T={m_trackId},Spot={m_spotId})")]
    public class AddFreeSpotCommand : AbstractTrackEditorCommand
    {
        private TrackSpot m_spot;
        private int m_sectionId;
        private long m_trackId;

        public AddFreeSpotCommand(ObjectStoreCommandContext context, Track targetTrack, Section targetSection, Spot freeSpot)
            : base(context)
        {
            m_trackId = targetTrack.Id;
            m_sectionId = (int)targetSection.Id;
            m_spot = freeSpot.ToTrackSpot();
        }

        protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
        {
            // The helper's outcome is not checked, so this returns true unless it throws; the base
            // class catches that and reports false.
            CommandHelper.AddSpots(store, commands, m_trackId, m_sectionId, [m_spot]);

            return true;
        }
    }
}
