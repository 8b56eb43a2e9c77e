namespace calnera.browser.MachineLearningPalette.tool
{
    /// <summary>
    /// Active drawing tool for editing training regions.
    /// </summary>
    enum DrawToolMode
    {
        Select,
        Brush,
        Erase,
        Ellipse,
        Polygon,
        Rect
    }
    enum FunctionStyle
    {
        None,
        Create,
        Edit,
        /// <summary>The name the draw tools give None: no function chosen.</summary>
        Off = None
    }
    /// <summary>
    /// Normal figures are user drawn; the others mark proposed or computed shapes.
    /// </summary>
    enum FigureType
    {
        Normal,
        Proposal,
        Calculated
    }
}
