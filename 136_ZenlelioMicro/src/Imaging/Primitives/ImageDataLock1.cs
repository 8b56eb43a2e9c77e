/*
 * Passes image owners to the DataLock base as ISupportsUnsafeAccess. The Image2d and Image3d
 * overloads convert their arrays with Cast, and a null array is passed on as null rather than
 * throwing.
 */
using Zenlelio.Micro.Utilities;
using System.Linq;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging.Primitives
{
	/// <summary>
	/// Lock/Unlock image 2D/3D for (multithread) use
	/// </summary>
	public sealed class ImageDataLock1 : DataLock
	{
		public ImageDataLock1(params ISupportsUnsafeAccess[] owners)
			: base(owners)
		{
		}

		public ImageDataLock1(params Image2d[] owners)
			: base(owners == null ? null : owners.Cast<ISupportsUnsafeAccess>().ToArray())
		{
		}

		public ImageDataLock1(params Image3d[] owners)
			: base(owners == null ? null : owners.Cast<ISupportsUnsafeAccess>().ToArray())
		{
		}
	}
}
