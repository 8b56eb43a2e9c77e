/*
 * Removes a track by setting its deleted flag in the store, the same flag DocumentCommand clears
 * and sets again on undo and redo.
 */
using calnera.objectstore;
using calnera.trackeditor;
using System.Diagnostics;

namespace calnera.objecttrackeditor.commands;

[DebuggerDisplay("RemoveTrack(T={m_trackId})")]
public class RemoveTrackCommand : AbstractTrackEditorCommand
{
    private long m_trackId;

    public RemoveTrackCommand(ObjectStoreCommandContext context, Track track) : base(context)
    {
        m_trackId = track.Id;
    }

    protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
    {
        commands.SetDeletedObjects(true, new[] { m_trackId });
        return true;
    }
}
