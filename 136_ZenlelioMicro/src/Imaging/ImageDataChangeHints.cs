/*
 * Change-hint flags; Measurement is Layers plus unnamed 0x10, All spans 0x1F, and
 * PreviewFileContent includes PreviewBounds.
 */
using global::System;

namespace Zenlelio.Micro.Imaging
{
	[Flags]
	public enum ImageDataChangeHints
	{
		None = 0,
		Metadata = 1,
		Bounds = 2,
		Pixels = 4,
		Layers = 8,
		Measurement = 0x18,
		All = 0x1F,
		PreviewBounds = 0x1000,
		PreviewFileContent = 0x3000,
		Incremental = 0x4000,
		ActiveSubBlockMetadata = 0x8000,
		Attachments = 0x10000
	}
}
