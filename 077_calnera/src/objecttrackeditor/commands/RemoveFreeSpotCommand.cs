/*
 * Removes one spot from a section of a track and, when removeSection is set, removes that section
 * afterwards. The spot is converted to its stored form when the command is built.
 */
using calnera.objectstore;
using calnera.trackeditor;
using System.Diagnostics;

namespace calnera.objecttrackeditor.commands;

[DebuggerDisplay("RemoveSpot(T={m_trackId},Spot={m_spotId})")]
public class RemoveFreeSpotCommand : AbstractTrackEditorCommand
{
    private long m_trackId;
    private TrackSpot m_spot;
    private int m_sectionId;
    private bool m_removeSection;

    public RemoveFreeSpotCommand(ObjectStoreCommandContext context, Track track, Section section, Spot spot, bool removeSection) : base(context)
    {
        m_context = context;
        m_trackId = track.Id;
        m_sectionId = (int)section.Id;
        m_spot = spot.ToTrackSpot();
        m_removeSection = removeSection;
    }

    protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
    {
        CommandHelper.RemoveSpots(store, commands, m_trackId, m_sectionId, new[] { m_spot });
        if (m_removeSection)
            CommandHelper.RemoveSection(store, commands, m_trackId, m_sectionId);
        return true;
    }
}
