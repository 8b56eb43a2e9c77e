/*
 * One item: an image document and its file name.
 */
namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockItem
	{
		ImageDocument ImageDocument { get; }

		string FileName { get; }
	}
}
