/*
 * One inclusion size filter choice, shown through ToString as its Name, with a flag that enables
 * the size entry.
 */
namespace calnera.objectstoreui.ui;

public class InclusionSizeFilterOptionItem
{
	public string Name { get; init; }

	public bool IsInclusionSizeEnabled { get; init; }

	public override string ToString()
	{
		return Name;
	}
}
