/*
 * Mutable record of where one tile goes: a grid cell, a native position, a rotation, and plane and
 * frame indices.
 */
using System.Drawing;

namespace calnera.browser
{
    class TileTargetDescriptor
    {
        /// <summary>
        /// Every constructor sets both grid coordinates to -1, so they stay -1 until GridPosX or
        /// GridPosY assigns them.
        /// </summary>
        public TileTargetDescriptor(Point nativePos, int rotation)
        {
            m_gridPosX = -1;
            m_gridPosY = -1;
            m_nativePosX = nativePos.X;
            m_nativePosY = nativePos.Y;
            m_rotation = rotation;
        } // TileTargetDescriptor


        public TileTargetDescriptor(Point nativePos)
        {
            m_gridPosX = -1;
            m_gridPosY = -1;
            m_nativePosX = nativePos.X;
            m_nativePosY = nativePos.Y;
            m_rotation = 0;
        } // TileTargetDescriptor


        /// <summary>
        /// Native position and rotation default to zero here.
        /// </summary>
        public TileTargetDescriptor()
        {
            m_gridPosX = -1;
            m_gridPosY = -1;
            m_nativePosX = 0;
            m_nativePosY = 0;
            m_rotation = 0;
        } // TileTargetDescriptor

        public int GridPosX
        {
            get { return m_gridPosX; }
            set { m_gridPosX = value; }
        }

        public int GridPosY
        {
            get { return m_gridPosY; }
            set { m_gridPosY = value; }
        }


        public int NativePosX
        {
            get { return m_nativePosX; }
            set { m_nativePosX = value; }
        }

        public int NativePosY
        {
            get { return m_nativePosY; }
            set { m_nativePosY = value; }
        }



        public int Rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }

        /// <summary>
        /// Plane and Frame are unsigned, and no constructor sets them. They start at 0 and change
        /// only through these setters.
        /// </summary>
        public uint Plane
        {
            get { return m_z; }
            set { m_z = value; }
        }

        public uint Frame
        {
            get { return m_t; }
            set { m_t = value; }
        }


        private int m_gridPosX;
        private int m_gridPosY;
        private int m_nativePosX;
        private int m_nativePosY;
        private int m_rotation;
        private uint m_z;
        private uint m_t;

    } // class TileTargetDescriptor
}
