using System.Drawing;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging.Codecs
{
	/// <summary>
	/// Defines a decoding parameter set.
	/// </summary>
	/// <seealso cref="Zenlelio.Micro.IXPersistable" />
	public interface IDecoderParameters : IXPersistable
	{
		/// <summary>
		/// Defines a unique decoder identifier.
		/// </summary>
		/// <returns></returns>
		ZisRawCompression GetDecoderId();

		/// <summary>
		/// Gets the target pixel type.
		/// </summary>
		/// <returns></returns>
		Zenlelio.Micro.Imaging.PixelType GetTargetPixelType();

		/// <summary>
		/// Gets the target image size.
		/// </summary>
		/// <returns></returns>
		Size GetTargetImageSize();

		/// <summary>
		/// Gets the expected target image stride.
		/// </summary>
		/// <returns></returns>
		int GetTargetImageStride();

		/// <summary>
		/// Gets the targeted valid bits in the case of Gray16 destination pixel type.
		/// </summary>
		/// <returns></returns>
		int GetTargetValidBits();
	}
}
