/*
 * Produces PKCE values: a random code verifier, its SHA-256 code challenge, and the URL-safe
 * Base64 encoding that both use. CreateCodeVerifier fills random bytes and encodes them, and
 * CreateCodeChallenge hashes a verifier's UTF-8 bytes before encoding the digest. Every method
 * logs a failure and rethrows it.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Security.Cryptography;
using System.Text;
using Zenlelio.Micro.Authentication.RalnoNia.Interfaces;

namespace Zenlelio.Micro.Authentication.RalnoNia
{
    internal class PkceHelper : IPkceHelper
    {
        private readonly ILogger log;

        /// <summary>
        /// Source of the verifier bytes; a caller may pass its own generator, and otherwise a new
        /// cryptographic generator is created.
        /// </summary>
        private readonly RandomNumberGenerator rng;

        public PkceHelper(
            ILoggerFactory loggerFactory,
            RandomNumberGenerator rng = null)
        {
            log = loggerFactory.CreateLogger<PkceHelper>();
            this.rng = rng ?? RandomNumberGenerator.Create();
            log.LogDebug("PkceHelper(): Initialized PKCE helper");
        }

        /// <summary>
        /// After padding is stripped, the verifier has ceil(byteLength*4/3) characters: 64 bytes
        /// give 86, 32 bytes give 43, the fewest accepted, 96 bytes give exactly 128, the most
        /// accepted, and 31 bytes give 42, which is rejected.
        /// </summary>
        public string CreateCodeVerifier(int byteLength = 64)
        {
            log.LogDebug("CreateCodeVerifier(): Generating code verifier with byte length: {ByteLength}", byteLength);

            try
            {
                if (byteLength <= 0)
                {
                    log.LogError("CreateCodeVerifier(): Byte length must be positive but was {ByteLength}", byteLength);
                    throw new ArgumentOutOfRangeException(nameof(byteLength), "Byte length must be positive.");
                }

                var tokenBytes = new byte[byteLength];
                rng.GetBytes(tokenBytes);

                // PKCE verifier must be Base64URL encoded
                var verifier = Base64UrlEncode(tokenBytes);

                // The 43 to 128 bound is checked on the encoded text, so a byteLength that is
                // positive but too small or too large surfaces as InvalidOperationException, not
                // ArgumentOutOfRangeException.
                if (verifier.Length < 43 || verifier.Length > 128)
                {
                    log.LogError("CreateCodeVerifier(): Generated code verifier length {Length} is outside the allowed range.", verifier.Length);
                    // Although 64 bytes will always be valid, user override might break PKCE
                    throw new InvalidOperationException("Generated code verifier does not meet length requirements.");
                }

                log.LogDebug("CreateCodeVerifier(): Code verifier generated successfully");
                return verifier;
            }
            catch (Exception ex)
            {
                // This catch only logs; the original exception, including the argument errors
                // thrown above, reaches the caller unchanged.
                log.LogError("CreateCodeVerifier(): Error generating code verifier: {Exception}", ex);
                throw;
            }
        }

        /// <summary>
        /// A SHA-256 digest is always 32 bytes, so every challenge is 43 characters once its single
        /// padding character is trimmed.
        /// </summary>
        public string CreateCodeChallenge(string codeVerifier)
        {
            log.LogDebug("CreateCodeChallenge(): Generating code challenge");

            try
            {
                if (string.IsNullOrWhiteSpace(codeVerifier))
                {
                    log.LogError("CreateCodeChallenge(): Code verifier cannot be null or empty.");
                    throw new ArgumentException("Code verifier cannot be null or empty.", nameof(codeVerifier));
                }

                // ASCII/UTF8 encode the verifier to bytes
                var verifierBytes = Encoding.UTF8.GetBytes(codeVerifier);

                // Compute SHA256 hash of the verifier bytes
                var hash = SHA256.HashData(verifierBytes);

                // Base64URL encode the hash
                var challenge = Base64UrlEncode(hash);

                log.LogDebug("CreateCodeChallenge(): Code challenge generated successfully");
                return challenge;
            }
            catch (Exception ex)
            {
                log.LogError("CreateCodeChallenge(): Error generating code challenge: {Exception}", ex);
                throw;
            }
        }

        /// <summary>
        /// Null or empty input throws, so this never returns an empty string; for 1 byte, the
        /// standard 4-character output loses its two padding characters and leaves 2.
        /// </summary>
        public string Base64UrlEncode(byte[] data)
        {
            log.LogDebug("Base64UrlEncode(): Encoding data to Base64 URL format");

            try
            {
                if (data == null || data.Length == 0)
                {
                    log.LogError("Base64UrlEncode(): Data cannot be null or empty.");
                    throw new ArgumentException("Data cannot be null or empty.", nameof(data));
                }

                // Standard Base64 encoding first
                string base64 = Convert.ToBase64String(data);

                // Convert to URL-safe:
                // - remove padding '='
                // - replace '+' with '-'
                // - replace '/' with '_'
                var result = base64
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');

                log.LogDebug("Base64UrlEncode(): Data encoded successfully");
                return result;
            }
            catch (Exception ex)
            {
                log.LogError("Base64UrlEncode(): Error encoding data: {Exception}", ex);
                throw;
            }
        }
    }
}
