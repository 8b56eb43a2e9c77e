using imagecore.metadata;

namespace calnera.browser
{
    public partial class Document
    {
        /// <summary>A factory of metadata stores of the document's image stack.</summary>
        public IMetadataStoreFactory GetMetadataStoreFactory()
        {
            return new DocumentMetadataStoreFactory(this);
        }

        private sealed class DocumentMetadataStoreFactory : IMetadataStoreFactory
        {
            private readonly Document m_document;

            public DocumentMetadataStoreFactory(Document document)
            {
                m_document = document;
            }

            public IMetadataStore Create()
            {
                return m_document.CreateMetadataStore();
            }

            public void Dispose()
            {
            }
        }
    }
}
