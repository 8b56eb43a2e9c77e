/*
 * Plain data records for tile sorting: TileSorterSetupMetadata gathers provider and grid metadata,
 * mode, overlaps and plane shifts, while TileTargetDescriptor gives one tile's native and grid
 * position, rotation, plane and frame.
 */
using System.Drawing;
using System.Reflection;

namespace importcore.intern
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class TileSorterSetupMetadata
    {
        public int Version;
        public TileItemProviderMetadata TileItemProviderMetadata;
        public GridSetupMetadata GridSetupMetadata;
        public TileSorterMode Mode;

        public bool DisableGridMode;
        public int OverlapX;
        public int OverlapY;
        public PlaneShiftPair[] PlaneShift;
        public bool TilesInFrames;

        /// <summary>
        /// Sets Version to 2. The other assignments match the field defaults, and the reference
        /// fields and Mode are left unset.
        /// </summary>
        public TileSorterSetupMetadata()
        {
            DisableGridMode = false;
            TilesInFrames = false;
            OverlapX = 0;
            OverlapY = 0;
            Version = 2;
        }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class TileTargetDescriptor
    {
        public TileTargetDescriptor()
        {}

        /// <summary>
        /// Rotation, Plane and Frame stay 0 here.
        /// </summary>
        public TileTargetDescriptor(Point nativePos)
        {
            this.NativePosX = nativePos.X;
            this.NativePosY = nativePos.Y;
        }

        public TileTargetDescriptor(Point nativePos, int rotation)
        {
            this.NativePosX = nativePos.X;
            this.NativePosY = nativePos.Y;
            this.Rotation = rotation;
        }

        /// <summary>
        /// No constructor sets the grid position, so it stays -1 until assigned.
        /// </summary>
        public int GridPosX = -1;
        public int GridPosY = -1;
        public int NativePosX;
        public int NativePosY;
        public int Rotation;
        public int Plane;
        public int Frame;
    }
}
