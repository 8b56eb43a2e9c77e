/*
 * Registers the server certificate for an IP endpoint in the HTTP.sys SSL binding configuration
 * through SslCertBinding.Net, and removes it again. Bind forces TLS 1.2, then looks the thumbprint
 * up through the injected ICertificateProvider. A certificate that is found must pass
 * CertificateValidator before anything is bound. When none is found, the binding is still written,
 * and only an exception makes the result false. Unbind clears the same endpoint built from the
 * settings.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using NLog;
using SslCertBinding.Net;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Security;

namespace Zenlelio.PA.Infrastructure.SignalR.Server.Security
{
    public class CertificateBinder 
    {
        private static readonly ILogger Log = LogManager.GetLogger("CertificateBinder");

        private readonly CertificateBinderSettings _settings;
        private readonly ICertificateProvider _certificateProvider;

        public CertificateBinder(CertificateBinderSettings settings, ICertificateProvider certificateProvider)
        {
            _settings = settings;
            _certificateProvider = certificateProvider ?? throw new ArgumentNullException(nameof(certificateProvider));
        }

        public bool Bind()
        {

            Log.Debug("Switching security protocol on {Type} from {From} to {To}", typeof(ServicePointManager), ServicePointManager.SecurityProtocol.ToString(), SecurityProtocolType.Tls12.ToString());
            // This is a process-wide setting and affects every later ServicePointManager
            // connection in the process, not only this binder.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            return BindCertificate();
        }

        private X509Certificate2Collection GetLocalCertificates()
        {
           return _certificateProvider.GetLocalCertificates();
        }

        private bool BindCertificate()
        {
            X509Certificate2Collection certificates = GetLocalCertificates();

            IPEndPoint endPoint = CreateEndpoint();

            Log.Debug("Server certificate binding to {Address}:{Port} ...", endPoint.Address, endPoint.Port);

            // Exceptions thrown in this branch are not caught here and reach the caller of Bind.
            if (certificates.Count > 0)
            {
                Log.Debug("Found certificates. Validating the first one.");
                // Only the first match is validated.
                bool hasValidClientConfiguration = CertificateValidator.IsCertificateValid(certificates[0]);

                if (hasValidClientConfiguration)
                {
                    CertificateBindingConfiguration certBindingConfiguration = new CertificateBindingConfiguration();
                    IPEndPoint ipEndPoint = endPoint;
                    // Every existing binding on the endpoint is rebound with revocation checking
                    // turned off before the new binding is written.
                    foreach (CertificateBinding certificateBinding in certBindingConfiguration.Query(ipEndPoint))
                    {
                        Log.Info("Changing binding options on existing Certificate binding.");
                        certificateBinding.Options.DoNotVerifyCertificateRevocation = true;
                        certBindingConfiguration.Bind(certificateBinding);
                    }
                    
                    // References the certificate by thumbprint in the personal (My) store, for the
                    // same address and port as the queried endpoint.
                    certBindingConfiguration.Bind(new CertificateBinding(_settings.ThumbPrint, StoreName.My, new IPEndPoint(_settings.Address, _settings.Port), _settings.ApplicationId));
                }

                // Returns the validation result; false means no binding was touched.
                return hasValidClientConfiguration;
            } 
            // Reached only when the provider found no certificate with the thumbprint; the binding
            // is still attempted.
            try
            {

                CertificateBindingConfiguration certBindingConfiguration = new CertificateBindingConfiguration();
                // Overwrite existing certificate binding
                IPEndPoint ipEndPoint = endPoint;
                CertificateBinding[] certificateBindings = certBindingConfiguration.Query(ipEndPoint);

                // Unlike the branch above, only the first existing binding gets revocation
                // checking turned off.
                if (certificateBindings.Length != 0)
                {
                    // Just use the first binding. There should be only one anyway.
                    CertificateBinding certificateBinding = certificateBindings[0];
                    certificateBinding.Options.DoNotVerifyCertificateRevocation = true;
                    certBindingConfiguration.Bind(certificateBinding);
                }

                certBindingConfiguration.Bind(new CertificateBinding(_settings.ThumbPrint, StoreName.My, new IPEndPoint(_settings.Address, _settings.Port), _settings.ApplicationId));
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Any failure while querying or binding becomes false after logging.
                return false;
            }

            Log.Info("Server certificate bound.");
            return true;
        }

        private IPEndPoint CreateEndpoint()
        {
            return new IPEndPoint(_settings.Address, _settings.Port);
        }

        public void Unbind()
        {
            var endpoint = CreateEndpoint();

            Log.Debug("Unbinding certificates from {@Endpoint}", endpoint);

            var certBindingConfiguration = new CertificateBindingConfiguration();

            // Each existing binding is rebound and then the endpoint is deleted inside the loop,
            // so an endpoint without bindings is left untouched.
            foreach (var certificateBinding in certBindingConfiguration.Query(endpoint))
            {
                certBindingConfiguration.Bind(certificateBinding);
                certBindingConfiguration.Delete(endpoint);
            }
        }
    }
}
