namespace ElnoNo.Client
{
    /// <summary>
    /// Http methods supported by swagger
    /// </summary>
    public enum HttpMethod { 
        /// <summary>
        /// HTTP GET request.
        /// </summary>
        Get, 
        /// <summary>
        /// HTTP POST request.
        /// </summary>
        Post, 
        /// <summary>
        /// HTTP PUT request.
        /// </summary>
        Put, 
        /// <summary>
        /// HTTP DELETE request.
        /// </summary>
        Delete, 
        /// <summary>
        /// HTTP HEAD request.
        /// </summary>
        Head, 
        /// <summary>
        /// HTTP OPTIONS request.
        /// </summary>
        Options, 
        /// <summary>
        /// HTTP PATCH request.
        /// </summary>
        Patch
    }
}
