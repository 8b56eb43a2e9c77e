using System;

namespace calnera.browser
{
    public partial class StackViewModel : IDisposable
    {
        /// <summary>
        /// Shows the document's default scope in a view model of no viewer (a preview's): the
        /// view model then answers the document itself.
        /// </summary>
        public override void setDocument(Document document)
        {
            base.setDocument(document);
            setScope(document?.ImageContainer?.DefaultImage);
        }

        public void Dispose()
        {
            Free();
            setDocument(null);
        }
    }
}
