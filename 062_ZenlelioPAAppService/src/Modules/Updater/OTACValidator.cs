/*
 * Applies the two gates OTACUpdater needs before installing a package: a signature check and an
 * agent-version check against metadata.json. The signature check combines CertificateValidator's
 * file checks with an allow-list of thumbprints and expiry dates fetched through
 * IUpdateSignatureProvider. Metadata is re-read from disk on each call.
 */
using System;
using Newtonsoft.Json;
using NLog;
using Zenlelio.PA.TWX.Shared;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class OTACValidator : IOTACValidator
    {
        private static readonly ILogger Log = LogManager.GetLogger("OTACValidator");
        private readonly IVersionHelper _versionHelper;
        private readonly IUpdateSignatureProvider _signatureProvider;
        private readonly ICertificateValidator _certificateValidator;

        public OTACValidator(IVersionHelper versionHelper, IUpdateSignatureProvider signatureProvider, ICertificateValidator certificateValidator)
        {
            _versionHelper = versionHelper;
            _signatureProvider = signatureProvider;
            _certificateValidator = certificateValidator;
        }

        public bool isValidForAgentVersion(string metadataFile)
        {
            var metadata = OtacMetadata(metadataFile);
            var currentVersion = new Version(_versionHelper.GetCurrentAgentVersion());
            var minimalAgentVersion = new Version(metadata.minimalAgentVersion);

            // Accepts when the minimum is at most the running version: minimum 2.3.0 against
            // running 2.4.1 compares as -1 and passes, while minimum 2.5 against 2.4.1 fails. A
            // missing minimalAgentVersion makes new Version throw.
            return minimalAgentVersion.CompareTo(currentVersion) <= 0;
        }

        private OTACMetadata OtacMetadata(string metadataFile)
        {
            var json = System.IO.File.ReadAllText(metadataFile);
            return JsonConvert.DeserializeObject<OTACMetadata>(json);
        }

        public bool isValidSignature(string otaPackageFile)
        {
            if(!_certificateValidator.IsCertificateValid(otaPackageFile))
                return false;
          
            // Uppercased so the lookup below matches whatever case the server uses.
            var thumbprintofPackage = _certificateValidator.GetThumbprint(otaPackageFile).ToUpper();

            System.Collections.Generic.Dictionary<string, DateTime> validCertThumbprints;
            try
            {
                 validCertThumbprints = _signatureProvider.GetOTACValidSignatures();
            }
            catch(com.quararex.communications.client.ConnectionException e)
            {
                // Only connection failures are turned into false; other exceptions from the lookup
                // propagate to the caller.
                Log.Warn("Could not retrieve Thumbprints from server. Treating as invalid OTAC package", e);
                return false;
            }
            //we need a uppercase dictionary to be case insensitive on the thumbprint.
            var validCertThumbprintsUpper = new System.Collections.Generic.Dictionary<string, DateTime>();
            foreach(var item in validCertThumbprints)
            {
                // Two server keys differing only in case would collide here and make Add throw
                // ArgumentException.
                validCertThumbprintsUpper.Add(item.Key.ToUpper(), item.Value);
            }

            if(!validCertThumbprintsUpper.ContainsKey(thumbprintofPackage))
            {
                Log.Warn("thumbprint " + thumbprintofPackage + " is not in list of valid thumbprints.");
                return false;
            }
            // The stored DateTime is the last accepted moment: a package checked at exactly that
            // time still passes.
            if(DateTime.Now > validCertThumbprintsUpper[thumbprintofPackage])
            {
                Log.Warn($"thumbprint {thumbprintofPackage} is not valid anymore as it expired on {validCertThumbprintsUpper[thumbprintofPackage]}");
                return false;
            }
            return true;
        }

        public string GetPackageVersion(string metadataFile)
        {
            var metadata = OtacMetadata(metadataFile);
            return metadata.packageVersion;
        }
    }
}
