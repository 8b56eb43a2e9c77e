using System;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Image container.
	/// </summary>
	public interface IImageContainer
	{
		/// <summary>
		/// Gets the default image data. This is usually not the selected image in viewer.
		/// </summary>
		IImage5D DefaultImage { get; }

		/// <summary>
		/// Gets the image data at the index specified.
		/// </summary>
		/// <param name="index">The image index (LSM file/TimeSeriesDocument).</param>
		IImage5D GetImageAt(int index);

		/// <summary>
		/// Gets the number of images in this container.
		/// </summary>
		int ImageCount { get; }

		/// <summary>
		/// Finds the image at the specified dimension mapping 'LLLxyztc'.
		/// </summary>
		IImage5D FindMapping(string mapping);

		/// <summary>
		/// Gets the name of the file format this image container represents.
		/// </summary>
		string Compression { get; }

		/// <summary>
		/// Gets the image with the specified name or null if not found.
		/// </summary>
		IImage5D GetImage(string id);

		/// <summary>
		/// Gets the image with the specified id or null if not found.
		/// </summary>
		IImage5D GetImage(long id);

		/// <summary>
		/// Determines whether a modification is allowed. Checks for specific sub type support and filestore writability.
		/// </summary>
		/// <returns><c>true</c>, if modification allowed, <c>false</c> otherwise.</returns>
		/// <param name="modification">Modification.</param>
		bool IsModificationAllowed(Modifications modification);

		/// <summary>
		/// Gets the creation time.
		/// </summary>
		/// <value>The creation time.</value>
		DateTime CreationTime { get; }

		/// <summary>
		/// Gets the last modification time.
		/// </summary>
		/// <value>The modification time.</value>
		DateTime ModificationTime { get; }

		/// <summary>
		/// Gets the changed modification parts.
		/// </summary>
		Modifications Modifications { get; }

		/// <summary>
		/// Closes the image container.
		/// </summary>
		void Close();

		/// <summary>
		/// Gets the filename.
		/// </summary>
		/// <value>The filename.</value>
		string Filename { get; }

		/// <summary>
		/// Gets a value indicating whether image container is in read-only mode.
		/// </summary>
		/// <value><c>true</c> if this image container is in read-only mode; otherwise, <c>false</c>.</value>
		bool IsReadOnly { get; }

		/// <summary>
		/// Saves all modifications to the calnera4DImage file.
		/// </summary>
		void Save();

		/// <summary>
		/// Gets or sets the well plate.
		/// </summary>
		/// <value>The well plate.</value>
		IWellPlateDescriptor WellPlate { get; set; }
	}
}
