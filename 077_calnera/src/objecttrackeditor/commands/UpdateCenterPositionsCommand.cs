/*
 * Recomputes the center of every spot in a track for a chosen center type and channel, then writes
 * the result back into the stored track layout. TrackSpotCenterCalculationJob computes the centers
 * on the context's document and image. The layout's sections are then refilled from the in-memory
 * track's spots and saved with the new center settings, and only after that is the in-memory track
 * updated.
 */
using calnera.objectstore;
using calnera.objecttrackeditor.util;
using calnera.trackeditor;
using System.Diagnostics;
using System.Linq;

namespace calnera.objecttrackeditor.commands;

[DebuggerDisplay("UpdateCenterPositionsCommand(T={m_track.Id})")]
public class UpdateCenterPositionsCommand : AbstractTrackEditorCommand
{
    private Track m_track;
    private TrackCenterType m_centerType;
    private int m_centerChannel;

    public UpdateCenterPositionsCommand(ObjectStoreCommandContext context, Track track, TrackCenterType centerType, int centerChannel) : base(context)
    {
        m_track = track;
        m_centerType = centerType;
        m_centerChannel = centerChannel;
    }

    protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
    {
        // A track without sections counts as success and leaves both the store and the track
        // untouched.
        if (m_track.Sections == null || m_track.Sections.Length == 0)
            return true;

        bool success = TrackSpotCenterCalculationJob.UpdateSpotCenters(m_context.Document, m_context.GetImage(), m_context.UseAnalysis, m_centerType, m_centerChannel, m_track.Sections.SelectMany(section => section.Spots), true);
        // After a failed calculation nothing is written to the layout or the track.
        if (!success)
            return false;

        TrackLayout layout = commands.GetTrackLayout(m_track.Id);
        foreach (TrackSection trackSection in layout.Sections)
        {
            Section newSection = m_track.FindSection(trackSection.Id);
            trackSection.SetSpots(newSection.Spots.Select(spot => spot.ToTrackSpot()).ToArray(), true);
        }
        layout.CenterType = m_centerType;
        layout.CenterChannel = m_centerChannel;
        // update the sizes of the tracks and ancestors
        CommandHelper.UpdateTrackLayout(commands, layout);

        m_track.CenterType = m_centerType;
        m_track.CenterChannel = m_centerChannel;
        return true;
    }
}
