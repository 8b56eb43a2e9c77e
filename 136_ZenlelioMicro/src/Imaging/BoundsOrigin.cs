/*
 * Bounds given as Absolute (0) or Relative (1).
 */
namespace Zenlelio.Micro.Imaging
{
	public enum BoundsOrigin
	{
		Absolute = 0,
		Relative = 1
	}
}
