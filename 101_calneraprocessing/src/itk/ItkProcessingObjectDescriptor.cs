/*
 * Base class for the ITK descriptors. It stores the category and id, and forwards thread-limit
 * requests and releases to ItkMultiThreadingHandler, so a limit obtained from LimitNumberOfThreads
 * goes back through ReleaseNumberOfThreadsLimit.
 */
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.processing.itk
{
    internal abstract class ItkProcessingObjectDescriptor : ProcessingObjectDescriptor
    {
        protected ItkProcessingObjectDescriptor(string category, string id)
        {
            Category = category;
            Id = id;
        }

        public override ThreadLimit LimitNumberOfThreads(int numberOfThreads)
        {
            return ItkMultiThreadingHandler.LimitNumberOfThreads(numberOfThreads);
        }

        public override void ReleaseNumberOfThreadsLimit(ThreadLimit limit)
        {
            ItkMultiThreadingHandler.ReleaseNumberOfThreadsLimit(limit);
        }
    }
}
