using calnera.browser;
using calnera.browser.commands;

namespace calnera.objectstore.commands
{
	///<summary>
	/// Command to change the color of objects, is undoable, but cannot be redone (after store refresh)
	///</summary>
	public class AsyncSetColorCommand : AbstractObjectCommand, IAsynchronousCommand
	{
		private long[] m_objectIds;
		private int[] m_originalColors;
		private int[] m_newColors;

		///<summary>
		/// Message handler interface, object stays valid within a command
		///</summary>
		public AsyncSetColorCommand(Document document) : base(document)
		{
			// Empty arrays let undo and redo run as a no-op before any result arrives.
			m_objectIds = new long[0];
			m_originalColors = new int[0];
			m_newColors = new int[0];
		}

		public override string getDescription()
		{
			return "Set object color";
		}

		public override bool execute()
		{
			// async thread only
			return true;
		}

		/// <summary>
		/// Only false if SetAsyncResult was given null arrays.
		/// </summary>
		public override bool canUndo()
		{
			return m_objectIds != null && m_originalColors != null && m_newColors != null;
		}

		public override bool undo()
		{
			if (canUndo())
			{
				using (var store = GetObjectStore())
				using (var commands = store.CreateCommands())
				{
					commands.SetColors(m_objectIds, m_originalColors);
					NotifyColorChanged();
				}
				return true;
			}
			return false;
		}

		public override bool redo()
		{
			if (canUndo())
			{
				using (var store = GetObjectStore())
				using (var commands = store.CreateCommands())
				{
					// Each id lines up with a colour at the same index, so all three arrays must
					// have the same length.
					commands.SetColors(m_objectIds, m_newColors);
					NotifyColorChanged();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The worker changed its own store, so calling redo applies the same colours to the
		/// main-thread store.
		/// </summary>
		public void SetAsyncResult(long[] objectIds, int[] originalColors, int[] newColors)
		{
			m_objectIds = objectIds;
			m_originalColors = originalColors;
			m_newColors = newColors;

			// also set the objects in the main thread (see ActiveObjectStore)
			redo();
		}

		private void NotifyColorChanged()
		{
			// This event is raised even when RaiseEvents is false.
			m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectModification.COLORS, m_objectIds, UseAnalysisStore));
		}
	}
}
