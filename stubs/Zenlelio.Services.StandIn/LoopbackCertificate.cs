// Stand-in: the self-signed certificate (CN=localhost) of the loopback TLS server, and its trust on
// this machine. The identity server must be reached over https, so the client has to trust it.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zenlelio.Services.StandIn
{
    public static class LoopbackCertificate
    {
        private static X509Certificate2? certificate;

        public static X509Certificate2 Certificate
        {
            get
            {
                if (certificate == null)
                {
                    using var stream = typeof(LoopbackCertificate).Assembly.GetManifestResourceStream("loopback.pfx")!;
                    using var memory = new MemoryStream();
                    stream.CopyTo(memory);
                    certificate = new X509Certificate2(memory.ToArray(), "standin", X509KeyStorageFlags.Exportable);
                }
                return certificate;
            }
        }

        /// <summary>
        /// Mono checks server certificates against its own trust store, in which the user's roots are
        /// PEM files named by the OpenSSL (old) subject hash. Writes the certificate there and returns
        /// the file, so that <see cref="Untrust"/> can remove it again.
        /// </summary>
        public static string? TrustForMono()
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return null;
            }

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(folder);
            byte[] hash;
            using (var md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Certificate.SubjectName.RawData);
            }
            uint name = (uint)(hash[0] | (hash[1] << 8) | (hash[2] << 16) | (hash[3] << 24));
            string file = Path.Combine(folder, name.ToString("x8") + ".0");
            var pem = new StringBuilder();
            pem.AppendLine("-----BEGIN CERTIFICATE-----");
            pem.AppendLine(Convert.ToBase64String(Certificate.RawData, Base64FormattingOptions.InsertLineBreaks));
            pem.AppendLine("-----END CERTIFICATE-----");
            File.WriteAllText(file, pem.ToString());
            return file;
        }

        public static void Untrust(string? file)
        {
            if (file != null && File.Exists(file))
            {
                File.Delete(file);
            }
        }
    }
}
