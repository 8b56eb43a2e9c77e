/*
 * Lockable image with metadata, attachments and sub-blocks; the metadata is replaceable.
 */
using global::Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging
{
	public interface IImageContainer : IImage, ILockable
	{
		ImageMetadataStore Metadata { get; }

		BinaryDataCollection Attachments { get; }

		ImageSubBlockCollection SubBlocks { get; }

		void SetMetadata(ImageMetadataStore metadata);
	}
}
