using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Vision.Wpf.Controls.Parts {
	public class FileType {
		public FileType (string name, params string[] extensions) {
			Name = name;
			Extensions = extensions;
		}

		public string [] Extensions { get; }

		/// <summary>
		/// Gets the name of the type (e.g. "Json Files")
		/// </summary>
		public string Name { get; }


		/// <summary>
		/// Gets the name of this type formatted as a file filter
		/// </summary>
		/// <returns></returns>
		public string AsFilter () {
			// For example, Name "Images" with the extensions "png" and "jpg" gives
			// "Images|*.png;*.jpg". Extensions are given without the dot.
			return Name + "|" + string.Join (";", Extensions.Select (x => "*." + x));
		}

		/// <summary>
		/// Gets a string to be used as filter in a FileDialog
		/// </summary>
		/// <param name="fileTypes"></param>
		/// <returns>
		/// The generated filter or "All Files|*.*" if the collection does not contain any item.
		/// </returns>
		public static string AsFilter (IEnumerable<FileType> fileTypes) {
			if (fileTypes is null) {
				return $"All Files|*.*";
			}
			string result = string.Join ("|", fileTypes.Select (x => x.AsFilter ()));

			if (string.IsNullOrEmpty (result)) {
				return $"All Files|*.*";
			}
			// An "All Files" entry is always appended last, so the index of "All Files" is the
			// count of types plus one.
			return result + $"|All Files|*.*";
		}

		/// <summary>
		/// Gets the file filter index of the given filename matching one file type from the given collection.
		/// </summary>
		/// <param name="targetFilename"></param>
		/// <param name="fileTypes"></param>
		public static int GetFilterIndex (string targetFilename, IEnumerable<FileType> fileTypes) {
			if (fileTypes is null || !fileTypes.Any ()) {
				return 1;
			}

			// The extension is lowercased, but it is compared against the stored extensions with
			// their case unchanged. A stored "PNG" will therefore never match.
			string currentExtension = Path.GetExtension (targetFilename).Replace (".", string.Empty).ToLower ();

			int position = 1;
			foreach (var fileType in fileTypes) {
				if (fileType.Extensions.Contains (currentExtension)) {
					return position;
				}
				position++;
			}
			return 1;
		}
	}
}
