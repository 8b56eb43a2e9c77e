/*
 * Slice rendering choices numbered 0 to 4, with None as the default value.
 */
namespace calnera.eveviewer
{
	public enum SliceRenderMode
	{
		None = 0,
		TexturedOpaque = 1,
		TexturedBinary = 2,
		TexturedTransparent = 3,
		ColoredTransparent = 4,
	}
}
