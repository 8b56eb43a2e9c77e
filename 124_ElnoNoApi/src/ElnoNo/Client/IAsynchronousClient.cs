using System;
using System.Threading;
using System.Threading.Tasks;

namespace ElnoNo.Client
{
    /// <summary>
    /// Contract for asynchronous RESTful HTTP interactions.
    /// </summary>
    public interface IAsynchronousClient
    {
        /// <summary>Executes a non-blocking call to some <paramref name="path"/> using the GET http verb.</summary>
        Task<ApiResponse<T>> GetAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>Executes a non-blocking call to some <paramref name="path"/> using the POST http verb.</summary>
        Task<ApiResponse<T>> PostAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>Executes a non-blocking call to some <paramref name="path"/> using the PUT http verb.</summary>
        Task<ApiResponse<T>> PutAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>Executes a non-blocking call to some <paramref name="path"/> using the DELETE http verb.</summary>
        Task<ApiResponse<T>> DeleteAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>Executes a non-blocking call to some <paramref name="path"/> using the PATCH http verb.</summary>
        Task<ApiResponse<T>> PatchAsync<T>(String path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
