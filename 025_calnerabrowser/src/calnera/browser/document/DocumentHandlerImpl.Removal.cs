using System.IO;

namespace calnera.browser
{
    public partial class DocumentHandlerImpl
    {
        /// <summary>
        /// Takes a file off the recently used documents. The host core keeps no such list, so
        /// there is nothing to take off.
        /// </summary>
        public void removeFromRecentDocuments(string filename)
        {
        }

        /// <summary>
        /// Closes the document of the file when it is open and deletes the file; false when the
        /// document cannot be closed (a lock is still held) or the file cannot be deleted.
        /// </summary>
        public bool DeleteDocument(string filename)
        {
            Document document = FindOpen(filename);
            if (document != null && !closeDocument(document))
            {
                return false;
            }
            try
            {
                File.Delete(filename);
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
            return !File.Exists(filename);
        }
    }
}
