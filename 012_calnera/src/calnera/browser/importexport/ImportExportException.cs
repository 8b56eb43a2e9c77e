/*
 * Exception for import/export failures that carries an optional Details text next to the message.
 * Every constructor leaves Details non-null, so callers can read it without a null check; the two
 * constructors without details set it to an empty string.
 */
using System;

namespace calnera.browser.importexport
{
    public class ImportExportException : Exception
    {
        public ImportExportException(string message) :
            base(message)
        {
            m_details = string.Empty;
        }
        public ImportExportException(string message, Exception innerException) :
            base(message, innerException)
        {
            m_details = string.Empty;
        }
        public ImportExportException(string message, string details) :
            base(message)
        {
            //.. we don't want details to be null
            m_details = details ?? string.Empty;
        }

        public ImportExportException(string message, string details, Exception innerException) :
            base(message, innerException)
        {
            //.. we don't want details to be null
            m_details = details ?? string.Empty;
        }

        public virtual string Details
        {
            get { return m_details; }
        }

        private string m_details;
    }
}
