/*
 * Looks up certificates by thumbprint in the local machine's personal store.
 */
using System.Security.Cryptography.X509Certificates;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Security
{
    public class DefaultCertificateProvider : ICertificateProvider
    {
        private readonly string _thumbPrint;

        public DefaultCertificateProvider(string thumbPrint)
        {
            _thumbPrint = thumbPrint;
        }

        public X509Certificate2Collection GetLocalCertificates()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // The final false turns off validity filtering, so expired or untrusted certificates
            // are still returned. An unknown thumbprint gives an empty collection.
            return store.Certificates.Find(X509FindType.FindByThumbprint, _thumbPrint, false);
        }
    }
}
