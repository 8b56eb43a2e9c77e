/*
 * Undoable command that applies one named style to several objects, or removes their styles when
 * Style is null. Execute snapshots the existing styles per object before InternalRedo writes. Undo
 * replays that snapshot object by object.
 */
using System.Linq;
using calnera.browser;

namespace calnera.objectstore.commands
{
	public class SetStyleCommand : AbstractMultiObjectCommand
	{
		public SetStyleCommand(Document document)
			: base(document)
		{
		}

		/// <summary>
		/// Stored styles read before execute, aligned by index with m_instanceIds. A null entry
		/// means the object had no style, so undo removes the style rather than setting one.
		/// </summary>
		StoredObjectStyle[] m_undoInfo;
		public string Style { get; set; }

		public override bool execute()
		{
			using (var store = GetObjectStore())
			{
				using (var cmd = store.CreateCommands())
				{
					m_undoInfo = cmd.GetObjectStyles(m_instanceIds).ToArray();
					InternalRedo(cmd);
					RaiseObjectsChanged(ObjectModification.Style);
				}
			}
			return true;
		}

		public override bool redo()
		{
			using (var store = GetObjectStore())
			{
				using (var cmd = store.CreateCommands())
				{
					InternalRedo(cmd);
					RaiseObjectsChanged(ObjectModification.Style);
				}
			}
			return true;
		}

		void InternalRedo(IObjectStoreCommands cmd)
		{
			if (Style == null)
			{
				for (int i = 0; i < m_instanceIds.Length; i++)
					cmd.RemoveObjectStyle(m_instanceIds[i]);
			}
			else
			{
				for (int i = 0; i < m_instanceIds.Length; i++)
					cmd.SetObjectStyle(m_instanceIds[i], Style);
			}
		}

		public override bool undo()
		{
			using (var store = GetObjectStore())
			{
				using (var cmd = store.CreateCommands())
				{
					for (int i = 0; i < m_instanceIds.Length; i++)
					{
						if (m_undoInfo[i] == null)
							cmd.RemoveObjectStyle(m_instanceIds[i]);
						else
							cmd.SetObjectStyle(m_instanceIds[i], m_undoInfo[i].Style);
					}
					RaiseObjectsChanged(ObjectModification.Style);
				}
			}
			return true;
		}

		public override string getDescription()
		{
			// The description follows the current Style, so it changes if Style is reassigned
			// after execute.
			if (Style != null)
				return "Set object style";
			else
				return "Remove object style";
		}
	}
}
