/*
 * Source of the candidate server certificates that CertificateBinder validates and binds.
 */
using System.Security.Cryptography.X509Certificates;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Security
{
    public interface ICertificateProvider
    {
        X509Certificate2Collection GetLocalCertificates();
    }
}
