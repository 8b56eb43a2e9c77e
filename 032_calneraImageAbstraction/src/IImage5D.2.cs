using System;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Image5D.
	/// </summary>
	public interface IImage5D: IEquatable<IImage5D>
	{
		/// <summary>
		/// Contains the ID of the image
		/// </summary>
		string Id {get;}

		/// <summary>
		/// Gets the numerical ID of the image.
		/// </summary>
		long NumericId {get;}

		/// <summary>
		/// The name of the image.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the dimension mapping string of the image (LLSxyztc).
		/// </summary>
		string DimensionMapping {get;}

		/// <summary>
		/// Gets the image container that contains this image.
		/// </summary>
		IImageContainer Container { get; }

		/// <summary>
		/// Sets the channel settings for a certain channel.
		/// </summary>
		/// <param name="c">The channel index.</param>
		/// <param name="settings">The channel settings.</param>
		void SetChannelSettings(int c, ChannelSettings settings);

		/// <summary>
		/// Gets the channel settings for a certain channel. The settings can be null if none are available.
		/// </summary>
		/// <param name="c">The channel index.</param>
		ChannelSettings GetChannelSettings(int c);

		/// <summary>
		/// Gets a value indicating whether this ISubImage has equidistant time.
		/// </summary>
		bool HasEquidistantTime { get; }

		/// <summary>
		/// The bounds of this image in pixels.
		/// </summary>
		PixelBounds Bounds { get; }

		/// <summary>
		/// The pixel size of this image.
		/// </summary>
		PixelSize PixelSize { get; }

		/// <summary>
		/// Set the pixel size.
		/// </summary>
		/// <param name="pixelSize">The new pixel size.</param>
		void SetPixelSize(PixelSize pixelSize);

		/// <summary>
		/// Gets the pixel type of the image.
		/// </summary>
		PixelType PixelType { get; }

		/// <summary>
		/// Set the start time.
		/// </summary>
		/// <param name="dateTime">Date and time of the acquisition start respectively to the first time plane.</param>
		void SetStartTime(DateTime dateTime);

		/// <summary>
		/// Get the acquisition start time of the first frame.
		/// </summary>
		/// <returns>Date and time when the acquisition of the first frame has been started.</returns>
		DateTime GetStartTime();

		/// <summary>
		/// Sets the time stamp for a frame.
		/// </summary>
		/// <param name="t">The index of the time dimension.</param>
		/// <param name="timespan">The timespan from acquisition start to begin of this specific frame.</param>
		void SetTime(int t, TimeSpan timespan);

		/// <summary>
		/// Gets the time stamp of a time plane.
		/// </summary>
		/// <param name="t">The index of the time dimension.</param>
		/// <returns>The timespan from acquisition start to begin of this specific frame.</returns>
		TimeSpan GetTime(int t);

		/// <summary>
		/// Gets the size of Z for a specific t-dimension. Returns 1 if Z is available as one big 3D dimension.
		/// </summary>
		/// <param name="t">The T index.</param>
		int GetSizeZ(int t);

		/// <summary>
		/// Sets an equidistant time.
		/// This method is going to remove all set frame timestamps and will use the equidistant value for all time points.
		/// </summary>
		/// <param name="duration">The time span between the time points.</param>
		void SetEquidistantTime(TimeSpan duration);

		/// <summary>
		/// Returns the equidistant time or <see cref="TimeSpan.Zero"/> if no equidistant time was set for this image.
		/// </summary>
		TimeSpan GetEquidistantTime();
	}
}
