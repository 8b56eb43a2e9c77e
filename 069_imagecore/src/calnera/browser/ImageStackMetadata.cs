using imagecore.metadata;

namespace calnera.browser
{
	public static class ImageStackMetadata
	{
		/// <summary>
		/// Opens the metadata store of the image stack; dispose it when done.
		/// </summary>
		public static IMetadataStore CreateMetadataStore(this ImageStackPtr stack)
		{
			return new NativeMetadataStore(stack);
		}
	}
}
