/*
 * Inserts objects as children of a parent group and rejects any that would create a cycle or that
 * are already children. Afterwards it recomputes the bounds of the parent and its ancestors.
 * Execute filters the ids once and keeps only the accepted ones, and redo and undo replay the
 * insert or removal on that set. Change events are raised for every object whose bounds were
 * updated.
 */
using calnera.browser;
using System.Linq;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// Add children to a merged object or a compartment.
	/// </summary>
	public class AddChildrenCommand : AbstractMultiObjectCommand
	{
		private readonly long m_parent;
		/// <summary>
		/// Stays null until execute runs.
		/// </summary>
		private long[] m_rejected;

		public AddChildrenCommand(Document document, long parent, long[] children) : base(document)
		{
			m_parent = parent;
			this.m_instanceIds = children;
		}

		public override bool execute()
		{
			long[] affected;
			using (var store = GetObjectStore())
			using (var commands = store.CreateCommands())
			{
				var ancestors = ObjectStoreHelper.GetAncestorIds(commands, m_parent);
				// The parent is added to its own ancestor list, so a request to make the parent or
				// any of its ancestors a child is refused, since that would make the parent its
				// own descendant.
				ancestors.Add(m_parent);

				var childIds = commands.GetChildrenIds(m_parent);
				// original children cannot be children, parent cannot be descendants
				var children = m_instanceIds.Except(ancestors).Except(childIds).ToArray();

				// Example: requested [5,7,9] with parent 7, where 9 is already a child, gives
				// accepted [5] and rejected [7,9].
				m_rejected = m_instanceIds.Except(children).ToArray();
	
				// Overwriting the requested ids means redo and undo touch only accepted objects.
				m_instanceIds = children;

				commands.InsertGroupChildren(m_parent, m_instanceIds);

				// Materialized inside the using block, before the commands object is disposed.
				affected = commands.UpdateAncestorAndSelfBounds(m_parent).ToArray();
			}
			RaiseObjectsChanged(affected);

			return true;
		}

		public override string getDescription()
		{

			return "Add children to an object";
		}

		public long[] RejectedIds => m_rejected;

		public override bool redo()
		{
			long[] affected;
			using (var store = GetObjectStore())
			using (var commands = store.CreateCommands())
			{
				commands.InsertGroupChildren(m_parent, m_instanceIds);

				affected = commands.UpdateAncestorAndSelfBounds(m_parent).ToArray();
			}
			RaiseObjectsChanged(affected);
			return true;
		}

		public override bool undo()
		{
			long[] affected;
			using (var store = GetObjectStore())
			using (var commands = store.CreateCommands())
			{
				// Only the accepted ids are removed, so children that existed before execute stay
				// in place.
				commands.RemoveGroupChildren(m_parent, m_instanceIds);

				affected = commands.UpdateAncestorAndSelfBounds(m_parent).ToArray();
			}
			RaiseObjectsChanged(affected);
			return true;
		}
	}
}
