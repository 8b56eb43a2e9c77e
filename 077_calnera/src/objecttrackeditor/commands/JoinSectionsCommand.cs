/*
 * Merges a tail section into a front section of the same track. The constructor captures the
 * tail's spots and branch ids and whether the front already branches to the tail. Execute moves
 * the spots to the front, reroutes the tail's outgoing connections to start at the front and drops
 * any direct front-to-tail link. It then removes the now empty tail section.
 */
using calnera.objectstore;
using calnera.trackeditor;
using calnera.trackeditor.commands;
using System.Collections.Generic;
using System.Diagnostics;

namespace calnera.objecttrackeditor.commands;

[DebuggerDisplay("Join(T={m_trackId},S1={m_fronSectionId},S2={m_tailSectionId})")]
public class JoinSectionsCommand : AbstractTrackEditorCommand
{
    private long m_trackId;
    private int m_fronSectionId;
    private int m_tailSectionId;
    private TrackSpot[] m_tailSectionSpots;
    private int[] m_tailSectionBranches;
    private bool m_connected;

    public JoinSectionsCommand(ObjectStoreCommandContext context, Track track, Section frontSection, Section tailSection) : base(context)
    {
        m_trackId = track.Id;
        m_fronSectionId = (int)frontSection.Id;
        m_tailSectionId = (int)tailSection.Id;

        m_tailSectionSpots = CommandHelper.GetTrackSpots(tailSection.Spots);
        m_tailSectionBranches = CommandHelper.GetIds(tailSection.Branches);
        m_connected = System.Array.IndexOf(frontSection.Branches, tailSection) >= 0;
    }

    protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
    {

        CommandHelper.MoveSpots(store, commands, m_trackId, m_tailSectionId, m_fronSectionId, m_tailSectionSpots);
        // update connections
        List<ConnectionEntry> insert = new List<ConnectionEntry>();
        List<ConnectionEntry> remove = new List<ConnectionEntry>();

        foreach (int branchId in m_tailSectionBranches)
        {
            CommandHelper.AddConnectionToList(remove, m_tailSectionId, branchId);
            CommandHelper.AddConnectionToList(insert, m_fronSectionId, branchId);
        }

        // Example: front 1 and tail 2 with branches {3,4}, connected, remove (2,3), (2,4) and
        // (1,2) and insert (1,3) and (1,4).
        if (m_connected)
        {
            CommandHelper.AddConnectionToList(remove, m_fronSectionId, m_tailSectionId);
        }

        CommandHelper.UpdateConnections(store, commands, m_trackId, insert, remove);
        // Connections are rewritten before the tail section is removed.
        CommandHelper.RemoveSection(store, commands, m_trackId, m_tailSectionId);
        return true;
    }
}
