/*
 * Groups the segment objects among a set of ids by their first frame, keeping only frames that
 * hold at least a minimum number of them. The document overload opens the object store's commands
 * and delegates to the commands overload. That overload fills ObjectsByFrame and the valid and
 * invalid counts, which are meant to be read after it.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.math;

namespace calnera.objectstore.commands.convert
{
    public class ObjectModificationAnalyzer
    {
        private int m_minimumNumberOfObjectsPerFrame;
        private Dictionary<int, ObjectWithBounds[]> m_objectsByFrame;
        private int m_validObjectCount;
        private int m_invalidObjectCount;

        public ObjectModificationAnalyzer(int minimumNumberOfObjectsPerFrame)
        {
            m_minimumNumberOfObjectsPerFrame = minimumNumberOfObjectsPerFrame;

            m_objectsByFrame = new Dictionary<int, ObjectWithBounds[]>();
        }

        public int ValidObjectCount => m_validObjectCount;

        public int FrameCount => m_objectsByFrame.Count;

        public int InvalidObjectCount => m_invalidObjectCount;

        public Dictionary<int, ObjectWithBounds[]> ObjectsByFrame => m_objectsByFrame;

        /// <summary>
        /// With no document or no store, nothing is analysed and earlier results are left as they
        /// were.
        /// </summary>
        public void Analyze(Document document, bool useAnalysisProvider, long[] objectIds, IProgressMonitor monitor)
        {
            if (document == null)
            {
                return;
            }

            var objectStore = DocumentObjectStore.GetStore(document, useAnalysisProvider);
            if (objectStore == null)
            {
                return;
            }

            using (var commands = objectStore.CreateCommands())
            {
                Analyze(commands, objectIds, monitor);
            }
        }

        public void Analyze(IObjectStoreCommands commands, long[] objectIds, IProgressMonitor monitor)
        {
            // Only segment objects are kept, and they are grouped by the first frame of their
            // bounds.
            foreach (var group in commands.GetObjects(objectIds)
                         .OfType<SegmentObject>()
                         .Select(obj => new ObjectWithBounds()
                                 {
                                     Id = obj.Id,
                                     Bounds = obj.Bounds
                                 }).ToList().GroupBy(x => x.Bounds.T1))
            {
                // With a minimum of 2, a frame holding one segment is dropped, and that segment is
                // counted as invalid.
                if (group.ToArray().Length >= m_minimumNumberOfObjectsPerFrame)
                {
                    // Entries are assigned by frame, so repeated calls replace frames that qualify
                    // again but keep frames from earlier calls.
                    m_objectsByFrame[group.Key] = group.ToArray();
                }
            }

            // Example: 10 ids of which 7 are segments spread 3, 3 and 1 over three frames, with a
            // minimum of 2, give 6 valid and 4 invalid. The invalid count includes ids that are
            // not segments.
            m_validObjectCount = m_objectsByFrame.Sum(group => group.Value.Length);
            m_invalidObjectCount = objectIds.Length - m_validObjectCount;
        }
    }
}
