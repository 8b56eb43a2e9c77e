/*
 * Generates PKCE code verifiers and their challenges. CreateCodeVerifier fills a byte array from
 * the shared random generator and encodes it with Base64UrlEncode. CreateCodeChallenge hashes a
 * verifier's UTF-8 bytes with SHA-256 and encodes the hash the same way. Each public method logs
 * failures and rethrows them unchanged.
 */
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Text;
using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;

namespace Zenlelio.Micro.Authentication.LorlaNia;

internal class PkceHelper : IPkceHelper
{
    #region Fields

    private readonly ILogger log;
    private readonly RandomNumberGenerator rng;

    #endregion Fields

    #region Constructors and Destructors

    public PkceHelper(ILoggerFactory loggerFactory, RandomNumberGenerator? rng = null)
    {
        log = loggerFactory.CreateLogger<PkceHelper>();
        // The generator is either injected or created here, and it is reused for every verifier
        // this instance makes.
        this.rng = rng ?? RandomNumberGenerator.Create();
        log.LogDebug("PkceHelper(): Initialized PKCE helper");
    }

    #endregion Constructors and Destructors

    #region Public Methods

    /// <summary>
    /// The default of 64 bytes encodes to 88 Base64 characters, which become 86 once the two
    /// padding characters are trimmed. Only 32 to 96 bytes give an encoded length between 43 and
    /// 128.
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

            var bytes = new byte[byteLength];
            rng.GetBytes(bytes);

            var verifier = Base64UrlEncode(bytes);
            // Out-of-range sizes are rejected here, after encoding. For example, 31 bytes encode
            // to 42 characters and 97 bytes encode to 130.
            if (verifier.Length < 43 || verifier.Length > 128)
            {
                log.LogError("CreateCodeVerifier(): Generated code verifier length {Length} is outside the allowed range.", verifier.Length);
                throw new InvalidOperationException("Generated code verifier does not meet length requirements.");
            }

            log.LogDebug("CreateCodeVerifier(): Code verifier generated successfully");
            return verifier;
        }
        catch (Exception ex)
        {
            log.LogError("CreateCodeVerifier(): Error generating code verifier: {Exception}", ex);
            throw;
        }
    }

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

            // SHA-256 always yields 32 bytes, so the challenge is always 43 characters long,
            // whatever the verifier's length.
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(codeVerifier));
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

            // Padding is trimmed and '+' and '/' are swapped for '-' and '_' so the result is
            // URL-safe. For example, 32 bytes encode to 44 characters ending in one '=', which
            // leaves 43.
            var encoded = Convert.ToBase64String(data)
                                 .TrimEnd('=')
                                 .Replace('+', '-')
                                 .Replace('/', '_');

            log.LogDebug("Base64UrlEncode(): Data encoded successfully");
            return encoded;
        }
        catch (Exception ex)
        {
            log.LogError("Base64UrlEncode(): Error encoding data: {Exception}", ex);
            throw;
        }
    }

    #endregion Public Methods
}
