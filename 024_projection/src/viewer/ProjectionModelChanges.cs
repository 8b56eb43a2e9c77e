namespace projection.viewer
{
    internal enum ProjectionModelChanges
    {
        /// <summary>
        /// The kinds of model change the projection viewer reacts to; each value is a distinct
        /// bit flag.
        /// </summary>
        Scope = 1,
        Frame = 2,
        Color = 4,
        VisibleChannels = 8,
        Region = 16,
        PixelSize = 32
    }
}
