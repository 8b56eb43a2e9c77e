using System;
using System.IO;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class DocumentHandlerImpl
    {
        /// <summary>
        /// Opens a document (or finds it open) and tells in result how it went, instead of
        /// throwing: a refused licence, a missing or unreadable file.
        /// </summary>
        public Document GetDocumentForFile(string filename, bool readOnly, ref SisOpenResult result, IProgressMonitor monitor)
        {
            try
            {
                Document document = getDocumentForFile(filename, readOnly);
                result = new SisOpenResult { Status = document.IsTemporary ? SisOpenResult.OpenStatus.TEMPORARY : SisOpenResult.OpenStatus.OK };
                return document;
            }
            catch (imagecore.license.LicenseException ex)
            {
                result = new SisOpenResult { Status = SisOpenResult.OpenStatus.NO_LICENSE, Message = ex.Message, Details = filename };
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex.GetType() == typeof(Exception))
            {
                result = new SisOpenResult { Status = SisOpenResult.OpenStatus.ERROR, ErrorCode = ex.HResult, Message = ex.Message, Details = filename };
            }
            return null;
        }
    }
}
