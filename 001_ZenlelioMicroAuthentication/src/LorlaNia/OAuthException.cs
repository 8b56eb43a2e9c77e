using System;

namespace Zenlelio.Micro.Authentication.LorlaNia
{
    /// <summary>
    ///     Represents an Error Response of an OAuth 2 Request
    /// </summary>
    public class OAuthException(string error, string? errorDescription = null, string? errorUri = null)
        : Exception($"OAuth error: {error}; Description: {errorDescription}; Uri: {errorUri}")
    {
        /// <summary>
        /// Gets the error indication that authorization request has failed.
        /// </summary>
        public string Error { get; } = error;

        /// <summary>
        /// Gets the additional information error description to help the client developer understand what has caused an error. Exceeding value may results
        /// from client being out of date.
        /// </summary>
        public string? ErrorDescription { get; } = errorDescription;

        /// <summary>
        /// Gets the absolute URI of a web page containing additional information about the error.
        /// </summary>
        public string? ErrorUri { get; } = errorUri;
    }
}
