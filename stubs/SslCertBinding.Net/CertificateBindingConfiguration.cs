// Stand-in for SslCertBinding.Net (HTTP.sys SSL certificate bindings through httpapi.dll), which
// is not served here. The bindings are kept in a process-wide table keyed by ip:port, with the
// same Query/Bind/Delete calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace SslCertBinding.Net
{
    public class BindingOptions
    {
        public bool DoNotVerifyCertificateRevocation { get; set; }
    }

    public class CertificateBinding
    {
        public CertificateBinding(string certificateThumbprint, StoreName certificateStoreName, IPEndPoint ipPort, Guid appId, BindingOptions options = null)
        {
            Thumbprint = certificateThumbprint ?? throw new ArgumentNullException(nameof(certificateThumbprint));
            StoreName = certificateStoreName.ToString();
            IpPort = ipPort ?? throw new ArgumentNullException(nameof(ipPort));
            AppId = appId;
            Options = options ?? new BindingOptions();
        }

        public string Thumbprint { get; }
        public string StoreName { get; }
        public IPEndPoint IpPort { get; }
        public Guid AppId { get; }
        public BindingOptions Options { get; }
    }

    public class CertificateBindingConfiguration
    {
        private static readonly Dictionary<IPEndPoint, CertificateBinding> Bindings = new Dictionary<IPEndPoint, CertificateBinding>();

        public CertificateBinding[] Query(IPEndPoint ipPort = null)
        {
            lock (Bindings)
            {
                if (ipPort == null) return Bindings.Values.ToArray();
                return Bindings.TryGetValue(ipPort, out var binding) ? new[] { binding } : new CertificateBinding[0];
            }
        }

        /// <summary>Adds or replaces the binding; returns true when one was replaced.</summary>
        public bool Bind(CertificateBinding binding)
        {
            lock (Bindings)
            {
                var existed = Bindings.ContainsKey(binding.IpPort);
                Bindings[binding.IpPort] = binding;
                return existed;
            }
        }

        public void Delete(IPEndPoint endPoint)
        {
            lock (Bindings)
                Bindings.Remove(endPoint);
        }
    }
}
