/*
 * Contract for types that add their processing objects to a processing registry.
 */
using calnera.processing.execution;


namespace calnera.processing
{
    public interface IProcessingObjectProvider
    {
        void RegisterProcessingObjects(ProcessingRegistry registry);
    }
}
