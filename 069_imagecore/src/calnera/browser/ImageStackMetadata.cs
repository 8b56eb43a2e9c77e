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

		/// <summary>
		/// A factory of metadata stores of the image stack; each store it creates is disposed by
		/// its user.
		/// </summary>
		public static IMetadataStoreFactory CreateMetadataStoreFactory(this ImageStackPtr stack)
		{
			return new MetadataStoreFactory(stack);
		}

		private sealed class MetadataStoreFactory : IMetadataStoreFactory
		{
			private readonly ImageStackPtr m_stack;

			public MetadataStoreFactory(ImageStackPtr stack)
			{
				m_stack = stack;
			}

			public IMetadataStore Create()
			{
				return new NativeMetadataStore(m_stack);
			}

			public void Dispose()
			{
			}
		}
	}
}
