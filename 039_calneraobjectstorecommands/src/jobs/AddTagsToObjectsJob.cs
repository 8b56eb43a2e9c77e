/*
 * Adds tag names to a set of objects as one command, in the object store chosen by the analysis
 * flag. run first resolves each name to a tag id in the scope of the first object, creating
 * missing tags, and maps each id to the objects that still lack it. That map goes to an
 * AsyncAddTagsToObjectsCommand, which is executed before RunCore writes the tags.
 * RaiseChangedEvents and commandFinished run in a finally block, so the command is closed even if
 * writing throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

namespace calnera.objectstore.commands.jobs
{
    public class AddTagsToObjectsJob : DocumentJob
    {
        private bool m_useAnalysis;
        private List<string> m_tags;
        private long[] m_objectIds;

        /// <summary>
        /// Maps each tag id to the objects that do not yet carry that tag. run fills it before
        /// calling RunCore, which reads it.
        /// </summary>
        private Dictionary<long, long[]> m_modifiedObjectIdsByTagId;

        public AddTagsToObjectsJob(Document document, bool useAnalysis, List<string> tagNames, long[] objectIds)
            : base(document)
        {
            base.Name = "Add tags to objects";
            this.m_useAnalysis = useAnalysis;
            this.m_tags = tagNames;
            this.m_objectIds = objectIds;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            m_modifiedObjectIdsByTagId = FilterObjectIdsByTag();

            AsyncAddTagsToObjectsCommand command = new AsyncAddTagsToObjectsCommand(
                base.Document,
                m_modifiedObjectIdsByTagId)
            {
                UseAnalysisStore = m_useAnalysis
            };

            base.Document.executeCommand(command);

            try
            {
                return RunCore(monitor);
            }
            finally
            {
                command.RaiseChangedEvents();
                base.Document.getCommandStack().commandFinished(command);
            }
        }

        /// <summary>
        /// Tags are looked up only in the scope of m_objectIds[0], and an empty id array makes that
        /// index throw; a null scope yields an empty map. Example: objects {1,2,3} and an existing
        /// tag already on {2,9} give {1,3}. A missing tag is inserted here, before the command
        /// runs, and maps to all objects. Add throws if two names resolve to the same tag id.
        /// </summary>
        private Dictionary<long, long[]> FilterObjectIdsByTag()
        {
            Dictionary<long, long[]> modifiedObjectIdsByTagId = new Dictionary<long, long[]>();

            using (IObjectStoreCommands objectStore = base.Document.GetObjectStoreFactory(m_useAnalysis).CreateCommands())
            {
                ScopeID? objectsScopeId = objectStore.GetScope(m_objectIds[0]);
                if (objectsScopeId == null)
                    return modifiedObjectIdsByTagId;

                // filter objects id to only new tagged ones
                ScopeID tagScopeId = objectsScopeId.Value;
                foreach (string tagName in m_tags)
                {
                    long? tagId = objectStore.FindTag(tagName, tagScopeId);
                    long[] modifiedObjectIds = m_objectIds;
                    if (tagId != null)
                    {
                        modifiedObjectIds = m_objectIds
                                                    .Except(objectStore.GetObjectIdsByTagId(tagId.Value))
                                                    .ToArray();
                    }
                    else
                    {
                        tagId = objectStore.InsertTag(tagName, tagScopeId, null);
                    }

                    modifiedObjectIdsByTagId.Add(tagId.Value, modifiedObjectIds);
                }
            }

            return modifiedObjectIdsByTagId;
        }

        private JobResult RunCore(IProgressMonitor monitor)
        {
            // give message to user
            monitor.Task = "Adding tags...";

            // There is one progress step per tag id, matching the single Worked call after each
            // AddTag.
            monitor.BeginTask(m_modifiedObjectIdsByTagId.Count);

            using (IObjectStoreCommands objectStore = base.Document.GetObjectStoreFactory(m_useAnalysis).CreateCommands())
            {
                // A null scope ends the job as Canceled, and the finally block in run still closes
                // the command.
                ScopeID? objectsScopeId = objectStore.GetScope(m_objectIds[0]);
                if (objectsScopeId == null)
                    return JobResult.Canceled;

                // add tags to objects
                foreach (long tagId in m_modifiedObjectIdsByTagId.Keys)
                {
                    objectStore.AddTag(m_modifiedObjectIdsByTagId[tagId], tagId);
                    monitor.Worked();
                }
            }

            return JobResult.OK;
        }
    }
}
