/*
 * Describes a 3D image buffer in the layout of the matching unmanaged structure. The buffer is a
 * table of slice pointers, each pointing to a table of line pointers. It stores the inner size and
 * border, and where the block sits in the full original volume. The Valid properties tell whether
 * that volume has data beyond each side of the block. GetImage2dDataSlice turns one slice into a
 * 2D view. Clip builds a temporary slice table shifted in Y and Z, and hands a shortened view to a
 * callback.
 */
using System;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Imaging.Primitives
{
	// this structure is allocated on the unmanaged side as structure (multi*)void in C++
	public struct Image3dData
	{
		/// <summary>
		/// The field order follows the unmanaged structure, so these fields should keep their order
		/// and types.
		/// </summary>
		public int width;
		public int height;
		public int depth;
		public int pixelType;

		/// <summary>
		/// Index 0 is the first inner slice; front border slices sit at negative indices, as the
		/// range check in GetImage2dDataSlice allows.
		/// </summary>
		public IntPtr dataSlices; //"unsigned char * * *"

		public Image3dBorder border;

		// original volume for Bildverarbeitung, add
		public int leftOrg;
		public int topOrg;
		public int frontOrg;
		public int widthOrg;
		public int heightOrg;
		public int depthOrg;

		static Image3dData()
		{
			empty = new Image3dData();
		}

		private static readonly Image3dData empty;

		public static Image3dData Empty
		{
			get
			{
				return empty;
			}
		}

		public bool LeftValid
		{
			// True when the block does not start at the volume's left edge, so data exists to its
			// left.
			get { return (leftOrg != 0); }
		}

		public bool TopValid
		{
			get { return (topOrg != 0); }
		}

		public bool FrontValid
		{
			get { return (frontOrg != 0); }
		}

		public bool RightValid
		{
			// Example: leftOrg 100, width 50, widthOrg 200 gives 150 != 200, so true; with
			// widthOrg 150 it is false.
			get { return (leftOrg + width != widthOrg); }
		}
		public bool BottomValid
		{
			get { return (topOrg + height != heightOrg); }
		}
		public bool BackValid
		{
			get { return (frontOrg + depth != depthOrg); }
		}

		public int TotalWidth
		{
			get
			{
				return width + border.TotalWidth;
			}
		}

		public int TotalHeight
		{
			get
			{
				return height + border.TotalHeight;
			}
		}

		public int TotalDepth
		{
			get
			{
				return depth + border.TotalDepth;
			}
		}

		public bool IsEmpty
		{
			get
			{
				// Uses sizes that include the border, so an empty inner area with a nonzero border
				// on all three axes is not empty.
				if (TotalWidth == 0 || TotalHeight == 0 || TotalDepth == 0)
					return true;

				return false;
			}
		}

		public PixelType PixelType
		{
			get { return (PixelType)pixelType; }
			set { pixelType = (int)value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		public int Depth
		{
			get { return depth; }
			set { depth = value; }
		}

		public int GetStride()
		{
			// The stride includes the border while GetBytesPerLine does not; for example, width
			// 10, left and right border 2 and 2 bytes per pixel give a stride of 28 but 20 bytes
			// per line.
			return TotalWidth * GetBytesPerPixel();
		}

		public int GetBytesPerPixel()
		{
			return PixelHelper.GetBytesPerPixel(this.PixelType);
		}

		public int GetBytesPerLine()
		{
			return PixelHelper.GetBytesPerPixel(this.PixelType) * width;
		}

		public int GetBitsPerPixel()
		{
			return PixelHelper.GetBitsPerPixel(this.PixelType);
		}

		public override string ToString()
		{
			if (IsEmpty)
				return "Empty";
			else
				return String.Format("{0}*{1}*{2} ({3}) / border : {4}", width, height, depth, PixelType.ToString(), border.ToString());
		}

		unsafe public Image2dData GetImage2dDataSlice(int sliceIndex)
		{
			Image2dData result = new Image2dData();

			// Have to also check whether the slice index is validated.
			if (sliceIndex < -border.front || sliceIndex >= depth + border.back)
			{
				return result;
			}

			// Only the in-plane sides and the mode are copied; front and back, related data and
			// the margin flag are not.
			result.border = new Image2dBorder(border.left, border.top, border.right, border.bottom, border.Mode);

			result.height = height;
			result.width = width;
			result.pixelType = pixelType;
			// Reads the slice pointer at sliceIndex, which becomes the 2D view's line pointer
			// table.
			result.dataLines = *((IntPtr*)(((byte***)dataSlices) + sliceIndex));

			return result;
		}

		public unsafe void Clip(Int32Box clipBox, Action<Image3dData> fcn)
		{
			// worry about only full line support
			int ofsY = clipBox.Y;
			int ofsZ = clipBox.Z;
			int cy = clipBox.Height;
			int cz = clipBox.Depth;

			// When the box does not fit inside the inner height and depth, the callback gets this
			// data unchanged.
			if (ofsY >= 0 && (ofsY + cy) <= Height && ofsZ >= 0 && (ofsZ + cz) <= Depth)
			{
				Image3dData copy = this;
				copy.height = cy;
				copy.depth = cz;

				// The new table also holds the front and back border slices around the clipped
				// range.
				int totalSlices = cz + border.front + border.back;
				using (var memory = new GlobalUnmanagedMemory(totalSlices * IntPtr.Size))
				{
					byte* dataOfs = null;
					memory.AcquirePointer(ref dataOfs);

					// Starts border.front slices before ofsZ so that those border slices are
					// included.
					var dataSlices = ((byte***)this.dataSlices) + ofsZ - border.front;

					for (int i = 0; i < totalSlices; ++i)
					{
						*(((byte***)dataOfs) + i) = ((byte**)(*(dataSlices + i))) + ofsY;
					}

					// Skips the front border entries so that slice 0 of the view is the first
					// clipped slice.
					copy.dataSlices = new IntPtr(((byte***)dataOfs) + border.front);

					// The table is freed when the using block ends, so the callback must not keep
					// the view's pointer after it returns.
					fcn(copy);

					memory.ReleasePointer();
				}
			}
			else
			{
				fcn(this);
			}
		}
	}
}
