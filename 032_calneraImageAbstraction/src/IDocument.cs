/*
 * Pairs a document's file path with the image container it exposes.
 */
namespace calnera.ImageAbstraction
{
	public interface IDocument
	{
		IImageContainer ImageContainer { get; }
		public string FilePath { get; }
	}
}
