using Microsoft.Extensions.Logging;
using calnera.browser;
using calnera.objectstore.geometry;
using calnera.objectstore.commands.intern;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.objectstore.styles;
using calnera.ImageAbstraction;
using calnera.browser.commands;

namespace calnera.objectstore.commands.intern;

/// <summary>
/// Command to create an interpolated segment with an user defined name
/// </summary>
class CreateSegmentWithInterpolationCommand : AbstractDeleteObjectCommand, IAsynchronousCommand
{
	#region ctor

	public CreateSegmentWithInterpolationCommand(Document document)
	  : base(document)
	{
	}

	#endregion

    #region properties

    /// <summary>
    /// Gets or sets the command for the style rule.
    /// </summary>
    /// <value>
    /// The style rule command.
    /// </value>
    public UndoableCommand StyleRuleCommand { get; set; }

    /// <summary>
    /// The description of this command, returned by getDescription.
    /// </summary>
    public string Description { get; set; }
    #endregion

	#region overrides

	/// <summary>
	/// Executes this instance.
	/// </summary>
	/// <returns></returns>
	public override bool execute()
	{
		return true;
	}

	/// <summary>
	/// revert/undo the segment creation
	/// </summary>
	/// <returns></returns>
	public override bool undo()
	{
		// Undo this first
		if (StyleRuleCommand != null)
		{
			//check for errors and return if failed
			if (!StyleRuleCommand.undo()) return false;
		}

        DeleteStorageObjects();
        return true;
	}

	/// <summary>
	/// redo the segmentation
	/// </summary>
	/// <returns></returns>
	public override bool redo()
	{
		RestoreStorageObjects();

		//restore style rule
		return StyleRuleCommand?.redo() ?? true;
	}

	/// <summary>
	/// Gets the description.
	/// </summary>
	/// <returns></returns>
	public override string getDescription()
	{
		// Used when no description was set, and picks the plural for more than one id.
		return Description ?? (ObjectIds.Length > 1 ? "New segments" : "New segment");
	}
	#endregion
}
