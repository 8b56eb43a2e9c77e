using calnera.ImageAbstraction;
using calnera.objectstore.styles;

namespace calnera.browser
{
    public partial class StackViewModel
    {
        private IObjectStyleEngine m_objectStyles;
        private Document m_objectStylesDocument;
        private IImage5D m_objectStylesScope;
        private bool m_objectStylesUseAnalysis;

        /// <summary>
        /// The style engine of the viewed objects (made through <see cref="ObjectStyleEngineFactory"/>
        /// on first use), set to the viewed document, scope and store; null without a document or scope.
        /// </summary>
        public IObjectStyleEngine ObjectStyles
        {
            get
            {
                var document = getDocument();
                var scope = getScope();
                if (document == null || scope == null)
                {
                    return null;
                }
                bool useAnalysis = ObjectSettings != null && ObjectSettings.UseAnalysis;
                if (m_objectStyles == null)
                {
                    m_objectStyles = ObjectStyleEngineFactory.Create();
                }
                if (!ReferenceEquals(document, m_objectStylesDocument) || !ReferenceEquals(scope, m_objectStylesScope) || useAnalysis != m_objectStylesUseAnalysis)
                {
                    m_objectStyles.SetSource(document, scope, useAnalysis);
                    m_objectStylesDocument = document;
                    m_objectStylesScope = scope;
                    m_objectStylesUseAnalysis = useAnalysis;
                }
                return m_objectStyles;
            }
        }
    }
}
