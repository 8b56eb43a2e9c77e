using System;
using System.Linq;
using NLog;
using System.Security.Cryptography.X509Certificates;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Security;

public static class CertificateValidator
{
    private static readonly ILogger Log = LogManager.GetLogger(nameof(CertificateValidator));

    /// <summary>
    /// Tries the default chain policy first, then a chain without revocation checking, so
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
                    RevocationMode = X509RevocationMode.NoCheck                    
                }
            };

            if (!chain.Build(certificate))
            {
                Log.Error("Certificate chain build failed.");
                return false;
            }

            if (chain.ChainStatus.Length != 0)
            {
                // Joins every status message with newlines so one log entry lists all chain
                // problems.
                var errors = string.Join("\n", chain.ChainStatus.ToList().OfType<X509ChainStatus>().ToList().Select(item => item.StatusInformation ?? ""));
                Log.Error("Client-Certificate found but is invalid. Reason: {Errors}", errors);
                return false;
            }

            // Only certificates that claim a private key are checked; one without a key passes as
            // long as its chain is clean.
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
