using com.quararex.communications.client;
using com.quararex.relationships;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.PA.TWX.Shared.Quararex;
using NLog;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public class QuararexHelper : IQuararexHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger("QuararexHelper");
        private readonly IZenlelioClientManager _clientManager;

        public QuararexHelper(IZenlelioClientManager clientManager)
        {
            _clientManager = clientManager;
        }

        /// <summary>
        /// Reads the LogFileRepository string property of the named Thing; returns null when the
        /// service yields no first row or no result field.
        /// </summary>
        public string GetLogFileRepositoryIdentifier(ITwxVirtualThing virtualThing, string nameForIdentifier)
        {
            try
            {
                var valueCollection = new ValueCollection();
                var propertyName = new StringPrimitive("LogFileRepository");
                valueCollection.Add("propertyName", propertyName);
                var client = virtualThing.getClientProxy();
                var duration = new TimeSpan(0, 0, 30);
                // The call waits at most 30 seconds for the platform to answer.
                var result = client.InvokeService(RelationshipTypes.QuararexEntityTypes.Things, nameForIdentifier, "GetStringPropertyValue", valueCollection, duration).toJSON();
                var rowZero = result["rows"]?[0];
                string repositoryIdentifier = rowZero == null ? null : rowZero["result"]?.ToString();

                return repositoryIdentifier;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex);
                throw;
            }
        }

        /// <summary>
        /// Native platform libraries are expected under tw\x64 or tw\x86 beside this assembly,
        /// chosen by the bitness of the running process, not the OS.
        /// </summary>
        public static string GetTwxFrameworkDirectory()
        {
            var shared_dir = Path.GetDirectoryName(typeof(QuararexHelper).Assembly.Location);
            var platform = Environment.Is64BitProcess ? "x64" : "x86";
            var twxFramework = Path.Combine(shared_dir, "tw", platform);
            Log.Debug("Requested Quararex Framework directory and returned {Directory}.", twxFramework);
            return twxFramework;
        }

        internal const string SERVICE_OTAC_VALIDATION_FINGERPRINTS = "OTACValidationFingerprints";
        internal const string THING_OTAC_SIGNATURE_PROVIDER = "CZ.Shared.Thing.OTAC.PackageSignatureProvider";
        internal const string FIELDNAME_SIGNATURE = "signature";
        internal const string FIELDNAME_SIGNATURE_VALIDUNTIL = "validuntil";

        /// <summary>
        /// Maps each signature to its expiry; a duplicate signature from the server makes Add
        /// throw, which is logged and rethrown.
        /// </summary>
        public Dictionary<string, DateTime> GetValidOtacSignatures()
        {
            var validSignatures = new Dictionary<string, DateTime>();
            try
            {
                // The row list is cast to List<ValueCollection>; a different runtime type would
                // throw InvalidCastException.
                foreach (ValueCollection row in (List<ValueCollection>)_clientManager.GetClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, THING_OTAC_SIGNATURE_PROVIDER, SERVICE_OTAC_VALIDATION_FINGERPRINTS, new ValueCollection(), Convert.ToInt32(TimeSpan.FromSeconds(30).TotalMilliseconds)).getRows())
                {
                    var signature = row.getStringValue(FIELDNAME_SIGNATURE);
                    var validUntil = (DatetimePrimitive)row.get(FIELDNAME_SIGNATURE_VALIDUNTIL);
                    validSignatures.Add(signature, validUntil.getTypedValue());
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error getting OTAC validation fingerprints from server");
                throw;
            }
            return validSignatures;
        }
    }
}
