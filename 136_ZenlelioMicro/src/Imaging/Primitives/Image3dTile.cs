/*
 * Describes one tile of a 3D region: its box in the volume, its position in the tile grid on each
 * axis, and the grid's size on each axis. Indices and counts are set only by the full constructor.
 */
using Zenlelio.Micro.Imaging.Primitives;

namespace Zenlelio.Micro.Imaging.Primitives
{
	public sealed class Image3dTile
	{
		public Int32Box Box;
		private int indexX;
		private int indexY;
		private int indexZ;
		private int countX;
		private int countY;
		private int countZ;

		public Image3dTile(int left, int top, int front, int width, int height, int depth)
		{
			this.Box.X = left;
			this.Box.Y = top;
			this.Box.Z = front;
			this.Box.Width = width;
			this.Box.Height = height;
			this.Box.Depth = depth;
		}

		public Image3dTile(int left, int top, int front, int width, int height, int depth,
							int indexX, int indexY, int indexZ, int countX, int countY, int countZ)
		{
			this.Box.X = left;
			this.Box.Y = top;
			this.Box.Z = front;
			this.Box.Width = width;
			this.Box.Height = height;
			this.Box.Depth = depth;
			this.indexX = indexX;
			this.indexY = indexY;
			this.indexZ = indexZ;
			this.countX = countX;
			this.countY = countY;
			this.countZ = countZ;
		}

		/// <summary>
		/// Copies only the box; indices and counts stay zero, and SubDivide uses this when it
		/// copies tiles.
		/// </summary>
		public Image3dTile(Image3dTile src)
		{
			this.Box = src.Box;
		}

		/// <summary>
		/// Indices and counts stay zero here as well.
		/// </summary>
		public Image3dTile(Int32Box src)
		{
			this.Box = src;
		}

		public int IndexX
		{
			get
			{
				return indexX;
			}
		}

		public int IndexY
		{
			get
			{
				return indexY;
			}
		}

		public int IndexZ
		{
			get
			{
				return indexZ;
			}
		}

		public int CountX
		{
			get
			{
				return countX;
			}
		}

		public int CountY
		{
			get
			{
				return countY;
			}
		}

		public int CountZ
		{
			get
			{
				return countZ;
			}
		}

		public override string ToString()
		{
			// Doubled braces print literal braces, for example "{Tile3d <box> @(1;0;2)}".
			return string.Format("{{Tile3d {0} @({1};{2};{3})}}", Box, indexX, indexY, indexZ);
		}
	}
}
