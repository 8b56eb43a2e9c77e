/*
 * Edit permission levels from NoEdit (0) to All (4); these are not flags.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum GraphicEditFlags
	{
		NoEdit = 0,
		ChangeGraphicsOnly = 1,
		MoveOnly = 2,
		ResizeOnly = 3,
		All = 4
	}
}
