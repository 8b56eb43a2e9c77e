/*
 * Collects the effects of a track edit session for DocumentCommand: added tracks with their
 * ancestors, removed tracks, added and removed spots, and a snapshot of each modified track taken
 * before its first change. Edit code calls BeginModifyTrack before touching a track, so the
 * snapshot holds the pre-edit children, layout, name and tag ids.
 */
using calnera.browser;
using calnera.objectstore;
using calnera.trackeditor;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objecttrackeditor.commands;

public class AddedTrack
{
    public Track Track;
    public Track Ancestor;
}

/// <summary>
/// Snapshot of one track (raw child ids, layout bytes, name and tag ids) as restored by
/// DocumentCommand.UpdateTracks.
/// </summary>
public class TrackUndoInfo
{
    public byte[] LayoutData;
    public long[] Children;
    public string Name;
    public long[] Tags;
}

public class TrackEditChanges
{
    private ObjectStoreCommandContext m_context;
    private Dictionary<long, AddedTrack> m_addedTracks = new Dictionary<long, AddedTrack>();
    private HashSet<long> m_removedTracks = new HashSet<long>();
    private HashSet<long> m_addedSpots = new HashSet<long>();
    private HashSet<long> m_removedSpots = new HashSet<long>();
    private Dictionary<long, TrackUndoInfo> m_originalTracks = new Dictionary<long, TrackUndoInfo>();

    public TrackEditChanges(ObjectStoreCommandContext context)
    {
        m_context = context;
    }

    public ObjectStoreCommandContext Context => m_context;

    public IEnumerable<AddedTrack> AddedTracks => m_addedTracks.Values;
    public IEnumerable<long> RemovedTracks => m_removedTracks;

    public IDictionary<long, TrackUndoInfo> OriginalTracks => m_originalTracks;

    public IEnumerable<long> AddedSpots => m_addedSpots; 
    public IEnumerable<long> RemovedSpots => m_removedSpots;

    /// <summary>
    /// Any recorded entry counts, including a snapshot of a track that ends up unchanged.
    /// </summary>
    public bool HasChanges => (m_originalTracks.Count > 0 || m_addedTracks.Count > 0 || m_removedTracks.Count > 0 || m_addedSpots.Count > 0 || m_removedSpots.Count > 0);

    /// <summary>
    /// Adding the same track id again replaces the earlier entry.
    /// </summary>
    public void TrackAdded(Track addedTrack, Track ancestor = null)
    {
        m_addedTracks[addedTrack.Id] = new AddedTrack
        {
            Track = addedTrack,
            Ancestor = ancestor
        };
    }

    public void TrackRemoved(long trackId)
    {
        m_removedTracks.Add(trackId);
    }

    public void BeginModifyTrack(long trackId)
    {
        // Non-positive ids and tracks that already have a snapshot are ignored, so the first
        // snapshot wins and undo returns to the state before the first modification. Example: two
        // calls for track 7 keep the first call's snapshot.
        if (trackId <= 0 || m_originalTracks.ContainsKey(trackId))
            return;

        IObjectStoreFactory factory = m_context.GetFactory();
        using (IObjectStoreCommands commands = factory.CreateCommands())
        {
            TrackUndoInfo undoInfo = new TrackUndoInfo
            {
                Children = commands.GetChildrenIdsRaw(trackId).ToArray(),
                LayoutData = commands.GetTrackLayout(trackId)?.Data,
                Name = commands.GetObject(trackId)?.Name,
                Tags = commands.GetTags(trackId).Select(t => t.Id).ToArray(),
            };
            m_originalTracks[trackId] = undoInfo;
        }
    }

    public void SpotAdded(long spotId)
    {
        m_addedSpots.Add(spotId);
    }

    public void SpotRemoved(long spotId)
    {
        m_removedSpots.Add(spotId);
    }
}
