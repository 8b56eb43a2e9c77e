/*
 * Moves region objects from one set of tags to another. For each region among the chosen objects,
 * it removes tags named in the old list and adds the new tags the object does not already carry,
 * creating missing tags in the scope of the first object. The exact tag ids removed and added for
 * each object are kept in two lists parallel to m_instanceIds, and undo and redo swap these lists.
 * SetObjectIds, SetOldTagNames and SetNewTagNames must be called before execute.
 */
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;
using imagecore.interop;
using System.Collections.Generic;
using System.Linq;

namespace DeepLearningTrainer.commands;

internal class SetTrainingClassCommand : AbstractMultiObjectCommand
{
    string[] m_newTagNames = new string[0];
    string[] m_oldTagNames = new string[0];
    /// <summary>
    /// After execute, m_removedTags[i] and m_addedTags[i] describe m_instanceIds[i].
    /// </summary>
    List<long[]> m_removedTags = new List<long[]>();
    List<long[]> m_addedTags = new List<long[]>();

    public SetTrainingClassCommand(Document document) : base(document) {}

    public void SetOldTagNames(string[] tags) => m_oldTagNames = tags;

    public void SetNewTagNames(string[] tags) => m_newTagNames = tags;

    public override bool execute()
    {
        // With no new tag names, nothing is done at all; old tags are not removed either.
        if (m_newTagNames.Length == 0) { return true; }
        ScopeID? scope;
        int[] types;


        long[] newTagIds;
        using (var commands = GetFactory().CreateCommands())
        {
            // The scope comes from the first object only, and every new tag is looked up or
            // inserted there.
            scope = commands.GetScope(m_instanceIds[0]);
            if (scope == null) { return false; }
            newTagIds = m_newTagNames.Select(tagName =>
            {
                long? tagId = commands.FindTag(tagName, (ScopeID)scope);
                if (tagId == null) { return commands.InsertTag(tagName, (ScopeID)scope); }
                else { return (long)tagId; }
            }).ToArray();

            types = commands.GetObjectTypes(m_instanceIds);
            // types[i] is aligned with m_instanceIds[i]. Non-region ids are dropped from
            // m_instanceIds, so undo and redo touch only regions.
            m_instanceIds = m_instanceIds.Where((id, i) => types[i] == (int)ObjectType.Region).ToArray();

            m_removedTags = new List<long[]>(m_instanceIds.Length);
            m_addedTags = new List<long[]>(m_instanceIds.Length);
            foreach (long id in m_instanceIds)
            {
                // Example: an object tagged {DL Trainer, A} with old [A] and new [DL Trainer, B]
                // loses A. It then gains only B, so removed = [A] and added = [B].
                var oldTags = commands.GetTags(id).Where(t => m_oldTagNames.Contains(t.Name)).Select(t => t.Id).ToArray();
                commands.RemoveTags(id, oldTags);
                m_removedTags.Add(oldTags);
                var currentTags = commands.GetTags(id).Select(t => t.Id);
                // Except skips tags the object already has, so undo will not strip a tag that was
                // there before execute.
                long[] addedTags = newTagIds.Except(currentTags).ToArray();
                commands.AddTags(id, addedTags);
                m_addedTags.Add(addedTags);
            }
        }
        RaiseObjectsChanged(ObjectModification.TAGS);
        RaiseTagsChanged();
        return true;
    }

    public override bool redo() => RedoUndoCore(m_addedTags, m_removedTags);

    public override bool undo() => RedoUndoCore(m_removedTags, m_addedTags);

    /// <summary>
    /// add[i] and remove[i] belong to m_instanceIds[i]. Undo simply swaps the two lists. Tags are
    /// removed before they are added, as in execute, so a tag in both lists stays on the object.
    /// </summary>
    bool RedoUndoCore(List<long[]> add, List<long[]> remove)
    {
        using (var commands = GetFactory().CreateCommands())
        {
            for (int i = 0; i < m_instanceIds.Length; i++)
            {
                long objectId = m_instanceIds[i];
                commands.RemoveTags(objectId, remove[i]);
                commands.AddTags(objectId, add[i]);
            }
        }
        RaiseObjectsChanged(ObjectModification.TAGS);
        RaiseTagsChanged();
        return true;
    }

    public override string getDescription() => "Set training class";

    protected override AuditTrailEntry CreateAuditTrailEntry()
    {
        var entry = new AuditTrailEntry();
        // The audit entry lists only the new tag names.
        entry.AddProperty("Tags", string.Join(", ", m_newTagNames));
        return entry;
    }
}
