namespace calnera.tilesorter
{
    /// <summary>
    /// The grid corner the tile order starts from. The values are the segment indexes of the grid
    /// setup's start switch (left lower, left upper, right lower, right upper).
    /// </summary>
    public enum StartPosition
    {
        /// <summary>left, bottom</summary>
        Left = 0,
        TopLeft = 1,
        BottomRight = 2,
        /// <summary>top, right</summary>
        Top = 3
    }
}
