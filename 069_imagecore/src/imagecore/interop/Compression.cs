/*
 * Compression kinds; Other is -1, and the rest count up from zero.
 */
namespace imagecore.interop
{
	public enum Compression
	{
		None,
		Gzip,
		Jpeg,
		Rle,
		Zstd,
		Other = -1
	}
}
