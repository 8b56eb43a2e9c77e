/*
 * Tags a track with the known Edited tag through an ObjectStoreUpdater and keeps the tag id the
 * updater returns in m_tagId.
 */
using calnera.objectstore;
using calnera.trackeditor;
using calnera.trackeditor.commands;

namespace calnera.objecttrackeditor.commands;

public class MarkTrackAsEditedCommand : AbstractTrackEditorCommand, IMarkTrackAsEditedCommand
{
    public static readonly string EDITED_TAG = KnownObjectTags.Edited;

    private const long INVALID_TAG_ID = -1;

    private long m_trackId;
    private long m_tagId;

    public MarkTrackAsEditedCommand(ObjectStoreCommandContext context, Track targetTrack) : base(context)
    {
        m_trackId = targetTrack.Id;
        m_tagId = INVALID_TAG_ID;
    }

    protected override bool Execute(IObjectStore store, IObjectStoreCommands commands)
    {
        // m_tagId is reset on every run, so it stays -1 when the track id is 0 and the command
        // reports failure.
        m_tagId = INVALID_TAG_ID;
        if (m_trackId == 0)
            return false;

        using (ObjectStoreUpdater updater = new ObjectStoreUpdater(store, commands))
        {
            m_tagId = updater.AddTag(m_trackId, EDITED_TAG); ;        // side effect: Tag will be created if it does not exist yet   
        }
        return true;
    }
}
