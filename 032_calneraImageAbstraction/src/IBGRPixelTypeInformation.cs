using System;

namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Fake BGR pixel type information type.
	/// Provides information about the different components of a specific BGR pixel type.
	/// </summary>
	public interface IBGRPixelTypeInformation : ICompoundPixelTypeInformation
	{
		/// <summary>
		/// Converts an aray of BGR pixels to an array of HSI pixels.
		/// </summary>
		/// <param name="bgr">The BGR input pixel array.</param>
		/// <param name="hsi">The HSI output pixel array.</param>
		void BGRtoHSI(Array bgr, Array hsi);
	}
}
