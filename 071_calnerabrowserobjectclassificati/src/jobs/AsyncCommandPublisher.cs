/*
 * Records each classified segment as part of one shared classification command. It writes the
 * segment's tags to the object store and adds the segment id to the command's tag-to-objects map,
 * so the command can later reapply or remove the whole batch. When a helper is present, it also
 * stores the segment's value as a feature value.
 */
using calnera.machinelearning.core.oc;
using calnera.objectstore;
using calnera.objectstore.features;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.objectclassification.jobs
{
    public class AsyncCommandPublisher : AbstractObjectClassificationPublisher, IObjectClassificationPublisher
    {
        private ObjectClassificationExecutionCommand m_asyncCommand;

        public AsyncCommandPublisher(IObjectStoreFactory factory, ObjectClassificationExecutionCommand asyncCommand, StoredFeatureDescriptor storedFeature = null)
            : base(factory, storedFeature)
        {
            m_objectStoreFactory = factory;
            m_storedFeature = storedFeature;
            // The command object is shared with the job that created this publisher, so every
            // Publish call grows the same TagToObjects map.
            m_asyncCommand = asyncCommand;
        }

        public void Publish(StorageObject segment, double storedValue, System.Threading.CancellationToken cancellation)
        {
            // A segment without tags gets nothing: no tags are written, no map entry is made and
            // no feature value is stored.
            if (!segment.Tags.Any())
            {
                return;
            }
            m_objectStoreCommands.SetTags(segment.Id, segment.Tags);
            // Only the first tag groups the segment. For example, a segment tagged 7 and 9 has
            // both tags written to the store but lands only in TagToObjects[7].
            ObjectTag tag = segment.Tags.First();
            if (m_asyncCommand.TagToObjects.TryGetValue(tag.Id, out List<long> ids))
            {
                ids.Add(segment.Id);
            }
            else
            {
                m_asyncCommand.TagToObjects.Add(tag.Id, new List<long> { segment.Id });
            }
            // The value is stored at index 0, and only when a helper exists.
            m_helper?.SetFeatureValueDouble(0, segment.Id, storedValue);
        }
    }
}
