/*
 * Index numbering starting at zero (0) or one (1).
 */
namespace Zenlelio.Micro.Imaging
{
	public enum IndexingMode
	{
		ZeroBased = 0,
		OneBased = 1
	}
}
