/*
 * Thrown when sending a file fails. It carries the path of that file so callers can tell which
 * upload broke, and the original error stays available as InnerException.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class UploadException : Exception
    {
        public UploadException(string message, Exception innerException, string filePath) : base(message,
            innerException)
        {
            FilePath = filePath;
        }

        protected UploadException(SerializationInfo info, StreamingContext context, string filePath) :
            base(info, context)
        {
            FilePath = filePath;
        }

        public string FilePath { get; set; }
    }
}
