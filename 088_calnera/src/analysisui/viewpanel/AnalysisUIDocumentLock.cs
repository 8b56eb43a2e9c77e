/*
 * Immutable pair of a viewer document lock and the operation adapter it belongs to, set once in
 * the constructor and exposed through read-only properties.
 */
using calnera.analysis.core;
using calnera.browser;

namespace calnera.analysisui.viewpanel
{
	class AnalysisUIDocumentLock
	{
		private ViewerDocumentLock m_documentLock;
		private	OperationAdapter m_operationAdapter;

		public AnalysisUIDocumentLock( ViewerDocumentLock documentLock, OperationAdapter operationAdapter )
		{
			m_documentLock = documentLock;
			m_operationAdapter = operationAdapter;
		}

		public ViewerDocumentLock ViewerDocumentLock
		{
			get { return m_documentLock; }
		}

		public OperationAdapter Operation
		{
			get { return m_operationAdapter; }
		}
	}
}
