/*
 * Describes one modification the dialog offers: the value to apply, its display name, header and
 * message text, and flags for which option controls to show with it. ToString returns Name, so
 * lists display it.
 */
using calnera.objectstore.regionmask;

namespace calnera.objectstoreui.ui;

public class AdvancedModificationOptionItem
{
	public string Name { get; init; }

	public AdvancedObjectModification Value { get; init; }

	public string Header { get; init; } = string.Empty;


	public string Message { get; init; } = string.Empty;


	public bool IsInclusionFilterVisible { get; init; }

	public bool IsPixelsVisible { get; init; }

	public bool IsShapeVisible { get; init; }

	public bool IsSkeletonVisible { get; init; }

	public bool IsPerformPlaneWiseVisible { get; init; }

	public bool IsCreateGroupsVisible { get; init; }

	public bool IsMergeOverlappingObjectsVisible { get; init; }

	public override string ToString()
	{
		return Name;
	}
}
