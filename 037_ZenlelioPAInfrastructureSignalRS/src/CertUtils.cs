/*
 * Looks up a certificate by thumbprint in the given certificate store and returns it. When nothing
 * matches, it logs the thumbprint and throws.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using NLog;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared;
public class CertUtils
{
    private static readonly ILogger Log = LogManager.GetLogger(nameof(CertUtils));
        
    public static X509Certificate2 GetCert(string thumbprint, StoreName storeName, StoreLocation storeLocation)
    {
        using (X509Store store = new X509Store(storeName, storeLocation))
        {
            store.Open(OpenFlags.MaxAllowed);
            // Passing false for validOnly means expired or untrusted certificates are returned
            // too, so only the thumbprint decides.
            var certs = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

            if (certs.Count == 0)
            {
                Log.Error("No valid certificates found for {Thumbprint}", thumbprint);
                throw new ArgumentException("No valid certificates found");
            }

            // If there are several matches, the first one found is returned.
            return certs[0];
        }
    }
}
