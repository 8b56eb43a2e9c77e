/*
 * Holds one tile of a mosaic: where it sits before and after alignment, the regions it reads from
 * and writes to, and its relations to neighbouring tiles.
 */
using calnera.alignment.core;
using System.Drawing;

namespace calnera.alignment {
    public class Tile {

        private InputRegion m_input;

        public InputRegion Input {
            get { return m_input; }
            set { m_input = value; }
        }

        private OutputRegion m_output;

        public OutputRegion Output {
            get { return m_output; }
            set { m_output = value; }
        }

        /// <summary>
        /// The nominal placement, used to size the buffers that are read for alignment.
        /// </summary>
        private Rectangle m_bounds;

        public Rectangle Bounds {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        /// <summary>
        /// The placement after correction; the output region writes here and needs buffers of
        /// exactly this size.
        /// </summary>
        private Rectangle m_alignedBounds;

        public Rectangle AlignedBounds {
            get { return m_alignedBounds; }
            set { m_alignedBounds = value; }
        }

        /// <summary>
        /// Each entry pairs this tile with one neighbour; AlignTile skips the tile if this array is
        /// null.
        /// </summary>
        private TileRelation[] m_relations;

        public TileRelation[] Relations {
            get { return m_relations; }
            set { m_relations = value; }
        }
    }
}
