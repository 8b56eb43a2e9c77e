using System;

namespace calnera.browser
{
    public partial class ViewModel
    {
        /// <summary>The document of a view model that reports to no viewer context.</summary>
        private protected Document m_document;
    }

    public partial class StackViewModel : IDisposable
    {
        /// <summary>
        /// Shows the document's default scope in a view model of no viewer (a preview's): the
        /// view model then answers the document itself.
        /// </summary>
        public void setDocument(Document document)
        {
            m_document = document;
            setScope(document?.ImageContainer?.DefaultImage);
        }

        public void Dispose()
        {
            Free();
            m_document = null;
            setScope(null);
        }
    }
}
