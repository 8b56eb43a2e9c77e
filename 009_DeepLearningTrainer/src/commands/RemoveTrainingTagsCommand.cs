/*
 * Removes the "DL Trainer" tag and the given class tags from region objects in one scope, and
 * remembers, per class tag, which object ids lost them. execute looks up the regions carrying "DL
 * Trainer" plus each class tag, records their ids, removes both tags and raises a single TAG
 * change event. redo repeats the recorded removal without querying again, and undo adds both tags
 * back. If the scope has no "DL Trainer" tag, all three methods change nothing and return true.
 */
using calnera.browser;
using calnera.objectstore;
using calnera.objectstore.commands;
using System.Collections.Generic;
using System.Linq;

namespace DeepLearningTrainer.commands;

internal class RemoveTrainingTagsCommand : AbstractObjectStoreCommand
{
    private readonly ScopeID m_scopeId;
    private readonly string[] m_classTags;
    /// <summary>
    /// Holds one slot per class tag, indexed like m_classTags; a slot stays null when that tag does
    /// not exist in the scope. The array is empty until execute runs, so undo or redo before then
    /// change nothing.
    /// </summary>
    private UndoInfo[] m_unfoInfo = new UndoInfo[0];

    public RemoveTrainingTagsCommand(Document document, ScopeID scopeId, string[] classTags) : base(document)
    {
        m_scopeId = scopeId;
        m_classTags = classTags;
    }

    public override bool execute()
    {
        using (var commands = GetObjectStoreCommands())
        {
            long? mainDLTrainerTag = commands.FindTag("DL Trainer", m_scopeId);
            // Without a "DL Trainer" tag in the scope, m_unfoInfo is left as it was and success is
            // reported.
            if (mainDLTrainerTag == null) { return true; }

            // The same selection is reused for every class tag; only its tag set changes inside
            // the loop. Object parts are set to None because only ids are read.
            var select = new Selection();
            select.SetScope(m_scopeId);
            select.SetParts(ObjectParts.None);
            select.TagMode = TagSelectionMode.AllTags;
            select.ObjectTypes = new int[] { (int)ObjectType.Region };
            m_unfoInfo = new UndoInfo[m_classTags.Length];

            // Example: class tags ["a", "b"] where only "b" exists in the scope give m_unfoInfo =
            // [null, UndoInfo(b's id, matching ids)].
            for (int i = 0; i < m_classTags.Length; i++)
            {
                var tagName = m_classTags[i];
                long? classTag = commands.FindTag(tagName, m_scopeId);
                if (classTag.HasValue == false) { continue; }
                select.SetTags(["DL Trainer", tagName]);
                var objects = ObjectStoreHelper.LoadObjects(commands.Store, select).Select(x => x.Id).ToArray();
                m_unfoInfo[i] = new UndoInfo(classTag.Value, objects);
            }
            // The SortedSet merges ids found under several class tags, so each changed object
            // appears once in the event.
            SortedSet<long> changeObjectIds = new SortedSet<long>();
            foreach (var info in m_unfoInfo)
            {
                if (info == null) { continue; }
                // For each recorded group, "DL Trainer" is removed first, then that group's class
                // tag.
                commands.RemoveTag(info.ObjectIds, mainDLTrainerTag.Value);
                commands.RemoveTag(info.ObjectIds, info.TagId);
                changeObjectIds.UnionWith(info.ObjectIds);
            }
            // The event is raised even when no objects were found, with an empty id array.
            m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.TAG, changeObjectIds.ToArray(), UseAnalysisStore));
            return true;
        }
    }

    public override bool redo()
    {
        using (var commands = GetObjectStoreCommands())
        {
            long? mainDLTrainerTag = commands.FindTag("DL Trainer", m_scopeId);
            if (mainDLTrainerTag == null) { return true; }

            SortedSet<long> changeObjectIds = new SortedSet<long>();
            // Uses the ids recorded by execute rather than reloading, so it removes the tags from
            // the same objects as before.
            foreach (var info in m_unfoInfo)
            {
                if (info == null) { continue; }
                commands.RemoveTag(info.ObjectIds, mainDLTrainerTag.Value);
                commands.RemoveTag(info.ObjectIds, info.TagId);
                changeObjectIds.UnionWith(info.ObjectIds);
            }
            m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.TAG, changeObjectIds.ToArray(), UseAnalysisStore));
            return true;
        }
    }

    public override bool undo()
    {
        using (var commands = GetObjectStoreCommands())
        {
            long? mainDLTrainerTag = commands.FindTag("DL Trainer", m_scopeId);
            if (mainDLTrainerTag == null) { return true; }

            SortedSet<long> changeObjectIds = new SortedSet<long>();
            // Re-adds the class tag and then "DL Trainer" to exactly the objects recorded by
            // execute.
            foreach (var info in m_unfoInfo)
            {
                if (info == null) { continue; }
                commands.AddTag(info.ObjectIds, info.TagId);
                commands.AddTag(info.ObjectIds, mainDLTrainerTag.Value);
                changeObjectIds.UnionWith(info.ObjectIds);
            }
            m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.TAG, changeObjectIds.ToArray(), UseAnalysisStore));
            return true;
        }
    }

    public override string getDescription() => string.Empty;

    /// <summary>
    /// Pairs a class-tag id with the ids of the regions that carried it when execute ran.
    /// </summary>
    private class UndoInfo
    {
        public readonly long[] ObjectIds;
        public readonly long TagId;
        public UndoInfo(long tagId, long[] objectIds)
        {
            TagId = tagId;
            ObjectIds = objectIds;
        }
    }
}
