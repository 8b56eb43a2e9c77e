/*
 * Authorizes SignalR hub traffic by client certificate. The initial hub connection and every hub
 * method invocation both read the certificate from the request's OWIN environment and verify it,
 * so each call is rechecked. A missing certificate denies access. An invalid chain makes
 * verification throw instead of returning false, and that exception propagates out of the
 * authorize overrides.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using NLog;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Zenlelio.PA.TWX.Shared.TrayIconAPI.Authentication
{
    class CertificateAuthAttribute : AuthorizeAttribute
    {
        private static readonly ILogger Log = LogManager.GetLogger("CertificateAuthAttribute");

        public override bool AuthorizeHubConnection(HubDescriptor hubDescriptor, IRequest request)
        {
            return IsCertValid(request);
        }

        public override bool AuthorizeHubMethodInvocation(IHubIncomingInvokerContext hubIncomingInvokerContext, bool appliesToMethod)
        {

            var request = hubIncomingInvokerContext.Hub.Context.Request;
            return IsCertValid(request);

        }

        private bool IsCertValid(IRequest request)
        {
            var verificationResult = false;
            object contextEnvCertObj = null;

            // TryGetValue leaves the object null when the environment holds no certificate entry.
            request.Environment.TryGetValue("ssl.ClientCertificate", out contextEnvCertObj);
            if (null != contextEnvCertObj)
            {
                var clientCertificate = (X509Certificate2)contextEnvCertObj;
                Log.Trace("Client using certificate: {ClientCertificate}", clientCertificate?.ToString());

                verificationResult = VerifyCertificate(clientCertificate);
                Log.Trace("Client certificate was valid: {VerificationResult}", verificationResult);
            }
            else
            {
                Log.Error("Missing client certificate for authentication at the Hub");
                // Request headers are logged only at debug level, to help trace why no certificate
                // arrived.
                Log.Debug("RequestHeaders: {@Headers}", request.Headers);
            }

            return verificationResult;
        }

        /// <summary>
        /// First tries the default verification, then rebuilds the chain tolerating unknown
        /// revocation status. Any remaining chain status throws instead of returning false, so callers see
        /// an exception.
        /// </summary>
        private bool VerifyCertificate(X509Certificate2 clientCert)
        {
            // Success here returns true at once, without building the custom chain below.
            var verificationResult = clientCert.Verify();
            if (!verificationResult)
            {
                var chain = new X509Chain();
                chain.ChainPolicy = new X509ChainPolicy(){RevocationMode = X509RevocationMode.Online, VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown};
                verificationResult = chain.Build(clientCert);
                // Each chain status has its two revocation-unknown bits removed, and any entry
                // with another flag left causes a throw. For example, NotTimeValid plus
                // RevocationStatusUnknown leaves NotTimeValid and throws, while OfflineRevocation
                // alone masks to zero and is ignored.
                var chainStatus = chain.ChainStatus.Where(item => (item.Status & ~(X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation)) != 0).ToArray();
                if (0 != chainStatus.Length)
                {
                    throw new ArgumentException(
                        $"Client-Certificate found but is invalid. Reason: {string.Join("\n", chainStatus.OfType<X509ChainStatus>().ToList().Select(item => $"{item.StatusInformation}"))}");
                }
            }

            // False is returned only when chain.Build fails and every status left on the chain is
            // one of the tolerated revocation flags.
            return verificationResult;
        }
    }
}
