/*
 * Undoable command that gives every selected object the same name. Execute first records each
 * object's current name, then applies ObjectName to all ids in one call. Redo reapplies
 * ObjectName, and undo writes the recorded names back by position. Each step opens the store and
 * its command interface only for the change, then raises a name-change notification.
 */
using calnera.browser;

namespace calnera.objectstore.commands
{
	public class RenameObjectsCommand : AbstractMultiObjectCommand
	{
		public RenameObjectsCommand(Document document) : base(document)
		{
		}

		public string ObjectName { get; set; }
		/// <summary>
		/// Names from before execute, in the same order as m_instanceIds, so undo can pair each id
		/// with its own name. Only execute fills this array.
		/// </summary>
		private string[] m_oldNames;

		public override bool execute()
		{
			// An unset or empty id list skips the store entirely and reports success.
			if (m_instanceIds == null || m_instanceIds.Length==0)
				return true; // nothing to do

			m_oldNames = new string[m_instanceIds.Length];
			using (var store = GetObjectStore())
			{
				using (var cmd = store.CreateCommands())
				{
					// store names to be able to undo
					for (int i = 0; i < m_instanceIds.Length; i++)
					{
						StorageObject so = cmd.GetObject(m_instanceIds[i]);
						m_oldNames[i] = so.Name;
					}
					// rename all objects
					cmd.SetName(m_instanceIds, ObjectName);
				}
			}
			RaiseObjectsChanged(ObjectModification.Name);
			return true;
		}

		public override bool redo()
		{
			if (m_instanceIds == null || m_instanceIds.Length == 0)
				return true; // nothing to do

			using (var store = GetObjectStore())
			{
				using (var cmd = store.CreateCommands())
				{
					// rename all objects
					cmd.SetName(m_instanceIds, ObjectName);
				}
			}
			RaiseObjectsChanged(ObjectModification.Name);
			return true;
		}

		public override bool undo()
		{
			if (m_instanceIds == null || m_instanceIds.Length == 0)
				return true; // nothing to do

			using (var store = GetObjectStore())
			{
				using (var cmd = store.CreateCommands())
				{
					for (int i = 0; i < m_instanceIds.Length; i++)
					{
						// rename all objects
						cmd.SetNames(m_instanceIds, m_oldNames);
					}
				}
			}
			RaiseObjectsChanged(ObjectModification.Name);
			return true;
		}
		
		public override string getDescription()
		{
			if (m_instanceIds != null && m_instanceIds.Length > 1)
				return "Rename objects";
			return "Rename object";
		}
	}
}
