namespace calnera.browser
{
    /// <summary>The time point and plane a gallery item stands for.</summary>
    public struct TickPlaneSelection
    {
        public static readonly TickPlaneSelection Empty = new TickPlaneSelection(uint.MaxValue, uint.MaxValue);

        public TickPlaneSelection(uint tick, uint plane)
        {
            Tick = tick;
            Plane = plane;
        }

        public uint Tick { get; }

        public uint Plane { get; }

        public bool IsEmpty => Tick == uint.MaxValue && Plane == uint.MaxValue;
    }
}
