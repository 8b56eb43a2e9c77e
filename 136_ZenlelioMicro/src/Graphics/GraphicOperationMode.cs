/*
 * Whether graphics are being drawn (0) or edited (1).
 */
namespace Zenlelio.Micro.Graphics
{
	public enum GraphicOperationMode
	{
		DrawGraphics = 0,
		EditGraphics = 1
	}
}
