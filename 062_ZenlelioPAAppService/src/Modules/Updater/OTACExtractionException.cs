/*
 * Signals that an OTAC package could not be extracted; OTACPackageExtractor wraps the original
 * error in it after deleting the partial output, and OTACUpdater responds by deleting the package
 * file.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    [Serializable]
    public class OTACExtractionException : Exception
    {
        public OTACExtractionException()
        {
        }

        public OTACExtractionException(string message)
            : base(message)
        {
        }

        public OTACExtractionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected OTACExtractionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
