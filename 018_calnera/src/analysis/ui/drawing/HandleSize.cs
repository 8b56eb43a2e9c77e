namespace calnera.analysis.ui.drawing
{
    /// <summary>The edge length, in pixels, of the square handles a figure marks its points with.</summary>
    public struct HandleSize
    {
        public HandleSize(int size)
        {
            Size = size;
        }

        public int Size { get; }
    }
}
