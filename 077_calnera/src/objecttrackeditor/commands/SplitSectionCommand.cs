/*
 * Splits a section of a track in two. A new tail section is created, the tail spots move into it,
 * and the original section's outgoing connections are handed over to the tail. When connect is
 * set, the original section then branches to the new tail. The new id is known only after Execute
 * and is exposed through TailSection.
 */
using calnera.objectstore;
using calnera.trackeditor;
using calnera.trackeditor.commands;
using System.Collections.Generic;
using System.Diagnostics;

namespace calnera.objecttrackeditor.commands;

[DebuggerDisplay("Split(T={m_trackId},S1={m_sectionId},S2={m_tailSectionId})")]
public class SplitSectionCommand : AbstractTrackEditorCommand, ISplitSectionCommand
{
    private long m_trackId;
    private int m_sectionId;
    private int m_tailSectionId;
    private int[] m_branches;

    private TrackSpot[] m_frontSpots;
    private TrackSpot[] m_tailSpots;
    private bool m_connect;

    public SplitSectionCommand(ObjectStoreCommandContext context, Track track, Section section, Spot[] frontSpots, Spot[] tailSpots, bool connect) : base(context)
    {
        m_trackId = track.Id;
        m_sectionId = (int)section.Id;
        m_tailSectionId = -1;       // no section id given: let the server create one
        m_branches = CommandHelper.GetIds(section.Branches);
        m_frontSpots = CommandHelper.GetTrackSpots(frontSpots);
        m_tailSpots = CommandHelper.GetTrackSpots(tailSpots);
        m_connect = connect;
    }

    protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
    {
        // this command will create the section and write back the section id
        m_tailSectionId = CommandHelper.CreateSection(store, commands, m_trackId, m_tailSectionId);
        CommandHelper.MoveSpots(store, commands, m_trackId, m_sectionId, m_tailSectionId, m_tailSpots);
        // update connections
        List<ConnectionEntry> insert = new List<ConnectionEntry>();
        List<ConnectionEntry> remove = new List<ConnectionEntry>();

        // Example: section 3 branching to {5}, new tail 8 and connect set remove (3,5) and insert
        // (8,5) and (3,8).
        foreach (int branchId in m_branches)
        {
            CommandHelper.AddConnectionToList(remove, m_sectionId, branchId);
            CommandHelper.AddConnectionToList(insert, m_tailSectionId, branchId);
        }

        if (m_connect)
        {
            CommandHelper.AddConnectionToList(insert, m_sectionId, m_tailSectionId);
        }

        CommandHelper.UpdateConnections(store, commands, m_trackId, insert, remove);
        return true;
    }


    /// <summary>
    /// Before Execute this reports id -1.
    /// </summary>
    public Section TailSection => new Section(m_tailSectionId);
}
