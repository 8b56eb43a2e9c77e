/*
 * Document combining several image documents appended by file name and addressed by int index for
 * loading and reloading; the least recently used ones can be evicted. Items, replaceable metadata
 * and a transient property bag are exposed.
 */
using global::Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Imaging
{
	public interface IMultiBlockImageDocument : INotifyWeakPropertyChanged, global::System.ComponentModel.INotifyPropertyChanged, INotifyOnlyWeakPropertyChanged
	{
		WeakReadOnlyObservableCollection<IMultiBlockItem> MultiBlockItems { get; }

		IMultiBlockImageMetadata Metadata { get; }

		IPropertyBag TransientPropertyStore { get; }

		int AppendDocument(string fileName);

		int AppendDocumentIfNotAlreadyPresent(string fileName);

		void ReloadImageDocumentIfNeeded(int index);

		void EnsureLoaded(int index);

		void EvictLeastRecentlyUsedDocuments();

		void SetMetadata(IMultiBlockImageMetadata newMetadata);
	}
}
