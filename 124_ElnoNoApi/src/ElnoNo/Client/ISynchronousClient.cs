using System;

namespace ElnoNo.Client
{
    /// <summary>
    /// Contract for synchronous RESTful HTTP interactions.
    /// </summary>
    public interface ISynchronousClient
    {
        /// <summary>Executes a blocking call to some <paramref name="path"/> using the GET http verb.</summary>
        ApiResponse<T> Get<T>(String path, RequestOptions options, IReadableConfiguration configuration = null);
        /// <summary>Executes a blocking call to some <paramref name="path"/> using the POST http verb.</summary>
        ApiResponse<T> Post<T>(String path, RequestOptions options, IReadableConfiguration configuration = null);
        /// <summary>Executes a blocking call to some <paramref name="path"/> using the PUT http verb.</summary>
        ApiResponse<T> Put<T>(String path, RequestOptions options, IReadableConfiguration configuration = null);
        /// <summary>Executes a blocking call to some <paramref name="path"/> using the DELETE http verb.</summary>
        ApiResponse<T> Delete<T>(String path, RequestOptions options, IReadableConfiguration configuration = null);
        /// <summary>Executes a blocking call to some <paramref name="path"/> using the PATCH http verb.</summary>
        ApiResponse<T> Patch<T>(String path, RequestOptions options, IReadableConfiguration configuration = null);
    }
}
