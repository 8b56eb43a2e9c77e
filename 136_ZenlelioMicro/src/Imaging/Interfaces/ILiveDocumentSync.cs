/*
 * Produces an ImageDocument from a parameter dictionary, either blocking or as a Task, using a
 * caller-supplied delegate to provide the destination document.
 */
namespace Zenlelio.Micro.Imaging.Interfaces {
    using System.Threading.Tasks;

    public interface ILiveDocumentSync {

        ImageDocument GetLiveSyncImageDocumentSync (IReadOnlyDictionary<string, object> parameters,
            Func<ImageDocument> provideDestinationDocumentFunc);

        Task<ImageDocument> GetLiveSyncImageDocumentAsync(IReadOnlyDictionary<string, object> parameters,
            Func<ImageDocument> provideDestinationDocumentFunc);

    }
}
