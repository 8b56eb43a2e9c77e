using calnera.objectstore.styles;

namespace calnera.visionui
{
    public static partial class ObjectColorSettings
    {
        /// <summary>
        /// The track colouring a track's style colour asks for: a track-time colour runs along the
        /// time gradient, a child colour gives each spot its own style colour, any other colour
        /// paints every spot in the track's colour.
        /// </summary>
        public static TrackColor GetTrackColorMode(StyleColor color)
        {
            switch (color.Kind)
            {
                case StyleColorKind.TrackTime:
                    return TrackColor.TimeInTrackColor;
                case StyleColorKind.Child:
                    return TrackColor.TrackColor;
                default:
                    return TrackColor.EveryTimepoint;
            }
        }
    }
}
