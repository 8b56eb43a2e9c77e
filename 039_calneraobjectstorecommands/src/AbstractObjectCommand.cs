/*
 * Base class for commands that change objects in a document's object store. It counts as modifying
 * and needs the image container's permission for object changes only when it works on the main
 * store; on the analysis store it can always execute. Subclasses report their results through the
 * Raise helpers, which wrap object ids or tag changes in event args sent through the document.
 * Every helper first checks RaiseEvents, so setting it to false silences all of them. Each event
 * carries UseAnalysisStore so listeners can tell which store changed.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using System;

namespace calnera.objectstore.commands
{
	public abstract class AbstractObjectCommand : AbstractObjectStoreCommand
	{
		/// <summary>
		/// Readonly and set to true by the constructor, so IsModifying depends only on
		/// UseAnalysisStore.
		/// </summary>
		protected readonly bool m_isModifying;
		public const long INVALID_ID = 0;

		private bool m_raiseEvents = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public AbstractObjectCommand(Document document) : base(document)
		{
			m_isModifying = true;
		}

		/// <summary>
		/// For example, UseAnalysisStore = true gives false here even though m_isModifying is true.
		/// </summary>
		public override bool IsModifying => m_isModifying && !UseAnalysisStore;

		public override bool canExecute()
		{
			if (UseAnalysisStore)
			{
				return true;
			}
			// Main-store commands are allowed only while the document's image container permits
			// Modifications.Objects.
			return ExecutionContext.getDocument().ImageContainer.IsModificationAllowed(Modifications.Objects);
		}

		public bool RaiseEvents
		{
			get { return m_raiseEvents; }
			set { m_raiseEvents = value; }
		}

		protected void RaiseObjectAdded(long objectId)
		{
			if (m_raiseEvents)
				m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Added, objectId, UseAnalysisStore));
		}

		protected void RaiseObjectsAdded(long[] objectIds)
		{
			if (m_raiseEvents)
				m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Added, objectIds, UseAnalysisStore));
		}

		protected void RaiseObjectChanged(long objectId)
		{
			if (m_raiseEvents)
				m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Modified, objectId, UseAnalysisStore));
		}

		protected void RaiseObjectsChanged(long[] objectIds)
		{
			if (m_raiseEvents)
				m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Modified, objectIds, UseAnalysisStore));
		}

		protected void RaiseObjectsChanged(long[] objectIds, ObjectModification modification)
		{
			if (m_raiseEvents)
				m_document.RaiseObjectChanged(new ObjectEventArgs(modification, objectIds, UseAnalysisStore));
		}

		protected void RaiseObjectRemoved(long objectId)
		{
			if (m_raiseEvents)
				m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Removed, objectId, UseAnalysisStore));
		}

		protected void RaiseObjectsRemoved(long[] objectIds)
		{
			if (m_raiseEvents)
				m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Removed, objectIds, UseAnalysisStore));
		}

		protected void RaiseTagsChanged()
		{
			if (m_raiseEvents)
				m_document.RaiseObjectTagChanged(new ObjectTagArgs(UseAnalysisStore));
		}

		protected void RaiseTagsChanged(bool condition)
		{
			// Both operands are bool, so the non-short-circuit & gives the same result as &&: the
			// event is raised only when events are enabled and condition is true.
			if (m_raiseEvents & condition)
				m_document.RaiseObjectTagChanged(new ObjectTagArgs(UseAnalysisStore));
		}


		protected void RaiseTagsChanged(Func<bool> condition)
		{
			// The delegate is evaluated only when events are enabled; a null delegate suppresses
			// the event.
			if (m_raiseEvents && condition != null && condition())
				m_document.RaiseObjectTagChanged(new ObjectTagArgs(UseAnalysisStore));
		}
	}
}
