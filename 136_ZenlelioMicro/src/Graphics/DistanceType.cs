/*
 * Whether a distance is Relative (0) or Absolute (1).
 */
namespace Zenlelio.Micro.Graphics
{
	public enum DistanceType
	{
		Relative,
		Absolute
	}
}
