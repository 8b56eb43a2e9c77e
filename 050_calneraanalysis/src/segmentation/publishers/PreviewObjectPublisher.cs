/*
 * Publishes segmented objects into a preview result by passing each one, in parallel, to a
 * PreviewResultObjectPublisher. Filtered objects go first, flagged true, and accepted objects
 * follow, flagged false. The degree of parallelism is capped both by free threads and by the
 * meshing's limit on parallel meshes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.analysis.segmentation.publishers
{
    public class PreviewObjectPublisher : ObjectPublisher
    {
        public PreviewObjectPublisher(IAnalysisMeshing meshing, ObjectStorage sourceStorage,
            Extent targetExtent, PreviewResult result, string outputTag, string layerId,
            bool meshObjects)
        {
            m_parallelMeshCount = meshing.MaxParallelMeshCount;
            m_publisher = new PreviewResultObjectPublisher(meshing, sourceStorage, targetExtent,
                result, outputTag, layerId, meshObjects, true);
        }

        /// <summary>
        /// Reports a constant work amount of 1, whatever the extent.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return 1;
        }

        public override OperationResult Process(IList<StorageObject> objects,
            IList<StorageObject> filteredObjects, ObjectStorage objectStorage, IProgressMonitor monitor)
        {
            var options = CurrentParallelOptions(monitor.Token);
            // Example: 8 free threads and a mesh limit of 2 give at most 2 publishes at once.
            options.MaxDegreeOfParallelism = Math.Min(GetAvailableNumberOfThreads(),
                m_parallelMeshCount);
            var parallelMonitor = new ParallelProgressMonitor(monitor);

            parallelMonitor.BeginTask("Publishing objects",
                filteredObjects.Count + objects.Count);
            try
            {
                // Cancellation through the token surfaces as OperationCanceledException, which is
                // caught. The IsCanceled check after the block then turns it into a Canceled
                // result.
                Parallel.ForEach(filteredObjects, options,
                    obj =>
                    {
                        m_publisher.PublishObject(obj, true, monitor.Token);
                        parallelMonitor.Worked();
                    });
                // Skips the second pass when cancellation happened during the first.
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                Parallel.ForEach(objects, options,
                    obj =>
                    {
                        m_publisher.PublishObject(obj, false, monitor.Token);
                        parallelMonitor.Worked();
                    });
            }
            catch (OperationCanceledException)
            {
            }
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            return OperationResult.Ok();
        }

        private readonly int m_parallelMeshCount;
        private readonly PreviewResultObjectPublisher m_publisher;
    }
}
