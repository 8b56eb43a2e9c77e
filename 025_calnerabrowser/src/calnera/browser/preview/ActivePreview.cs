namespace calnera.browser
{
    /// <summary>
    /// Which preview a stack view currently shows over its image, if any.
    /// </summary>
    public enum ActivePreview
    {
        None,
        Preview,
        Segmentation,
        Segments
    }
}
