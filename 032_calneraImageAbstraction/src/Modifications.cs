namespace calnera.ImageAbstraction
{
	using System;

	/// <summary>
	/// Image container modifications.
	/// </summary>
	[Flags]
	public enum Modifications : long
	{
		/// <summary>
		/// No changes.
		/// </summary>
		None = 0L,
		/// <summary>
		/// The image data changed.
		/// </summary>
		ImageData = 1L << 0,
		/// <summary>
		/// The pixel size of one or more images or it's dimensions changed.
		/// </summary>
		PixelSize = 1L << 1,
		/// <summary>
		/// The channel settings changed.
		/// </summary>
		ChannelSettings = 1L << 2,
		/// <summary>
		/// The metadata has been changed.
		/// </summary>
		Metadata = 1L << 3,
		/// <summary>
		/// Objects changed.
		/// </summary>
		Objects = 1L << 4,
		/// <summary>
		/// C size changed.
		/// </summary>
		SizeC = 1L << 5,
		/// <summary>
		/// Z size changed.
		/// </summary>
		SizeZ = 1L << 6,
		/// <summary>
		/// T size changed.
		/// </summary>
		SizeT = 1L << 7,
		/// <summary>
		/// S size changed.
		/// </summary>
		SizeS = 1L << 8,
		/// <summary>
		/// Image structure changed (combines <see cref="SizeS"/>|<see cref="SizeC"/>|<see cref="SizeT"/>|<see cref="SizeZ"/>).
		/// </summary>
		Structure = 0x01e0,
		/// <summary>
		/// Times changed.
		/// </summary>
		Timestamps = 1L << 9,
		/// <summary>
		/// Audit trail entry has been added.
		/// </summary>
		AuditTrail = 1L << 10,
		/// <summary>
		/// The well plate.
		/// </summary>
		WellPlateSetup = 1L << 11,
		/// <summary>
		/// Image XY Offset changed
		/// </summary>
		OffsetXY = 1L << 12,
		Resolution = 1L << 13,
		Element = 1L << 14,
		ImplementationDetails = 1L << 15,
		UsePlanesReader = 1L << 16,
		/// <summary>
		/// The pixel data of an image is written.
		/// </summary>
		Pixel = ImageData,
		/// <summary>
		/// The pixels of the source channels are replaced.
		/// </summary>
		ModifySourceChannels = ImageData,
		/// <summary>
		/// Channels are added to the source images.
		/// </summary>
		ModifySourceImages = SizeC,
		/// <summary>
		/// An image set (scene) is added.
		/// </summary>
		AddImageSet = SizeS,
		Bounds = PixelSize, PixelUnit = PixelSize, Scaling = PixelSize, ImageSets = SizeS, AnnotationsModification = Objects, ClassesModification = Objects, RegionsModification = Objects, Location = OffsetXY, ImageProcessing = ImageData, ImageOperation = SizeS, // the names the data transformation (007) and volume fusion (131) use
		ObjectTrackLayoutState = Objects, ObjectFeatureState = Objects, // the object store states the track editor (077) covers
		ObjectOverride = Objects, ObjectModification = Objects, // the object changes the AI trainings (006) ask for
		Scribble = Objects, WriteDefaultZStack = Objects, Modification = Objects, // the training annotations and object edits the machine-learning palette (091) asks for

	}
}
