/*
 * Splits a 3D region into tiles of about tileSize voxels each. The constructor turns the voxel
 * budget into edge lengths. Init evens these out per axis and shapes them by mode, then cuts each
 * axis into start and size runs with Image2dTileCollection.GetTileSizes. Tiles are stored with X
 * changing fastest, then Y, then Z. SubDivide copies the list into contiguous groups.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Imaging.Primitives
{
	public class Image3dTileCollection : IEnumerable<Image3dTile>
	{
		private List<Image3dTile> accessTiles = new List<Image3dTile>();


		public Image3dTileCollection() { }

		public Image3dTileCollection(Image3dTileMode type, int left, int top, int front, int width, int height, int depth, long tileSize)
		{
			// The cube root of the voxel budget gives a cube edge; the cast truncates, so an
			// inexact root rounds down.
			int tileSizeXY = (int)Math.Pow(tileSize, 1.0 / 3.0);
			int tileSizeZ = tileSizeXY;

			// Z-Size is too big for the tile
			if (tileSizeZ > depth)
			{
				// When the volume is thinner than the cube edge, the tile takes the whole depth
				// and spreads the budget over a square in XY; for example, tileSize 1,000,000 and
				// depth 10 give sqrt(100000), about 316, per side.
				tileSizeXY = Math.Max(1, (int)Math.Sqrt(tileSize / depth));
				tileSizeZ = depth;
			}

			// Calculate tiles
			Init(type, left, top, front, width, height, depth, tileSizeXY, tileSizeXY, tileSizeZ);
		}

		public int Count
		{
			get
			{
				return accessTiles.Count;
			}
		}
		public Image3dTile this[int index]
		{
			get
			{
				return accessTiles[index];
			}
		}

		private static int CorrectTileSize(int tileSize, int length)
		{
			// A tile at least as long as the axis becomes the whole axis. Otherwise the tile count
			// is rounded to the nearest whole number and the length is split evenly; for example,
			// length 250 and tile 100 give 2.5, which rounds to 3 tiles of ceil(250/3) = 84.
			if (tileSize >= length)
				return length;

			var tileCount = (int)Math.Round((double)length / tileSize, MidpointRounding.AwayFromZero);
			tileSize = (int)Math.Ceiling((double)length / tileCount);
			return tileSize;
		}

		private static int ToInt(double p)
		{
			// Caps the value at int.MaxValue before casting, since the double results below can
			// exceed the int range.
			return (int)Math.Min(p, (double)int.MaxValue);
		}

		/// <summary>
		/// Calculate the image of tiles over the specified area.
		/// </summary>
		private void Init(Image3dTileMode type, int left, int top, int front, int width, int height, int depth, int tileSizeX, int tileSizeY, int tileSizeZ)
		{
			accessTiles.Clear();

			// Mono ignores all tile sizes and yields one tile covering the whole region.
			if (type == Image3dTileMode.Mono)
			{
				// single tile
				var tile = new Image3dTile(left, top, front, width, height, depth);
				accessTiles.Add(tile);
				return;
			}

			// make sure that we do not exceed the images size if selected high absolute tile size
			tileSizeX = CorrectTileSize(tileSizeX, width);
			tileSizeY = CorrectTileSize(tileSizeY, height);
			tileSizeZ = CorrectTileSize(tileSizeZ, depth);

			#region Compute Tile Sizes
			// Multiplied as a double so that large edge lengths do not overflow int.
			double tileSize = (double)tileSizeX * tileSizeY * tileSizeZ;
			int resultX, resultY, resultZ; // stands for modification of tile sizes

			switch (type)
			{
				case Image3dTileMode.Box:
					{
						resultX = tileSizeX;
						resultY = tileSizeY;
						resultZ = tileSizeZ;
					}
					break;

				case Image3dTileMode.Horizontal:
					{
						// Builds full-width strips: Z takes as many whole slices as the budget
						// covers, and Y the rows that remain. Example: width 100, height 50,
						// budget 1000 give Z = max(1, 0.2) = 1 and Y = 1000/100/1 = 10.
						if (tileSize < width)
							tileSize = width;

						resultX = width;
						resultZ = ToInt(Math.Max(1.0, tileSize / height / width));
						resultY = ToInt(Math.Max(1.0, tileSize / width / resultZ));
					}
					break;

				case Image3dTileMode.Vertical:
				case Image3dTileMode.VerticalRows:
					{
						// The same as Horizontal but with full-height columns; VerticalRows shares
						// this shape.
						if (tileSize < height)
							tileSize = height;

						resultY = height;
						resultZ = ToInt(Math.Max(1.0, tileSize / height / width));
						resultX = ToInt(Math.Max(1.0, tileSize / height / resultZ));
					}
					break;

				// Every tile spans the full depth; Y comes from the budget spread over width times
				// depth, and X fills the rest.
				case Image3dTileMode.DepthWiseHorizontal:
					{
						if (tileSize < depth)
							tileSize = depth;

						resultZ = depth;
						resultY = ToInt(Math.Max(1.0, tileSize / width / depth));
						resultX = ToInt(Math.Max(1.0, tileSize / depth / resultY));
					}
					break;

				// Every tile spans the full depth, with a roughly square XY footprint of
				// sqrt(tileSize / depth) per side.
				case Image3dTileMode.DepthWiseSquare:
					{
						if (tileSize < depth)
							tileSize = depth;

						resultZ = depth;
						resultY = ToInt(Math.Max(1.0, Math.Sqrt(tileSize / depth)));
						resultX = ToInt(Math.Max(1.0, tileSize / depth / resultY));
					}
					break;
				default:
					{
						// Any other mode uses the whole region as the tile size on every axis.
						resultX = width;
						resultY = height;
						resultZ = depth;
					}
					break;
			} //end of switch
			#endregion

			List<TileSizeInfo> tilesX;
			List<TileSizeInfo> tilesY;
			List<TileSizeInfo> tilesZ;

			// Each axis is cut on its own; the three counts set the grid dimensions stored in
			// every tile.
			int tileCountX = Image2dTileCollection.GetTileSizes(out tilesX, left, width, resultX);
			int tileCountY = Image2dTileCollection.GetTileSizes(out tilesY, top, height, resultY);
			int tileCountZ = Image2dTileCollection.GetTileSizes(out tilesZ, front, depth, resultZ);

			// Z is the outer loop and X the inner, so tile (x, y, z) sits at index x + countX * (y
			// + countY * z).
			for (int tile3d = 0; tile3d < tileCountZ; tile3d++)
			{
				for (int tile2d = 0; tile2d < tileCountY; tile2d++)
				{
					for (int tile1d = 0; tile1d < tileCountX; tile1d++)
					{
						Image3dTile tile = new Image3dTile(tilesX[tile1d].Start,
															tilesY[tile2d].Start,
															tilesZ[tile3d].Start,
															tilesX[tile1d].Size,
															tilesY[tile2d].Size,
															tilesZ[tile3d].Size,
															tile1d, tile2d, tile3d, tileCountX, tileCountY, tileCountZ);
						accessTiles.Add(tile);
					}
				}
			}
		}

		public Image3dTileCollection[] SubDivide(int processorCount)
		{
			int tileCount = this.Count;
			// Integer division, with the last group taking the remainder: 10 tiles over 3 groups
			// give 3, 3 and 4. If there are more groups than tiles, every group but the last is
			// empty.
			int subSize = tileCount / processorCount;

			int ofs = 0;
			int size = subSize;

			Image3dTileCollection[] result = new Image3dTileCollection[processorCount];

			for (int i = 0; i < processorCount; i++)
			{
				if (i == (processorCount - 1))
				{
					size = tileCount - ofs;
				}

				result[i] = new Image3dTileCollection();
				result[i].Init(this, ofs, size);
				ofs += subSize;
			}
			return result;
		}

		private void Init(Image3dTileCollection tilesSrc, int ofs, int size)
		{
			accessTiles = new List<Image3dTile>();

			for (int i = ofs; i < ofs + size; i++)
			{
				// The copy keeps only the box, so tiles in the groups lose their grid indices and
				// counts.
				Image3dTile tile = new Image3dTile(tilesSrc[i]);
				accessTiles.Add(tile);
			}
		}

		public void Reset()
		{
			accessTiles.Clear();
		}

		#region IEnumerable<Image3dTile> Members

		public IEnumerator<Image3dTile> GetEnumerator()
		{
			return accessTiles.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return accessTiles.GetEnumerator();
		}

		#endregion
	}
}
