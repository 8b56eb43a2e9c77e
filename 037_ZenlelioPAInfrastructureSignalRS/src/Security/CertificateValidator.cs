/*
 * Decides whether a certificate may be used and logs why when it rejects one. Otherwise a custom
 * chain is built, and only unknown or offline revocation problems are forgiven. A private key the
 * certificate claims to have must also be obtainable. Any exception in the custom check counts as
 * invalid.
 */
using System;
using System.Linq;
using NLog;
using System.Security.Cryptography.X509Certificates;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Security;

public static class CertificateValidator
{
    private static readonly ILogger Log = LogManager.GetLogger(nameof(CertificateValidator));

    /// <summary>
    /// Tries the default chain policy first, then a chain that tolerates unknown revocation status, so
    /// certificates whose revocation status cannot be fetched can still pass.
    /// </summary>
    public static bool IsCertificateValid(X509Certificate2 certificate)
    {
        if (certificate.Verify())
        {
            return true;
        }
        try
        {
            var chain = new X509Chain
            {
                ChainPolicy =
                {
                    RevocationMode = X509RevocationMode.Online,
                    VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown
                        | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                        | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown
                }
            };

            // Build can still return false despite the ignore flags, for example for an untrusted
            // root or an expired certificate.
            if (!chain.Build(certificate))
            {
                Log.Error("Certificate chain build failed.");
                return false;
            }

            var unknownRevocation = X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation;
            // The mask clears the two tolerated bits from each status entry.
            // RevocationStatusUnknown|OfflineRevocation becomes 0 and passes, while NotTimeValid
            // stays set and rejects.
            if (chain.ChainStatus.Any(item => (item.Status & ~unknownRevocation) != 0))
            {
                var errors = string.Join("\n", chain.ChainStatus.ToList().OfType<X509ChainStatus>().ToList().Select(item => item.StatusInformation ?? ""));
                Log.Error("Client-Certificate found but is invalid. Reason: {Errors}", errors);
                return false;
            }

            // Certificates without a private key skip this check and can still be valid.
            if (certificate.HasPrivateKey)
            {
                if (certificate?.PrivateKey == null)
                {
                    Log.Error("Private key missing or not readable.");
                    return false;
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Ceritificate validation error occured.");
            return false;
        }
        return true;
    }
}
