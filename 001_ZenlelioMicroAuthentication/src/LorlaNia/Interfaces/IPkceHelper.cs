namespace Zenlelio.Micro.Authentication.LorlaNia.Interfaces
{
    /// <summary>
    /// Interface for PKCE (Proof Key for Code Exchange) helper operations.
    /// </summary>
    public interface IPkceHelper
    {
        /// <summary>
        /// Creates a code verifier for PKCE.
        /// </summary>
        /// <param name="byteLength">The length of the random bytes used to create the code verifier.</param>
        /// <returns>The code verifier.</returns>
        string CreateCodeVerifier(int byteLength = 64);

        /// <summary>
        /// Creates a code challenge for the specified code verifier.
        /// </summary>
        /// <param name="codeVerifier">The code verifier string.</param>
        /// <returns>The code challenge.</returns>
        string CreateCodeChallenge(string codeVerifier);

        /// <summary>
        /// Encodes a byte array to a base64 URL-safe string.
        /// </summary>
        /// <param name="data">The byte array to encode.</param>
        /// <returns>The base64 URL-safe encoded string.</returns>
        string Base64UrlEncode(byte[] data);
    }
}
