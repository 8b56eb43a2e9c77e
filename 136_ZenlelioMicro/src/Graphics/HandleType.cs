/*
 * Handle positions clockwise from NorthWest (1) to West (8), plus None and Center.
 */
using global::System.ComponentModel;

namespace Zenlelio.Micro.Graphics
{
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public enum HandleType
	{
		None = 0,
		NorthWest = 1,
		North = 2,
		NorthEast = 3,
		East = 4,
		SouthEast = 5,
		South = 6,
		SouthWest = 7,
		West = 8,
		Center = 9
	}
}
