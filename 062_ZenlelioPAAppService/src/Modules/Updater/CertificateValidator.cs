/*
 * Decides whether a signed file's Authenticode signature is acceptable and reads its signer
 * thumbprint. IsCertificateValid runs its checks in order: the file is present,
 * AuthenticodeTools.IsTrusted accepts it, a certificate can be extracted from the signature, a
 * chain can be built, and the validity period contains the current time. It returns false at the
 * first failure. getNow supplies the clock for the period check.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using NLog;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class CertificateValidator : ICertificateValidator
    {
        private static readonly ILogger Log = LogManager.GetLogger("CertificateValidator");

        public bool IsCertificateValid(string signedFile)
        {
            if(!File.Exists(signedFile))
            {
                Log.Warn("file " + signedFile + " not found. Treating as invalid signature.");
                return false;
            }
            if(!AuthenticodeTools.IsTrusted(signedFile))
            {
                Log.Warn("file " + signedFile + " changed since signing. Treating as invalid signature.");
                return false;
            }
            X509Certificate2 signingCertificate;
            try
            {
                // CreateFromSignedFile throws CryptographicException when the file carries no
                // signature, which is treated as invalid rather than propagated.
                signingCertificate = getCertificateFromFile(signedFile);
            }
            catch(CryptographicException)
            {
                Log.Warn("file " + signedFile + " has no signature.Treating as invalid signature.");
                return false;
            }

            X509Chain chain = new X509Chain();
            // X509RevocationFlag.ExcludeRoot  -  check all but Root
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
            // Offline mode checks revocation only against locally cached lists, so the result does
            // not depend on network access; NoFlag ignores no chain errors.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

            // Check certificate chain:
            if(!chain.Build(signingCertificate))
            {
                // Any chain failure ends here, including an untrusted root or a revoked
                // intermediate, not only the self-signed case the message names.
                Log.Warn("Chain of Certificate of file " + signedFile + " not Valid (certificate is self-signed). Treating as invalid signature.");
                return false;
            }
            // Check certificate expiration:
            var startDate = DateTime.Parse(signingCertificate.GetEffectiveDateString());
            // Both date strings are formatted in local time under the current culture and parsed
            // back with the same culture, then compared with getNow, which is called separately
            // for each bound.
            var endDate = DateTime.Parse(signingCertificate.GetExpirationDateString());
            if(startDate > getNow() || endDate < getNow())
            {
                Log.Warn($"Cerificate of file {signedFile} not valid currently. Now: {DateTime.Now} is not between start date: {startDate} and end date: {endDate} of cerificate. Treating as invalid signature.");
                return false;
            }
            return true;
        }

        private X509Certificate2 getCertificateFromFile(string signedFile)
        {
            var cert = X509Certificate.CreateFromSignedFile(signedFile);
            return new X509Certificate2(cert);
        }

        /// <summary>
        /// Returns null for a null path or a file without a signature, instead of throwing.
        /// </summary>
        public string GetThumbprint(string signedFile)
        {
            if(signedFile == null)
                return null;

            try
            {
                return getCertificateFromFile(signedFile).Thumbprint;
            }
            catch(CryptographicException)
            {
                Log.Warn("could not get signature from File " + signedFile);
                return null;
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply a fixed time when exercising the validity-period check.
        /// </summary>
        public virtual DateTime getNow()
        {
            return DateTime.Now;
        }
    }
}

internal enum UnionChoice
{
    File = 1,
    Catalog = 2,
    Blob = 3,
    Signer = 4,
    Cert = 5
}

internal enum UiChoice
{
    All = 1,
    NoUI = 2,
    NoBad = 3,
    NoGood = 4
}

internal enum RevocationCheckFlags
{
    None = 0,
    WholeChain = 1
}

/// <summary>
/// Values are distinct powers of two, so several can be combined with bitwise OR into one flags
/// value.
/// </summary>
internal enum TrustProviderFlags
{
    UseIE4Trust = 1,
    NoIE4Chain = 2,
    NoPolicyUsage = 4,
    RevocationCheckNone = 16,
    RevocationCheckEndCert = 32,
    RevocationCheckChain = 64,
    RecovationCheckChainExcludeRoot = 128,
    Safer = 256,
    HashOnly = 512,
    UseDefaultOSVerCheck = 1024,
    LifetimeSigning = 2048
}

internal enum UIContext
{
    Execute = 0,
    Install = 1
}

internal enum StateAction
{
    Ignore = 0,
    Verify = 1,
    Close = 2,
    AutoCache = 3,
    AutoCacheFlush = 4
}

internal enum AllocMethod
{
    HGlobal = 0,
    CoTaskMem = 1
}
