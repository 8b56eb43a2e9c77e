/*
 * Init flags; All (0xE7B) omits KeepExistingData and bit 0x4, AllButNoContent drops Pixels, and
 * Metadata is MetadataCore|MetadataSubBlocks.
 */
using global::System;

namespace Zenlelio.Micro.Imaging
{
	[Flags]
	public enum ImageInitializeModes
	{
		None = 0x0,
		Bounds = 0x1,
		SubBlocks = 0x2,
		Pixels = 0x8,
		MetadataNodes = 0x10,
		Attachments = 0x20,
		AllResolutions = 0x40,
		All = 0xE7B,
		AllButNoContent = 0xE73,
		KeepExistingData = 0x100,
		Masks = 0x200,
		MetadataCore = 0x400,
		MetadataSubBlocks = 0x800,
		Metadata = 0xC00
	}
}
