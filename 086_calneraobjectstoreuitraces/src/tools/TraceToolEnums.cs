/*
 * Defines select and draw tool modes and named pick proximity sizes.
 */
namespace calnera.objectstoreui.traces.tools
{
	public enum ToolMode
	{
		Select, /* = 0 */
		Draw    /* = 1 */
	}

	public enum PickProximityValue
	{
		Auto = 0,
		Small = 2,
		Medium = 20,
		Large = 100,
	}
}
