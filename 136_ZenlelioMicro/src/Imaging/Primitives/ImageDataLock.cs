/*
 * Acts as a scoped access guard. The constructors call BeginAccess on one image or an array of 2D
 * or 3D images and skip nulls. Dispose calls EndAccess on the same images, so it pairs naturally
 * with a using block.
 */
using System;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Imaging.Primitives
{
	/// <summary>
	/// Lock/Unlock image for (multithread) use
	/// </summary>
	public sealed class ImageDataLock : IDisposable
	{
		Image2d[] images2D;
		Image3d[] images3D;

		Image2d image2D;
		Image3d image3D;

		public ImageDataLock(Image2d image)
		{
			if (image != null)
			{
				this.image2D = image;
				image.BeginAccess();
			}
		}

		public ImageDataLock(params Image2d[] images)
		{
			if (images != null)
			{
				// The array is kept by reference, so Dispose ends access on whatever the array
				// holds at that time.
				this.images2D = images;

				foreach (Image2d image2d in images)
				{
					if (image2d != null)
						image2d.BeginAccess();
				}
			}
		}

		public ImageDataLock(Image3d image)
		{
			if (image != null)
			{
				this.image3D = image;
				image.BeginAccess();
			}
		}

		public ImageDataLock(params Image3d[] images)
		{
			if (images != null)
			{
				this.images3D = images;

				foreach (Image3d image3d in images)
				{
					if (image3d != null)
						image3d.BeginAccess();
				}
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Each constructor sets at most one of the four fields, so only one branch runs;
			// clearing the field makes a second Dispose do nothing.
			if (image2D != null)
			{
				image2D.EndAccess();
				image2D = null;
			}
			else if (image3D != null)
			{
				image3D.EndAccess();
				image3D = null;
			}
			else if (images2D != null)
			{
				foreach (Image2d image2d in images2D)
				{
					if (image2d != null)
						image2d.EndAccess();
				}

				images2D = null;
			}
			else if (images3D != null)
			{
				foreach (Image3d image3d in images3D)
				{
					if (image3d != null)
						image3d.EndAccess();
				}

				images3D = null;
			}
		}

		#endregion
	}
}
