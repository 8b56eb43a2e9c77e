using System;

namespace Zenlelio.Micro.Authentication.RalnoNia
{
    /// <summary>
    /// Represents an OAuth authentication session with state, nonce, and PKCE parameters.
    /// </summary>
    internal sealed class AuthenticationSession
    {
        /// <summary>
        /// Initializes a new instance of the AuthenticationSession class.
        /// </summary>
        /// <param name="state">The OAuth state parameter for CSRF protection.</param>
        /// <param name="nonce">The OAuth nonce parameter for replay protection.</param>
        /// <param name="codeVerifier">The PKCE code verifier.</param>
        /// <param name="codeChallenge">The PKCE code challenge.</param>
        public AuthenticationSession(string state, string nonce, string codeVerifier, string codeChallenge)
        {
            // All four values are required. A null throws here, so a half-built session cannot
            // exist, but empty strings are accepted.
            State = state ?? throw new ArgumentNullException(nameof(state));
            Nonce = nonce ?? throw new ArgumentNullException(nameof(nonce));
            CodeVerifier = codeVerifier ?? throw new ArgumentNullException(nameof(codeVerifier));
            CodeChallenge = codeChallenge ?? throw new ArgumentNullException(nameof(codeChallenge));
            // Set once in UTC when the object is built. It marks when these values were made, not
            // when they were sent or used.
            CreatedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the OAuth state parameter for CSRF protection.
        /// </summary>
        public string State { get; }

        /// <summary>
        /// Gets the OAuth nonce parameter for replay protection.
        /// </summary>
        public string Nonce { get; }

        /// <summary>
        /// Gets the PKCE code verifier.
        /// </summary>
        public string CodeVerifier { get; }

        /// <summary>
        /// Gets the PKCE code challenge.
        /// </summary>
        public string CodeChallenge { get; }

        /// <summary>
        /// Gets the timestamp when this session was created.
        /// </summary>
        public DateTime CreatedAt { get; }
    }
}
