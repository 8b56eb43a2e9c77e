/*
 * Data types that Json.NET stores as tile sorter metadata: a plane range, a tile's target
 * position, the settings of the tile item provider, and a per-tile plane shift.
 */
using Newtonsoft.Json;
using System.Reflection;
using Newtonsoft.Json.Converters;

namespace importcore.intern
{
    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    internal struct PlaneRange
    {
        public PlaneRange(int start, int end)
        {
            Start = start;
            End = end;
        }
        public int Start;
        public int End;
        /// <summary>
        /// Counts both ends, so Start 2 and End 5 give a Size of 4. Because it is computed,
        /// JsonIgnore keeps it out of the serialized form.
        /// </summary>
        [JsonIgnore]
        public int Size => End - Start + 1;

        /// <summary>
        /// Compares both bounds. This overload does not override object.Equals.
        /// </summary>
        public bool Equals(PlaneRange other)
        {
            return Start == other.Start && End == other.End;
        }
        
        /// <summary>
        /// Inclusive at both ends, consistent with Size.
        /// </summary>
        public bool Contains(int plane)
        {
            return Start <= plane && plane <= End;
        }
    }

    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    internal class TileDescriptorMetadata  {
        
        public int      tileTargetFrame = 0;
        public int      tileTargetPlane = 0;
        public int      tilePosX = 0;
        public int      tilePosY = 0;
        public int      tileGridX = 0;
        public int      tileGridY = 0;
    }

    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    internal class TileItemProviderMetadata
    {
        public int Frames = 0;
        public int Planes = 0;
        public bool IterateFramesFirst;
        public bool InvertPlaneOrder = false;
        public bool PlaneInterleavedTiles = false;
        public int CurrentFrame = 0;
        public int CurrentPlane = 0;
        public TileSourceMode TileSource;
        public PlaneRange TileSourceProjectionRange;
        public bool TileSourceProjectionActive = false;
    }

    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    internal class PlaneShiftPair
    {
        public int TileIdx = 0;
        public int PlaneShiftCorrection = 0;
    }  
}
