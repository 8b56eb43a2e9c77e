/*
 * Undoable command base, tagged ChangeType.DatabaseChanged, that resolves which object store a
 * command operates on. A factory injected through SetFactory takes precedence; otherwise the
 * document's store is chosen according to UseAnalysisStore. The store, commands and updater
 * helpers are all obtained from that resolved factory.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;

namespace calnera.objectstore.commands
{
	public abstract class AbstractObjectStoreCommand : UndoableCommand
	{
		protected readonly Document m_document;
		private IObjectStoreFactory m_factory;

		public AbstractObjectStoreCommand(Document document) : base(document, ChangeType.DatabaseChanged)
		{
			m_document = document;
			// Commands target the main store unless a caller switches this on.
			UseAnalysisStore = false;
		}

		public bool UseAnalysisStore { get; set; }

		public void SetFactory(IObjectStoreFactory factory)
		{
			m_factory = factory;
		}

		protected IObjectStoreFactory GetFactory()
		{
			// The fallback is looked up on every call, so changing UseAnalysisStore after
			// construction still takes effect when no factory was injected.
			return m_factory != null ? m_factory : DocumentObjectStore.GetStore(m_document, UseAnalysisStore);
		}

		protected IObjectStore GetObjectStore()
		{
			return GetFactory().CreateStore();
		}

		protected IObjectStoreCommands GetObjectStoreCommands()
		{
			return GetFactory().CreateCommands();
		}

		protected ObjectStoreUpdater GetObjectStoreUpdater()
		{
			return new ObjectStoreUpdater(GetFactory());
		}
	}
}
