/*
 * Undoable command that turns a finished set of track edits, collected in TrackEditChanges, into
 * one undo step. The constructor copies the added and removed track and spot ids and the pre-edit
 * snapshots of modified tracks. execute applies no edits of its own; it only recomputes bounds of
 * the modified tracks and their ancestors and raises change events. undo restores the snapshots,
 * flips deletion flags and captures the edited state on its first call; redo reapplies that
 * captured state. Each step opens its own command session on the document or analysis store chosen
 * by the context.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore;
using calnera.objectstore.commands;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objecttrackeditor.commands;

public class DocumentCommand : UndoableCommand
{
    private long[] m_addedObjects;
    private long[] m_removedObjects;
    private IDictionary<long, TrackUndoInfo> m_originalTracks;
    private IDictionary<long, TrackUndoInfo> m_modifiedTracks;
    private string m_description;
    private bool m_useAnalysis;

    public DocumentCommand(TrackEditChanges changes, string description) : base(changes.Context.Document)
    {
        m_description = description;
        // Added objects are the ids of added tracks followed by added spots; removed objects are
        // built the same way from removed tracks and spots.
        m_addedObjects = changes.AddedTracks.Select(t => t.Track.Id).Concat(changes.AddedSpots).ToArray();
        m_removedObjects = changes.RemovedTracks.Concat(changes.RemovedSpots).ToArray();
        m_originalTracks = changes.OriginalTracks;
        // if a added track is also in the removedtracks they both cancel out
        List<long> list = changes.AddedTracks.Select(t => t.Track.Id).Intersect(changes.RemovedTracks).ToList<long>();
        // Example: added tracks {5,7} and removed tracks {7,9} give list {7}, so 7 drops out of
        // both id arrays and its snapshot is removed. m_originalTracks is the same dictionary that
        // changes.OriginalTracks exposes, so that removal is also visible through changes.
        if (list.Count > 0)
        {
            m_addedObjects = m_addedObjects.Except(list).ToArray();
            m_removedObjects = m_removedObjects.Except(list).ToArray();
            list.ForEach(tempTrackId => m_originalTracks.Remove(tempTrackId));
        }
        m_useAnalysis = changes.Context.UseAnalysis;
        // Die Untergenerationen sind in Analysis, aber der Workflow benutzt Document (track edit changes) im ObjectStore.
        if (!m_useAnalysis)
            ChangeType = ChangeType.Workflow;
    }

    public override bool execute()
    {
        // Without a store the step reports failure and raises no events.
        IObjectStoreFactory store = DocumentObjectStore.GetStore(ExecutionContext.getDocument(), m_useAnalysis);
        if (store == null)
            return false;

        // update the sizes of the tracks and ancestors
        using (var cmd = store.CreateCommands())
        {
            cmd.UpdateAncestorAndSelfBounds(m_originalTracks.Keys);
        }
        NotifyChanged(false);
        return true;
    }

    public override bool redo()
    {
        IObjectStoreFactory store = DocumentObjectStore.GetStore(ExecutionContext.getDocument(), m_useAnalysis);
        if (store == null)
            return false;

        using (IObjectStoreCommands commands = store.CreateCommands())
        {
            // Redo undeletes added objects, deletes removed ones, then rewrites each modified
            // track from its original snapshot to the modified one; it relies on m_modifiedTracks
            // having been filled by an earlier undo.
            commands.SetDeletedObjects(false, m_addedObjects);
            commands.SetDeletedObjects(true, m_removedObjects);
            UpdateTracks(commands, m_originalTracks, m_modifiedTracks);
            // update the sizes of the tracks and ancestors
            commands.UpdateAncestorAndSelfBounds(m_originalTracks.Keys);
        }

        NotifyChanged(false);
        return true;
    }

    public override bool undo()
    {
        IObjectStoreFactory store = DocumentObjectStore.GetStore(ExecutionContext.getDocument(), m_useAnalysis);
        if (store == null)
            return false;

        using (IObjectStoreCommands commands = store.CreateCommands())
        {
            // The first undo snapshots the current, edited state of every track in
            // m_originalTracks before restoring it, so later redo calls can reapply exactly that
            // state; later undos reuse this snapshot.
            if (m_modifiedTracks == null)
            {
                m_modifiedTracks = new Dictionary<long, TrackUndoInfo>();
                foreach (long trackId in m_originalTracks.Keys)
                {
                    m_modifiedTracks[trackId] = new TrackUndoInfo
                    {
                        Children = commands.GetChildrenIdsRaw(trackId).ToArray(),
                        LayoutData = commands.GetTrackLayout(trackId)?.Data,
                        Name = commands.GetObject(trackId)?.Name,
                        Tags = commands.GetTags(trackId).Select(t => t.Id).ToArray(),
                    };
                }
            }

            commands.SetDeletedObjects(true, m_addedObjects); 
            commands.SetDeletedObjects(false, m_removedObjects);
            // Restoring goes from the modified snapshots back to the originals, the mirror of
            // redo.
            UpdateTracks(commands, m_modifiedTracks, m_originalTracks);
            // update the sizes of the tracks and ancestors
            commands.UpdateAncestorAndSelfBounds(m_originalTracks.Keys);
        }
 
        NotifyChanged(true);
        return true;
    }

    /// <summary>
    /// Moves each track from its before snapshot to its after snapshot by applying only the
    /// differences. afterEntries must hold every key of beforeEntries; here both dictionaries share
    /// keys because m_modifiedTracks is built from m_originalTracks.Keys.
    /// </summary>
    private void UpdateTracks(IObjectStoreCommands commands, IDictionary<long, TrackUndoInfo> beforeEntries, IDictionary<long, TrackUndoInfo> afterEntries)
    {
        foreach (long trackId in beforeEntries.Keys)
        {
            TrackUndoInfo before = beforeEntries[trackId];
            TrackUndoInfo after = afterEntries[trackId];

            long[] trackIds = new long[] { trackId };
            commands.SetName(trackIds, after.Name);

            // Child ids of 0 are skipped in both directions. Example: before children [1,2,0] and
            // after [2,3] insert 3 and remove 1.
            long[] addedChildren = after.Children.Except(before.Children).Where(id => id != 0).ToArray();
            commands.InsertTrackSpots(trackId, addedChildren);

            long[] removedChildren = before.Children.Except(after.Children).Where(id => id != 0).ToArray();
            commands.RemoveTrackSpots(trackId, removedChildren);

            // The layout is written whole from the after snapshot, not as a diff.
            CommandHelper.UpdateTrackLayout(commands, new TrackLayout { Id = trackId, Data = after.LayoutData });

            // Tags are diffed by id; e.g. before [4,5] and after [5,6] add 6 and remove 4.
            long[] addedTagIds = after.Tags.Except(before.Tags).ToArray();
            foreach (long tagId in addedTagIds)
                commands.AddTag(trackIds, tagId);

            long[] removedTagIds = before.Tags.Except(after.Tags).ToArray();
            foreach (long tagId in removedTagIds)
                commands.RemoveTag(trackId, tagId);
        }
    }

    /// <summary>
    /// On undo the added and removed lists swap roles, so listeners see undone additions as
    /// removals and undone removals as additions. Modified tracks are reported as Changed either
    /// way, and empty lists raise no event.
    /// </summary>
    private void NotifyChanged(bool isUndo)
    {
        Document document = ExecutionContext.getDocument();

        long[] addedObjects = isUndo ? m_removedObjects : m_addedObjects;
        long[] removedObjects = isUndo ? m_addedObjects : m_removedObjects;
        if (addedObjects.Length > 0)
            document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Added, addedObjects.ToArray(), m_useAnalysis));

        if (removedObjects.Length > 0)
            document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Removed, removedObjects.ToArray(), m_useAnalysis));

        if (m_originalTracks.Count > 0)
            document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Changed, m_originalTracks.Keys.ToArray(), m_useAnalysis));
    }

    public override string getDescription()
    {
        return m_description;
    }
}
