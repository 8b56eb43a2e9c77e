using System.Drawing;
using System.Collections;

namespace calnera.analysis.operations.cellpose
{
    /// <summary>
    /// Cuts a region into tiles whose cores cover it without overlap. Each core is padded with
    /// borders up to the fixed tile size, so the network always gets equally sized inputs.
    /// </summary>
    public class FixedTotalAreaSplitter : IEnumerable<Tile2D>
    {
        /// <summary>
        /// Width is the core width only. In the general case LeftBorderWidth + Width +
        /// RightBorderWidth equals the tile width.
        /// </summary>
        public struct SplitInfo 
        {
            public int Offset {get; set;}
            public int Width {get; set;}
            public int LeftBorderWidth {get; set;}
            public int RightBorderWidth {get; set;}
             
        }
        List<Tile2D> m_tiles;
        public FixedTotalAreaSplitter(Rectangle region, int tileWidth, int tileHeight, int minBorderWidth, int planes=1)
        {
            // Requiring 2*minBorderWidth < tile size keeps the core step
            // tileWidth-2*minBorderWidth positive. Without this, GetSplits would divide by zero or
            // by a negative step.
            if (minBorderWidth*2>=tileWidth || minBorderWidth*2>=tileHeight || minBorderWidth<0)
            {
                throw new ArgumentException("Invalid mininum border width.");
            }
            if(planes<1)
            {
                throw new ArgumentException("Invalid number of planes.");
            }

            this.TileSize = new Size(tileWidth, tileHeight);
            this.MinBorderWidth = minBorderWidth;
            this.Region = region;
            var xSplits = GetSplits(region.Width, tileWidth, minBorderWidth);
            var ySplits = GetSplits(region.Height, tileHeight, minBorderWidth);

            m_tiles = new List<Tile2D>();

            // Tiles are stored plane by plane, then row by row, then left to right. Batch order
            // follows this order.
            for(int plane=0;plane<planes;plane++)
            {
                foreach (var ySplit in ySplits)
                {
                    foreach (var xSplit in xSplits)
                    {
                    // Bounds cover only the core in absolute coordinates. The borders lie outside
                    // these bounds.
                    var bounds = new Rectangle(
                        region.X + xSplit.Offset, 
                        region.Y + ySplit.Offset, 
                           xSplit.Width, 
                           ySplit.Width
                    );
                    var borders = new TileBorder2D()
                    {
                        Left = xSplit.LeftBorderWidth,
                        Top = ySplit.LeftBorderWidth,
                        Right = xSplit.RightBorderWidth,
                        Bottom = ySplit.RightBorderWidth,
                    };
                    m_tiles.Add(new Tile2D(bounds, borders, plane));
                    }
                }
            }
        }
        public Rectangle Region { get;} 
        public int MinBorderWidth { get; }

        /// <summary>
        /// Size of a tile including its borders.
        /// </summary>
        public Size TileSize { get; }
        public int Count 
        { 
            get
            {
                return m_tiles.Count;
            }
        }
        public Tile2D this[int i] 
        { 
            get
            {
                return m_tiles[i];
            } 
        }

