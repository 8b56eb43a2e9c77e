/*
 * Hands out separate 2D reader, 2D writer and RGB reader accessors.
 */
namespace calnera.ImageAbstraction
{
	public interface IPixelAccessorFactory
	{
		IPixelReader2D GetReader();
		IPixelWriter2D GetWriter();
		IPixelReaderRGB GetReaderRgb();
	}
}
