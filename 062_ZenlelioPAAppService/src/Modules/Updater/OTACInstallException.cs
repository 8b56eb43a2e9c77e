/*
 * Signals that an extracted file could not be copied to its target; OTACInstaller wraps the
 * IOException in it, and OTACUpdater then discards the extracted files but keeps the package.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    [Serializable]
    public class OTACInstallException : Exception
    {
        public OTACInstallException()
        {
        }

        public OTACInstallException(string message)
            : base(message)
        {
        }

        public OTACInstallException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected OTACInstallException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
