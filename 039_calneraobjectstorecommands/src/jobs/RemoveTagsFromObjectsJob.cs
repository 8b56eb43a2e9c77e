using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.objectstore.commands.jobs
{
    /// <summary>
    /// Takes the named tags off the given objects (the tags themselves and their style rules stay),
    /// as one undoable step: the counterpart of <see cref="AddTagsToObjectsJob"/>.
    /// </summary>
    public class RemoveTagsFromObjectsJob : DocumentJob
    {
        private readonly bool m_useAnalysis;
        private readonly string[] m_tags;
        private readonly long[] m_objectIds;

        public RemoveTagsFromObjectsJob(Document document, bool useAnalysis, string[] tagNames, long[] objectIds)
            : base(document)
        {
            Name = "Remove tags from objects";
            m_useAnalysis = useAnalysis;
            m_tags = tagNames;
            m_objectIds = objectIds;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            var command = new AsyncRemoveTagCommand(Document) { UseAnalysisStore = m_useAnalysis };
            Document.executeCommand(command);
            try
            {
                monitor.Task = "Removing tags...";
                using (IObjectStoreCommands objectStore = Document.GetObjectStoreFactory(m_useAnalysis).CreateCommands())
                {
                    // Only the objects that carry a tag lose it, so undo gives it back to those alone.
                    var objectIdsByTagId = new Dictionary<long, List<long>>();
                    var tagNames = new Dictionary<long, string>();
                    foreach (long objectId in m_objectIds)
                    {
                        foreach (ObjectTag tag in objectStore.GetTags(objectId).Where(t => m_tags.Contains(t.Name)))
                        {
                            if (!objectIdsByTagId.TryGetValue(tag.Id, out List<long> ids))
                                objectIdsByTagId[tag.Id] = ids = new List<long>();
                            ids.Add(objectId);
                            tagNames[tag.Id] = tag.Name;
                        }
                    }

                    monitor.BeginTask(objectIdsByTagId.Count);
                    foreach (var entry in objectIdsByTagId)
                    {
                        long[] ids = entry.Value.ToArray();
                        objectStore.RemoveTag(ids, entry.Key);
                        command.InternalAddTag(entry.Key, tagNames[entry.Key], ids);
                        monitor.Worked();
                    }
                }
                return JobResult.OK;
            }
            finally
            {
                command.RaiseChangedEvents();
                Document.getCommandStack().commandFinished(command);
            }
        }
    }
}
