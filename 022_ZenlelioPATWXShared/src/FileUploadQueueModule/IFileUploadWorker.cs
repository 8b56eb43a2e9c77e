/*
 * Gives the upload loop its thing and starts that loop.
 */
namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public interface IFileUploadWorker
    {
        void SetUploadThing(ITwxVirtualThing twxVirtualThing);
        void TryStartWorker();
    }
}
