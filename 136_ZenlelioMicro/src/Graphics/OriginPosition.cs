/*
 * Origin placed at the top-left (0) or the center (1).
 */
namespace Zenlelio.Micro.Graphics
{
	public enum OriginPosition
	{
		TopLeft = 0,
		Center = 1
	}
}
