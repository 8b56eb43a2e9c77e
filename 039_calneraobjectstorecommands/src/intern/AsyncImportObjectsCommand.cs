using Microsoft.Extensions.Logging;
using calnera.browser;
using calnera.objectstore.commands.intern;
using calnera.objectstore.features;
using calnera.browser.commands;
using calnera.objectstore.styles;
using calnera.ImageAbstraction;

namespace calnera.objectstore.commands.intern;

/// <summary>
/// Command to import objects into a document or analysis store
/// </summary>
class AsyncImportObjectsCommand : AbstractDeleteObjectCommand, IAsynchronousCommand
{
	#region ctor

	public AsyncImportObjectsCommand(Document document)
	  : base(document)
	{
	}

	#endregion

	#region methods

	/// <summary>
	/// Executes this instance.
	/// </summary>
	/// <returns></returns>
	public override bool execute()
	{
		// Nothing happens here; the job fills in the ids after the command is on the stack.
		return true;
	}

	/// <summary>
	/// revert/undo the import
	/// </summary>
	/// <returns></returns>
	public override bool undo()
	{
        // Undo deletes the imported objects and redo restores them, both based on the ids the job
        // set.
        DeleteStorageObjects();
        return true;
	}

	/// <summary>
	/// redo the import
	/// </summary>
	/// <returns></returns>
	public override bool redo()
	{
		RestoreStorageObjects();
		return true;
	}

	/// <summary>
	/// Gets the description.
	/// </summary>
	/// <returns></returns>
	public override string getDescription()
	{
        if (UseAnalysisStore)
        {
            return "Import Objects to Analysis";
        }
        else
        {
            return "Import Objects to Document";
        }
	}

	#endregion
}
