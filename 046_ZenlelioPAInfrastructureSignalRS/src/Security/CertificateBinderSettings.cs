/*
 * Holds the immutable values CertificateBinder needs: the certificate thumbprint plus the address,
 * port and application id of the SSL binding. Address and Port also form the endpoint it queries.
 */
using System;
using System.Net;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Security
{
    public class CertificateBinderSettings
    {
        public CertificateBinderSettings(string thumbPrint, IPAddress address, int port, Guid applicationId)
        {
            ThumbPrint = thumbPrint;
            Address = address;
            Port = port;
            ApplicationId = applicationId;
        }

        public string ThumbPrint { get; }

        public IPAddress Address { get; }

        public int Port { get; }

        public Guid ApplicationId { get; }
    }
}
