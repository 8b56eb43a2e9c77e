/*
 * Reuses AddChildrenCommand's filtering, insert, undo and redo unchanged and only replaces the
 * description shown for compartments.
 */
using calnera.browser;

namespace calnera.objectstore.commands
{
	/// <summary>
	/// Specialization of AddChildrenCommand for Compartments
	/// </summary>
	public class AddCompartmentChildrenCommand : AddChildrenCommand
	{
		public AddCompartmentChildrenCommand(Document document, long parent, long[] children) : base(document, parent, children)
		{
		}

		public override string getDescription()
		{
			return "Add objects to a compartment";
		}
	}
}
