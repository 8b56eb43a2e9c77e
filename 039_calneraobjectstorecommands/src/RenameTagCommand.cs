using calnera.browser;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// Provides a way to rename existing tags.
	/// </summary>
	public class RenameTagCommand : AbstractObjectStoreCommand
	{
		#region fields
		readonly ScopeID m_scopeId;
		readonly string m_oldName;
		readonly string m_newName;
		#endregion

		/// <summary>
		/// Constructs a new rename tag command.
		/// </summary>
		/// <param name="document">the document containing the tag</param>
		/// <param name="scopeId">the scope containing the tag</param>
		/// <param name="oldName">the current name of the tag</param>
		/// <param name="newName">the desired new name</param>
		public RenameTagCommand(Document document, ScopeID scopeId, string oldName, string newName)
			: base(document)
		{
			m_scopeId = scopeId;
			m_oldName = oldName;
			m_newName = newName;
		}

		/// <summary>
		/// Renaming in the analysis store does not mark the document as modified.
		/// </summary>
		public override bool IsModifying
		{
			get
			{
				return !UseAnalysisStore;
			}
		}

		#region command overrides

		/// <summary>
		/// Executes the command
		/// </summary>
		/// <returns>true if the command is executed successfully, false otherwise</returns>
		public override bool execute()
		{
			return RenameCore(m_oldName, m_newName);
		}

		/// <summary>
		/// Redoes the command after it had been undone.
		/// </summary>
		/// <returns>true if the command is executed successfully, false otherwise</returns>
		public override bool redo()
		{
			return RenameCore(m_oldName, m_newName);
		}

		/// <summary>
		/// Undoes the command
		/// </summary>
		/// <returns>true if the command is executed successfully, false otherwise</returns>
		public override bool undo()
		{
			return RenameCore(m_newName, m_oldName);
		}

		/// <summary>
		/// returns a longer description of the command
		/// </summary>
		/// <returns>a longer command description</returns>
		public override string getDescription()
		{
			return "Rename tag";
		}
		#endregion

		#region helpers
		/// <summary>
		/// Shared by all three directions; undo simply swaps the arguments. Returns false on null
		/// names or when the target name is already taken in the scope.
		/// </summary>
		bool RenameCore(string oldName, string newName)
		{
			if (oldName == null || newName == null)
				return false;
			if (oldName == newName)
				return true;
			using (var commands = GetObjectStoreCommands())
			{
				// Checked before the lookup of the old name so an existing tag is never
				// overwritten or merged.
				long? existingId = commands.FindTag(newName, m_scopeId);
				if (existingId != null)
					return false; // cannot rename to name that already exists!
				long? id = commands.FindTag(oldName, m_scopeId);
				// A missing source tag counts as success rather than failure.
				if (id == null)
					return true;// nothing to do - this probably means that undo and redo were invoked in sequence without executing the command in between
				commands.SetTagName(id.Value, newName);
			}
			// Both events are raised only after the commands object is disposed, so listeners see
			// the renamed tag.
			m_document.RaiseObjectChanged(ObjectEventArgs.Reset(ObjectModification.Tag, UseAnalysisStore));
			m_document.RaiseObjectTagChanged(new ObjectTagArgs(UseAnalysisStore));
			return true;
		}
		#endregion
	}
}
