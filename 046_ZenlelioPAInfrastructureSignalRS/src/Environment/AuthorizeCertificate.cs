/*
 * Gates every SignalR hub it decorates on the client certificate from the OWIN request
 * environment. Opening a hub connection and each later method call run the same check. The check
 * reads the value under the "ssl.ClientCertificate" key and hands it to the shared
 * CertificateValidator.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using NLog;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Security;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Environment
{
    /// <summary>
    /// Server side mutual certificate authentication
    /// </summary>
    public class AuthorizeCertificate : AuthorizeAttribute
    {
        private static readonly ILogger Log = LogManager.GetLogger("AuthorizeCertificate");

        /// <summary>
        /// Runs once when a client connects; a false result refuses the connection.
        /// </summary>
        public override bool AuthorizeHubConnection(HubDescriptor hubDescriptor, IRequest request)
        {
            return IsCertValid(request);
        }

        /// <summary>
        /// Checked again on every invocation, using the request held in the calling hub's context,
        /// so an accepted connection alone does not grant method access.
        /// </summary>
        public override bool AuthorizeHubMethodInvocation(IHubIncomingInvokerContext hubIncomingInvokerContext, bool appliesToMethod)
        {
            return IsCertValid(hubIncomingInvokerContext.Hub.Context.Request);
        }

        private bool IsCertValid(IRequest request)
        {
            // A missing key refuses the request, and the request headers are logged at debug level
            // to help identify the caller.
            if (!request.Environment.TryGetValue("ssl.ClientCertificate", out object expectClientCertificate))
            {
                Log.Error("Missing client certificate for authentication at the Hub");
                Log.Debug("RequestHeaders: {@Headers}", request.Headers);
                return false;
            }

            // A value of any other type also refuses the request.
            if (expectClientCertificate is X509Certificate2 clientCertificate)
            {
                Log.Debug("Client using certificate: {ClientCertificate}", clientCertificate.ToString());
                bool isCertificateValid = CertificateValidator.IsCertificateValid(clientCertificate);
                Log.Debug("Client certificate was valid: {VerificationResult}", isCertificateValid);

                return isCertificateValid;
            }
            Log.Error("Transmitted Certificate is not of type {Type}", typeof(X509Certificate2));

            return false;
        }
    }
}
