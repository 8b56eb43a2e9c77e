/*
 * Disposable factory that creates IMetadataStore instances.
 */
using System;

namespace imagecore.metadata
{
	public interface IMetadataStoreFactory : IDisposable
	{
		IMetadataStore Create();
	}
}
