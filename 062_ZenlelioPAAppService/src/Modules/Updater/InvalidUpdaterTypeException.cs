/*
 * Exception that UpdaterFactory.Create throws for an UpdaterTypes value it has no case for; the
 * constructors follow the standard pattern, the protected one restoring serialized instances.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    [Serializable]
    public class InvalidUpdaterTypeException : Exception {
        public InvalidUpdaterTypeException() {}
        public InvalidUpdaterTypeException(string message) : base(message) {}
        public InvalidUpdaterTypeException(string message, Exception innerException) : base(message, innerException) {}
        protected InvalidUpdaterTypeException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
