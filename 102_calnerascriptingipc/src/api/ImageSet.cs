using System;
using calnera.ImageAbstraction;
using TeltaTec.Scripting;

#nullable enable
namespace calnera.scripting.ipc.api
{
	[ScriptingType("calnera_core.ImageSet")]
	[ScriptingDoc("This type represents an image set of a document: a stack of images with up to " +
		"five dimensions (x, y, z, time and channel).")]
	[ScriptingTypeWrapper(typeof(IImage5D), typeof(ImageSetTypeDescriptorForNullValue))]
	public class ImageSet : IScriptingTypeWrapper
	{
		[ScriptingDoc("Constant for the pixel type unsigned 8 bit.")]
		public static int PIXELTYPE_UINT8 = (int)PixelType.UInt8;

		[ScriptingDoc("Constant for the pixel type unsigned 16 bit.")]
		public static int PIXELTYPE_UINT16 = (int)PixelType.UInt16;

		[ScriptingDoc("Constant for the pixel type unsigned 32 bit.")]
		public static int PIXELTYPE_UINT32 = (int)PixelType.UInt32;

		[ScriptingDoc("Constant for the pixel type 32 bit floating point.")]
		public static int PIXELTYPE_FLOAT32 = (int)PixelType.Float32;

		private readonly IImage5D image;

		[ScriptingIgnore]
		public ImageSet(IImage5D image)
		{
			this.image = image;
		}

		[ScriptingDoc("Returns the id of this image set, unique within its document.\r\n" +
			"\r\n" +
			":return: The image set id")]
		public string get_id() => image.Id;

		[ScriptingDoc("Returns the name of this image set.\r\n" +
			"\r\n" +
			":return: The image set name")]
		public string get_name() => image.Name;

		[ScriptingDoc("Returns the pixel type of this image set, one of the PIXELTYPE constants.\r\n" +
			"\r\n" +
			":return: The pixel type")]
		public int get_pixel_type() => (int)image.PixelType;

		[ScriptingDoc("Returns the size of this image set in x (width in pixels).")]
		public int get_size_x() => image.Bounds.SizeX;

		[ScriptingDoc("Returns the size of this image set in y (height in pixels).")]
		public int get_size_y() => image.Bounds.SizeY;

		[ScriptingDoc("Returns the number of z slices of this image set.")]
		public int get_size_z() => image.Bounds.SizeZ;

		[ScriptingDoc("Returns the number of time points of this image set.")]
		public int get_size_t() => image.Bounds.SizeT;

		[ScriptingDoc("Returns the number of channels of this image set.")]
		public int get_size_c() => image.Bounds.SizeC;

		#region IScriptingTypeWrapper
		/// <summary>
		/// The image set is never replaced under the wrapper, so it is not invalidated.
		/// </summary>
		public event Action<IScriptingTypeWrapper> InvalidateWrapper { add { } remove { } }

		object IScriptingTypeWrapper.Unwrap()
		{
			return image;
		}
		#endregion // IScriptingTypeWrapper
	}
}
