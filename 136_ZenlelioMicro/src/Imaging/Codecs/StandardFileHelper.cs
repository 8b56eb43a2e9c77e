/*
 * Lists the file extensions of the standard raster formats with their descriptions and tells
 * whether an extension or an image document belongs to TIFF. The TIFF test uses the same array
 * that appears in the format list.
 */
using System;
using Zenlelio.Micro.Imaging.Document;

namespace Zenlelio.Micro.Imaging.Codecs
{
	internal static class StandardFileHelper
	{
		internal static readonly Tuple<string, string[]>[] ExtensionsByDescription;

		private static readonly string[] TiffExtensions;

		static StandardFileHelper()
		{
			TiffExtensions = new string[2] { "tif", "tiff" };
			ExtensionsByDescription = new Tuple<string, string[]>[7]
			{
				Tuple.Create("JPEG files", new string[2] { "jpg", "jpeg" }),
				Tuple.Create("Portable Network Graphics", new string[1] { "png" }),
				Tuple.Create("Tagged Image Files", TiffExtensions),
				Tuple.Create("Windows Bitmap", new string[1] { "bmp" }),
				Tuple.Create("Graphics Interchange File format", new string[1] { "gif" }),
				Tuple.Create("Windows media(HD)photo", new string[1] { "wmp" }),
				Tuple.Create("JPEG XR", new string[1] { "wdp" })
			};
		}

		/// <summary>
		/// Throws on a null document. A document without a storage item is not TIFF.
		/// </summary>
		public static bool IsTiffImage(this ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				throw new ArgumentNullException("imageDocument");
			}
			string fileExtension = imageDocument.StorageItem?.Extension.TrimStart('.');
			return fileExtension.IsTiffExtension();
		}

		/// <summary>
		/// Matching ignores case and accepts an optional leading dot, so "TIF" and ".tiff" both
		/// match. Null or empty gives false.
		/// </summary>
		public static bool IsTiffExtension(this string fileExtension)
		{
			if (!string.IsNullOrEmpty(fileExtension))
			{
				string[] tiffExtensions = TiffExtensions;
				foreach (string item in tiffExtensions)
				{
					if (fileExtension.Equals(item, StringComparison.OrdinalIgnoreCase) || fileExtension.Equals("." + item, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
