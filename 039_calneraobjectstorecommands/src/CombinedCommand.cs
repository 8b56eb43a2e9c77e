using calnera.browser;
using calnera.browser.commands;
using System.Linq;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// Message handler, object becomes invalid after execution, message handler is also the undo/redo command
	/// </summary>
	public class CombinedCommand : UndoableCommand
	{
		private readonly string m_description;
		private readonly UndoableCommand[] m_commands;

		/// <summary>
		/// The combined change type is the OR of all inner change types.
		/// </summary>
		public CombinedCommand(Document document, string description, params UndoableCommand[] innerCommands)
			: base(document, GetChangeType(innerCommands))
		{
			m_description = description;
			m_commands = innerCommands;
		}

		public override bool execute()
		{
			for(int i = 0; i < m_commands.Length; i++)
			{
				// Stops at the first failure and undoes the commands that already succeeded, last
				// to first.
				if(!m_commands[i].execute()) return UndoFirst(i);
			}
			return true;
		}

		public override bool redo()
		{
			for (int i = 0; i < m_commands.Length; i++)
			{
				if (!m_commands[i].redo()) return UndoFirst(i);
			}
			return true;
		}

		public override bool undo()
		{
			// Undo runs in reverse order so that later commands are undone before the ones they
			// depend on.
			foreach(var c in Enumerable.Reverse(m_commands))
			{
				if(!c.undo()) return false;
			}
			return true;
		}

		private bool UndoFirst(int count)
		{
			for(int i = count - 1; i >= 0; i--)
			{
				m_commands[i].undo();
			}
			return false;
		}

		public override string getDescription()
		{
			return m_description;
		}

		private static ChangeType GetChangeType(UndoableCommand[] commands)
		{
			ChangeType result = ChangeType.None;
			foreach(var c in commands)
			{
				result |= c.ChangeType;
			}
			return result;
		}

	}
}
