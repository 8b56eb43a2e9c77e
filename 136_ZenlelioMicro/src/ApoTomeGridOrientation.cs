/*
 * Orientation of the ApoTome grid: Horizontal (0) or Vertical (1).
 */
namespace Zenlelio.Micro
{
	public enum ApoTomeGridOrientation
	{
		Horizontal = 0,
		Vertical = 1
	}
}
