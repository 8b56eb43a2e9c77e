/*
 * Keeps an observable list of Image3d together with the volume size those images belong to.
 * Setting a size through SetImageSize(width, height, depth) first clears the list, which raises a
 * reset notification, and also sets BorderSize to zero.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging.Primitives
{
	internal class Image3dCollection : ObservableCollection<Image3d>
	{
		public int ImageWidth
		{
			get;
			private set;
		}

		public int ImageHeight
		{
			get;
			private set;
		}
		public int ImageDepth
		{
			get;
			private set;
		}

		public int BorderSize
		{
			get;
			private set;
		}

		public void SetImageSize(ImageAccessor imageAccessor)
		{
			if (imageAccessor == null)
			{
				// A null accessor zeroes the sizes here without clearing the list.
				ImageWidth = ImageHeight = ImageDepth = BorderSize = 0;
			}
			else
			{
				SetImageSize(imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY, imageAccessor.Bounds.SizeZ);
			}
		}
		public void SetImageSize(int width, int height, int depth)
		{
			RemoveImages();
			ImageWidth = width;
			ImageHeight = height;
			ImageDepth = depth;
			BorderSize = 0;
		}

		public void RemoveImages()
		{
			this.Clear();
		}
	}
}
