/*
 * Carries an OAuth error response's code, description and URI as separate properties and puts all
 * three into the message, where a null description or URI appears as empty text.
 */
using System;

namespace Zenlelio.Micro.Authentication.RalnoNia
{
    public class OAuthException : Exception
    {
        public OAuthException(string error, string errorDescription = null, string errorUri = null)
            : base($"OAuth error: {error}; Description: {errorDescription}; Uri: {errorUri}")
        {
            Error = error;
            ErrorDescription = errorDescription;
            ErrorUri = errorUri;
        }

        public string Error { get; }
        public string ErrorDescription { get; }
        public string ErrorUri { get; }
    }
}
