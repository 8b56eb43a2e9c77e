using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ContainerApps.Model;
using ContainerApps.Utils;

namespace ContainerApps.Repository.ImportExport
{
    /// <summary>
    /// Provides interface for importing and exporting containerized app
    /// to and from zstd archive.
    /// </summary>
    /// <typeparam name="T">Type of a containerized app <see cref="IContainerApp"/>.</typeparam>
    public interface IRepositoryWithImportExport<T> : IRepository<T>
        where T : IContainerApp
    {
        /// <summary>
        /// Imports a container app with all its artifacts from a zstd tar stream.
        /// </summary>
        /// <param name="sourceStream">A zstd tar stream with containerized model-app.</param>
        /// <param name="progressHandler">Invoked when the import operation progresses with a value between 0 and 100 indicating the progress.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of <see cref="ImportResult"/>.</returns>
        Task<ImportResult> Import(Stream sourceStream, Action<BasicProgress> progressHandler, CancellationToken cancellationToken);

        /// <summary>
        /// Exports a container app to a zstd tar stream.
        /// </summary>
        /// <param name="containerAppId">Id of a containerized model-app to export.</param>
        /// <param name="targetStream">A stream to stream out zstd archive to.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of task that has no return value.</returns>
        Task Export(Guid containerAppId, Stream targetStream, CancellationToken cancellationToken);
    }
}
