namespace calnera.browser
{
    /// <summary>
    /// A block of time points and planes, both ranges inclusive and 0-based (the tiles a tile-sorter
    /// operation works on).
    /// </summary>
    public struct FramePlaneRange
    {
        public FramePlaneRange(uint firstFrame, uint lastFrame, uint firstPlane, uint lastPlane)
        {
            Frames = new PlaneRange(firstFrame, lastFrame);
            Planes = new PlaneRange(firstPlane, lastPlane);
        }

        public PlaneRange Frames { get; set; }

        public PlaneRange Planes { get; set; }

        public uint FirstFrame => Frames.Start;

        public uint LastFrame => Frames.End;

        public uint FirstPlane => Planes.Start;

        public uint LastPlane => Planes.End;

        /// <summary>Number of frame-plane pairs, e.g. 2 time points of 3 planes give 6.</summary>
        public uint Size => Frames.Size * Planes.Size;

        public bool Contains(uint frame, uint plane)
        {
            return Frames.Contains(frame) && Planes.Contains(plane);
        }

        public bool Equals(FramePlaneRange other)
        {
            return Frames.Equals(other.Frames) && Planes.Equals(other.Planes);
        }

        public override bool Equals(object obj)
        {
            return obj is FramePlaneRange other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (int)(Frames.Start * 31 + Frames.End) * 961 + (int)(Planes.Start * 31 + Planes.End);
        }
    }

    /// <summary>The ranges a range editor offers to choose from.</summary>
    public enum RangePreset
    {
        CurrentPlaneRange,
        CurrentFrameRange,
        AllFramesAndPlanesRange,
        Custom
    }
}
