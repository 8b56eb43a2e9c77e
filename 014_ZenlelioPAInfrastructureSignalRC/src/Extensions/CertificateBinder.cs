namespace Zenlelio.PA.Infrastructure.SignalR.Client.Extensions
{
    using Microsoft.AspNet.SignalR.Client;
    using System.Security.Cryptography.X509Certificates;
    using NLog;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
    using Zenlelio.PA.Infrastructure.SignalR.Shared;
    using Zenlelio.PA.Infrastructure.SignalR.Shared.Security;
    using System.Net;

    /// <summary>
    /// Prepares a hub connection for TLS client authentication using a certificate from the
    /// LocalMachine personal store.
    /// </summary>
    public class CertificateBinder : IHubConnectionBinder
    {
        private static readonly ILogger Log = LogManager.GetLogger("CertificateBinder");

        public string CertificateHash { get; }

        public CertificateBinder(string certificateHash)
        {
            CertificateHash = certificateHash;
        }

        /// <summary>
        /// Retrieves certificates from local machine store and assign it to the hub connection
        /// instance.
        /// </summary>
        /// <param name="hubConnection">The hub connection.</param>
        private void AttachCertificate(HubConnection hubConnection)
        {
            // With no hash configured, the connection is left without a client certificate.
            if (string.IsNullOrEmpty(CertificateHash))
                return;

            var cert = CertUtils.GetCert(CertificateHash, StoreName.My, StoreLocation.LocalMachine);

            // An invalid certificate is logged and skipped, and the connection proceeds without
            // it.
            if (!IsCertificateValid(cert))
            {
                Log.Error("Certificate is invalid.");
                return;
            }

            Log.Debug("Certificate is valid.");
            hubConnection.AddClientCertificate(cert);
        }

        /// <summary>
        /// Determines whether the given certificate is valid. A given certificate is considered valid
        /// if the online certificate revocation list (OCSP) can resolve the certificate chain and is
        /// neither expired nor revoked.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns><c>true</c> if [is certificate valid] [the specified certificate]; otherwise, <c>false</c>.</returns>
        private bool IsCertificateValid(X509Certificate2 certificate)
        {
            return CertificateValidator.IsCertificateValid(certificate);
        }

        public void Bind(HubConnection connection)
        {
            // This sets the process-wide protocol to TLS 1.2 only, which affects every
            // ServicePointManager connection in the process, not just this hub.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            AttachCertificate(connection);
        }
    }
}
