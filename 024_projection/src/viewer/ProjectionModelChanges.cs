namespace projection.viewer
{
    internal enum ProjectionModelChanges
    {
        /// <summary>
        /// The kinds of model change the projection viewer reacts to; they are sequential values,
        /// not bit flags.
        /// </summary>
        Scope = 0,
        Frame = 1,
        Color = 2,
        VisibleChannels = 3,
        Region = 4,
        PixelSize = 5
    }
}
