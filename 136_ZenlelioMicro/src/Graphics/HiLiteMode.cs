/*
 * Highlight modes; BoundingBox is the only one and the default.
 */
namespace Zenlelio.Micro.Graphics
{
	public enum HiLiteMode
	{
		BoundingBox = 0
	}
}
