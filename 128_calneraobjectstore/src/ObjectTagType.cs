namespace calnera.objectstore
{
    /// <summary>
    /// The object types an analysis port takes, by the names the operations give them; the values
    /// are those of <see cref="ObjectTypes"/>: spots are markers, spheroids are segments.
    /// </summary>
    public static class ObjectTagType
    {
        public const int Marker = ObjectTypes.Marker;
        public const int Spot = ObjectTypes.Marker;
        public const int Spheroid = ObjectTypes.Segment;
        public const int Track = ObjectTypes.Track;
    }
}
