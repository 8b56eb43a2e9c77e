namespace calnera.visionui
{
    /// <summary>
    /// How a track and its spots are coloured: all spots in the track's colour, each spot in its
    /// own (segment) style colour, or along the time gradient of the track.
    /// </summary>
    public enum TrackColor
    {
        TrackBased,
        SegmentBased,
        TimeBased,
        // The names the figure source uses for the modes above.
        EveryTimepoint = TrackBased,
        TimeInTrackColor = TimeBased,
        TrackColor = SegmentBased
    }
}
