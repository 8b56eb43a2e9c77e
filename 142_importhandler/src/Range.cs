namespace importhandler
{
    /// <summary>
    /// The steps of one dimension of a file-to-position mapping: step indices Min (inclusive) to
    /// Max (exclusive), each worth Increment (a tile's width or height for tile dimensions, else 1).
    /// </summary>
    public struct Range
    {
        public int Min;
        public int Max;
        public int Increment;
    }
}