        /// <summary>
        /// ToArray copies each batch because the list is reused. The last batch may hold fewer than
        /// batchSize tiles.
        /// </summary>
        public IEnumerable<Tile2D[]> EnumerateBatches(int batchSize)
        {
            List<Tile2D> batch = new List<Tile2D>(batchSize);
            foreach(var tile in this.m_tiles)
            {
                batch.Add(tile);
                if (batch.Count == batchSize)
                {
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }
            if (batch.Count > 0)
            {
                yield return batch.ToArray();
            }
        }

        public IEnumerator<Tile2D> GetEnumerator()
        {
            return m_tiles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_tiles.GetEnumerator();
        }

        /// <summary>
        /// Splits a dimension into evenly spaced parts to get a certain area and border width. 
        /// Note that the area can be larger if the image size is not a multiple of delta=tileWidth-2*minBorderWidth.
        /// </summary>
        private static SplitInfo[] GetSplits(int imageWidth, int tileWidth, int minBorderWidth)
        {
            // SPECIAL CASE: Image smaller than predefined texture
            if(imageWidth<tileWidth)
                {
                    // The whole dimension becomes one core and the missing size is split into two
                    // borders that reach past the region. Example: 100 in a 256 tile gives borders
                    // 78 and 78; 99 gives 78 and 79. A zero-sized dimension still yields one tile.
                    var borderWidth =(tileWidth-imageWidth);
                    var begin=borderWidth/2;
                    var end=borderWidth-begin;
                    return new SplitInfo[] {
                        new SplitInfo()
                        {
                            Offset=0, // this is the X/Y position of the left upper corner 
                            Width=imageWidth,
                            LeftBorderWidth=begin,
                            RightBorderWidth=end                           
                        }
                    };
                }
            // SPECIAL CASE: Image dimension equals the predefined texture.
            // Resulting in no overlap 
            if(tileWidth == imageWidth)
                {
                    return new SplitInfo[] {
                        new SplitInfo()
                        {
                            Offset=0, // this is the X/Y position of the left upper corner 
                            Width=imageWidth,
                            LeftBorderWidth=0,
                            RightBorderWidth=0,                      
                        }
                    };
                }



            // GENERAL CASE: Image is larger than the predefined texture:
            // Several overlaping borders are needed
            // goal: shift images so that the resulting tiles will overlap by delta = tileWidth-2*borderWidth at most.

            // This is the maximum allowed sidewards shift of the outer two tiles.
            // It is needed to ensure that the "inner" regions have proper 
            // borders
            int maxShift = tileWidth-minBorderWidth;
            // This is the width of the active region per tile
            int additionalSizePerTile = tileWidth-2*minBorderWidth;

            // Compute number of needed tiles.
            int tileCount = (int)Math.Ceiling(Math.Max(0,(imageWidth-2*maxShift))*1.0 / additionalSizePerTile)+2;

            // Compute required shifts between neigboboring blocks.
            // we require 1 shift for EVERY tile EXPECT the first and the last
            // tile. Hence (2*tileCount-2) shifts have to be put FROM LEFT TO RIGHT
            // start at zero shift (i.e. offset for left alignment of first tile)
            // and end with total image width (offset for right alignment of last tile)
            // continue with increasingly growing overlaps until we reach the center
            // of the image. From then on, the overlap decreases until we reach
            // the final right border with maximal shift.
            var shiftCount = 2*(tileCount)-2;
            // Worked example: image 1000, tile 256, minimum border 16. This gives maxShift 240,
            // step 224 and 5 tiles. Then shiftDistance is (480+672-1000)/8+16 = 35, starts are
            // 0,221,407,593,779, and cores are 221,186,186,186,221.
            var shiftDistance = (2*maxShift+(tileCount-2)*(additionalSizePerTile)-imageWidth)*1.0 / shiftCount + minBorderWidth;
            // Store the accumulated shifts
            int[] shifts = new int[shiftCount+1];
            for (int i=0;i<shifts.Length;++i)
            {
                // Truncation never makes two neighbouring shifts differ by less than
                // minBorderWidth, because shiftDistance is at least minBorderWidth.
                shifts[i] = (int)(i*shiftDistance);
            }

            // Compute the starting positions  
            // We have exactly (tileCount+1) starting points with a delta = tilewidth, except the last
            // two border points.
            int[] starts = new int[tileCount+1];
            starts[0] = 0;
            // The last start is pinned to the image width so the last core ends exactly at the
            // region edge.
            starts[tileCount]=imageWidth;
            for(int i=1; i<tileCount; ++i)
            {
                // this is the starting position from left to right of block "i" (exept the last block)
                starts[i] = i*tileWidth-shifts[2*i-1];
            }

            // compute the left / right image end and the border widths 
            var tiles = new SplitInfo[tileCount];
            for (int i=0;i<tileCount;++i)
            {
                // the starting/end position of that block 
                var begin=starts[i]; 
                var end=starts[i+1];
                int width=end-begin; 
                // how much do we need to shift it on image right to be at the end?
                int end_shift=tileWidth-width; 
                // how much would we need to shift it to the left to have it at the very left?
                int begin_shift = 0;

                if (i==0)
                {
                    begin_shift=0;
                }
                else if (i==tileCount-1)
                {
                    begin_shift=end_shift;
                }
                else 
                {
                    // We now compute the shift of the begin position of this block 
                    int index=2*i;
                    // This is the left border of an inner tile. In the example it is 70-35 = 35.
                    begin_shift=shifts[index]-shifts[index-1];
                }
                // The right border is what remains of the tile after the core and the left border.
                // Borders that face a neighbour are at least minBorderWidth, and borders at the
                // region edge are 0.
                var end_border = end_shift-begin_shift;      

                tiles[i] = new SplitInfo
                {
                    Offset=begin, // this is the X/Y position of the left upper corner 
                    Width=width,
                    LeftBorderWidth=begin_shift,
                    RightBorderWidth = end_border,    
                };
            }

            return tiles;
        }
    }   
}
